using System.Collections;
using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling
{
    /// <summary>
    /// SelectFolderID has two overloads with different return types: a List&lt;string&gt; for a
    /// name lookup and a reader for a key-table lookup.
    /// </summary>
    public interface IDbFolder : IDbHandling
    {
        /// <summary>
        /// Folder create.
        /// </summary>
        /// <param name="insKey">Component information</param>
        /// <returns>Record count</returns>
        int CreateFolder(Hashtable insKey);

        /// <summary>
        /// Create Folder path.
        /// </summary>
        /// <param name="insKey">Component information</param>
        /// <returns>Record count</returns>
        int CreateFolderPaths(Hashtable insKey);

        /// <summary>
        /// Destination pass seek.
        /// </summary>
        /// <param name="targetPath">Target path</param>
        /// <returns>Component ids</returns>
        string FindFolderId(string targetPath);

        /// <summary>
        /// Destination path seek.
        /// </summary>
        /// <param name="folderId">Target folder id</param>
        /// <returns>Component ids</returns>
        string FindFolderPath(string folderId);

        /// <summary>
        /// Retrieves the pass of Folder.
        /// </summary>
        /// <param name="selKey">Search Conditions (CompanyCode)</param>
        /// <returns>Search Results</returns>
        VSDDDataReader BuildFolderPathMap(Hashtable selKey);

        /// <summary>
        /// Retrieves the pass of Folder.(except RecycleBin folder and below)
        /// </summary>
        /// <param name="selKey">Search Conditions (CompanyCode)</param>
        /// <returns>Search Results</returns>
        VSDDDataReader BuildFolderPathMapExceptTrash(Hashtable selKey);

        /// <summary>
        /// Update the update date.
        /// </summary>
        /// <param name="updateKeys">Update criteria</param>
        /// <returns>Delete</returns>
        int UpdateParentFolderLastWriteTime(Hashtable updateKeys);

        /// <summary>
        /// Retrieve all child Folder.
        /// </summary>
        /// <param name="selKey">Search Conditions (FolderKey)</param>
        /// <returns>Search Results</returns>
        VSDDDataReader LoadSubFolders(Hashtable selKey);

        /// <summary>
        /// Retrieves Folder information by specifying the ID.
        /// </summary>
        /// <param name="selKey">Search Conditions (FolderKey)</param>
        /// <returns>Search Results</returns>
        VSDDDataReader LoadFolder(Hashtable selKey);

        /// <summary>
        /// Get Folder ID by Folder name.
        /// </summary>
        /// <param name="folderName">Folder name</param>
        /// <returns>Folder ID</returns>
        List<string> SelectFolderID(string folderName, bool isCaseSensitive);

        /// <summary>
        /// Acquire ComponentID of Folder maintained by Component passage the specified Folder path.
        /// </summary>
        /// <param name="selKey">Hash table having folder name and parent folder pass</param>
        /// <returns>ComponentIDs</returns>
        VSDDDataReader SelectFolderID(Hashtable selKey);

        /// <summary>
        /// Retrieves the Folder ID that belongs to Componnet.
        /// </summary>
        /// <param name="selKey">Retrieval conditions (component pass)</param>
        /// <returns>Retrieval result (folder ID)</returns>
        VSDDDataReader SelectFolderIDList(Hashtable selKey);

        /// <summary>
        /// ComponentsFolderWithBelowFolder delete (for Folder)
        /// </summary>
        /// <param name="dbKey">delete ondition</param>
        /// <returns>delete</returns>
        int DeleteForFoldersFolder(Hashtable dbKey);

        /// <summary>
        /// Folder pass of Component deletion (for Folder).
        /// </summary>
        /// <param name="dbKey">delete path</param>
        /// <returns>delete</returns>
        int DeleteForFolderPathsFolder(Hashtable dbKey);

        /// <summary>
        /// Rename the folder name.
        /// </summary>
        /// <param name="updateKeys">Rename path</param>
        /// <returns>Renew change</returns>
        int UpdateFolderName(Hashtable updateKeys);

        /// <summary>
        /// Update the folder whose ID is 'folderId'.
        /// </summary>
        int UpdateFolders(string folderId, IDictionary<string, object> dataMap);

        /// <summary>
        /// Select component under recyle bin by a folderId.
        /// </summary>
        VSDDDataReader SelectComponentUnderRecycler(Hashtable selKey);

        /// <summary>
        /// Select all root folder.
        /// </summary>
        /// <returns>all root folder</returns>
        VSDDDataReader SelectRootFolderExceptSP();

        /// <summary>
        /// Create a folder for registering an bend schedule.
        /// </summary>
        /// <param name="wnNo">Folder name created (WN number)</param>
        /// <param name="wcName">Folder name created (WC name)</param>
        /// <returns>Created folder Id</returns>
        string CreateBendScheduleFolder(string wnNo, string wcName);
        /// <summary>
        /// Takes a folder ID such as the one CreateBendScheduleFolder returns, and returns a count.
        /// </summary>
        int DeleteBendScheduleFolder(string folderId);
        /// <summary>
        /// Two adjacent bools (ExcludeTrash, ExcludeSchedule) and two adjacent ints (NodeLevel,
        /// MaxLevel) can be swapped without a compile error.
        /// </summary>
        VSDDDataReader GetPathStructure(string FolderID, int NodeLevel, int MaxLevel, bool ExcludeTrash, bool ExcludeSchedule, string folderNameCondition);
        /// <summary>
        /// Returns the level as an int. GetMaxFolderLevel documents -999 as its error value, so
        /// check which convention applies before comparing the two.
        /// </summary>
        int GetFolderLevelFromFolderID(string FolderID);
        /// <summary>
        /// Get the maximum level of the folder.
        /// </summary>
        /// <returns>Folder level.On the occurrence of an error, "-999" is returned.</returns>
        int GetMaxFolderLevel();
        /// <summary>
        /// Takes an int level of the kind GetFolderLevelFromFolderID and GetMaxFolderLevel return.
        /// </summary>
        VSDDDataReader GetFolderListFromFolderLevel(int FolderLevel);
        /// <summary>
        /// Takes one ID string and returns one ID string.
        /// </summary>
        string GetNodeIdOfMaxHop(string leafId);

        /// <summary>
        /// Retrieves auto-delete target folder list.
        /// </summary>
        /// <param name="settingDeleteDays">Number of days to set auto-delete</param>
        /// <returns>Auto-delete target folder list</returns>
        List<string> GetAutoDeleteFolderList(int settingDeleteDays);
        /// <summary>
        /// Takes a single folder ID string and returns a reader.
        /// </summary>
        VSDDDataReader SelectComponentsWithoutRelated(string folderID);

        /// <summary>
        /// Load duplicate folders by paths.
        /// </summary>
        VSDDDataReader LoadDuplicateFolders();

        /// <summary>
        /// Retrieve whether same name Component is exists in inside the target folder or not by the name group of generic list. 
        /// Recycle bin except by all Folder path will be confirmed.
        /// </summary>
        /// <param name="folderNames">The Component name which is about to give target folder</param>
        /// <returns>true: Exist, false: Not exists</returns>
        bool IsExistSameNameExceptRecycle(List<string> folderNames);

        /// <summary>
        /// Same name Component exists whether it returns within the inside target folder.
        /// When self is component_id return false.
        /// Except recycle bin, target all Folder path is confirmed.
        /// </summary>
        /// <param name="folders">
        /// Key is component_id, value is name which wants to give target folder</param>
        bool IsExistSameNameWithoutOwnExceptRecycle(Dictionary<string, string> folders);

        /// <summary>
        /// Doesn't include recyclebin. Obtain Folder. 
        /// </summary>
        VSDDDataReader SelectNormalFolder(string folderName);
    }
}
