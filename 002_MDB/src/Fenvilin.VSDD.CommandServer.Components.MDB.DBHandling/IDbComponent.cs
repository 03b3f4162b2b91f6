using System;
using System.Collections;
using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling
{
    /// <summary>
    /// This interface contains all methods related to generating handler for Component or Product table.
    /// </summary>
    public interface IDbComponent : IDbHandling
    {
        /// <summary>
        /// Check whether component exists on database.
        /// </summary>
        /// <returns>If exist, return "true". Otherwise, return "false".</returns>
        bool IsExistComponent(string componentId);

        // FindComponentPath between Shell and CommandServer layers cannot use IEntityKey instance...
        /// <summary>
        /// Find the database path of a Component by Component ID.
        /// </summary>
        /// <param name="componentId">Component ID for search</param>
        /// <returns>The full path based at the Top Folder of End User Space.  If a Component cannot be found, null will be returned.</returns>
        string FindComponentPath(string componentId);
        /// <summary>
        /// Find the full paths of all Components in the List by Component IDs.
        /// </summary>
        /// <param name="stringcompIDList">Component ID List for search</param>
        /// <returns>Dictionary key:Component ID,value:Full Path.)</returns>
        Dictionary<string, string> FindComponentPathList(List<string> stringcompIDList);

        /// <summary>
        /// Find a Component ID by full Component path.
        /// </summary>
        /// <param name="targetPath"> full Component path to search for</param>
        /// <returns>If targetPath cannot be found, null will be returned.</returns>
        string FindComponentId(string targetPath);
        /// <summary>
        /// Find a Component ID by direct Folder Key and a Component path. This method may be faster than the method
        /// which receives only the Component path as the first parameter.
        ///
        /// For example, you are designing the following architecture.
        ///   (A) ="Component A" which is a part in the some folder
        ///   (B) ="Component B" which is a part in the some folder
        ///   (C) ="Component C" which is a part that satisfies 'pathX is the child of pathY'
        /// In this case, when you spends the ID of 'component ID of (A)' and 'component path of (C)' for this method,
        /// you can get 'component ID of (C)'.
        /// </summary>
        /// <see cref="IDbComponent.FindComponentId(String targetPath)"/>
        /// <param name="folderKey">Key of folder that contains the targetPath's ancestor. Components under this path may be searched</param>
        /// <param name="targetPath">Full path to search for (the first chanacter is '/'. then
        /// each of delimited string is like 'path=Component Title'. 'path=Hash of ancestors in folderKey')</param>
        /// <returns>If a Component is not found, null will be returned.</returns>
        string FindComponentId(IEntityKey folderKey, string targetPath);
        /// <summary>
        /// Find a Component ID by direct Folder Key and a Component path. This method may be faster than the method
        /// which receives only the Component path as the first parameter.
        /// </summary>
        /// <see cref="IDbComponent.FindComponentId(String targetPath)"/>
        /// <param name="folderKey">Key of folder that contains the targetPath's ancestor. Components under this path may be searched</param>
        /// <param name="targetPath">Full path to search for (the first chanacter is '/'. then
        /// each of delimited string is like 'path=Component Title'. 'path=Hash of ancestors in folderKey')</param>
        /// <param name="includeRecycler">true - Includes recycle bin for search</param>
        /// <returns>If a Component is not found, null will be returned.</returns>
        string FindComponentId(IEntityKey folderKey, string targetPath, bool includeRecycler);

        /// <summary>
        /// Select the child components below the path specified.
        /// </summary>
        /// <param name="selKey">Target path</param>
        /// <returns>Result of tree structure</returns>
        VSDDDataReader SelectComponentTree(Hashtable selKey);



        /// <summary>
        /// Delete the component which has specified path.
        /// </summary>
        /// <param name="keys">Delete target path</param>
        /// <returns>Processed rows</returns>
        int DeleteComponentInternal(Hashtable keys);

        /// <summary>
        /// Select the components below the path specified.
        /// </summary>
        /// <param name="selKey">findsub path</param>
        /// <returns>Result of tree structure</returns>
        VSDDDataReader selectComponentIdsByTopId(Hashtable selKey);

        /// <summary>
        /// Update LastWriteTime of the Component character.
        /// </summary>
        /// <param name="updateKey">Specified path</param>
        /// <returns>Update number</returns>
        int UpdateComponentLastWriteTime(Hashtable updateKey);

        /// <summary>
        /// Insert into Component table.
        /// </summary>
        /// <param name="insertKey">Component</param>
        /// <returns>Insert number</returns>
        int Insert(Hashtable insertKey);

        /// <summary>
        /// Update parent document's last write time.
        /// </summary>
        int UpdateParentDocumenttLastWriteTime(Hashtable updateKey);

        /// <summary>
        /// Update DocIconFlg in Component list.
        /// </summary>
        int UpdateDocIconFlg(string columnName, Hashtable updateKey);

        /// <summary>
        /// Select ComponetIDList in each Folder.(RecyclerBin is deleted)
        /// </summary>
        /// <param name="selKey">Folder Id List</param>
        /// <returns>Reader</returns>
        VSDDDataReader SelectComponentIDList(Hashtable selKey);

        /// <summary>
        /// ComponentsFolderWithBelowComponentInternal(For Component delete)
        /// </summary>
        /// <param name="dbKey">Delete conditions</param>
        /// <returns>Delete</returns>
        int DeleteForComponentsFolder(Hashtable dbKey);

        /// <summary>
        /// ComponentsFolderWithBelowComponentInternal only for Undo
        /// </summary>
        /// <param name="dbKey">Delete conditions</param>
        /// <returns>Delete</returns>
        int DeleteForComponentsFolderTop(Hashtable dbKey);

        /// <summary>
        /// ComponentPaths(For Component delete)
        /// </summary>
        /// <param name="dbKey">Delete conditions</param>
        /// <returns>Delete</returns>
        int DeleteForComponentPathsFolder(Hashtable dbKey);

        /// <summary>
        /// Get all Component Titles the list,
        /// and if the title desgnated ID list it is appended current time.
        /// </summary>
        /// <param name="componentIds">The component's id list</param>
        /// <returns>Title list</returns>
        VSDDDataReader GetComponentTitles(string componentIds);

        /// <summary>
        /// Returns the Component which has designated name from the Component table, by the Folder path.
        /// </summary>
        /// <param name="selKey">Hash table with Folder path and Component name</param>
        /// <returns>Component information that became target</returns>
        VSDDDataReader LoadComponent(Hashtable selKey);

        /// <summary>
        /// Returns the Component which has designated component_id from the Component table.
        /// </summary>
        /// <param name="componentIds">Component</param>
        /// <returns>Component information that became target</returns>
        VSDDDataReader LoadComponentsPlain(string componentIds);
        /// <summary>
        /// The ID list arrives as one string, and the sort settings are strings too, including
        /// sortOrderDesc. This overload puts sortKeyAttributeName before strIdList, while
        /// LoadComponentsPlainById_Sort_1 puts strIdList first. Every argument is a string, so the
        /// compiler will not catch swapped positions.
        /// </summary>
        VSDDDataReader LoadComponentsPlain_Sort_1(string sortKeyAttributeName, string strIdList, string sortOrderDesc, string sortKeyColumnName);
        /// <summary>
        /// Takes the ID list first and then an attribute name. It differs from _Sort_2_2 only by
        /// that extra string.
        /// </summary>
        VSDDDataReader LoadComponentsPlain_Sort_2_1(string strIdList, string sortKeyAttributeName);
        /// <summary>
        /// Takes only the ID list. It has the same shape as _Sort_5_2, so callers choose between
        /// them by name alone.
        /// </summary>
        VSDDDataReader LoadComponentsPlain_Sort_2_2(string strIdList);
        /// <summary>
        /// Here sortKeyColumnName comes before sortOrderDesc, the same order as in _Sort_3 and
        /// _Sort_4.
        /// </summary>
        VSDDDataReader LoadComponentsPlain_Sort_2_3(string strIdList, string sortKeyColumnName, string sortOrderDesc);
        /// <summary>
        /// _Sort_3 and _Sort_4 have identical signatures. Overload resolution cannot tell them
        /// apart, so the method name alone picks the query.
        /// </summary>
        VSDDDataReader LoadComponentsPlain_Sort_3(string strIdList, string sortKeyFileType, string sortKeyColumnName, string sortOrderDesc);
        /// <summary>
        /// Same parameter list and order as _Sort_3. Every argument is a string.
        /// </summary>
        VSDDDataReader LoadComponentsPlain_Sort_4(string strIdList, string sortKeyFileType, string sortKeyColumnName, string sortOrderDesc);
        /// <summary>
        /// The file-type counterpart of _Sort_2_1: an ID list plus one sort key.
        /// </summary>
        VSDDDataReader LoadComponentsPlain_Sort_5_1(string strIdList, string sortKeyFileType);
        /// <summary>
        /// Takes only the ID list, like _Sort_2_2.
        /// </summary>
        VSDDDataReader LoadComponentsPlain_Sort_5_2(string strIdList);

        /// <summary>
        /// Returns the Component which has designated component_id from the Component table.
        /// </summary>
        /// <param name="strIdList">Component</param>
        /// <returns>Component information that became target</returns>
        VSDDDataReader LoadComponentsPlainById(string strIdList);
        /// <summary>
        /// Mirrors LoadComponentsPlain_Sort_1 but puts strIdList first and sortOrderDesc before
        /// sortKeyColumnName. Keep the argument order straight when switching between the two
        /// families.
        /// </summary>
        VSDDDataReader LoadComponentsPlainById_Sort_1(string strIdList, string sortKeyAttributeName, string sortOrderDesc, string sortKeyColumnName);
        /// <summary>
        /// Same parameter order as LoadComponentsPlain_Sort_2_1.
        /// </summary>
        VSDDDataReader LoadComponentsPlainById_Sort_2_1(string strIdList, string sortKeyAttributeName);
        /// <summary>
        /// Takes only the ID list, like _Sort_5_2 below.
        /// </summary>
        VSDDDataReader LoadComponentsPlainById_Sort_2_2(string strIdList);
        /// <summary>
        /// Column name comes before order flag, as in the non-ById _Sort_2_3.
        /// </summary>
        VSDDDataReader LoadComponentsPlainById_Sort_2_3(string strIdList, string sortKeyColumnName, string sortOrderDesc);
        /// <summary>
        /// Has the same signature as _Sort_4 below; only the name distinguishes them.
        /// </summary>
        VSDDDataReader LoadComponentsPlainById_Sort_3(string strIdList, string sortKeyFileType,string sortKeyColumnName, string sortOrderDesc);
        /// <summary>
        /// Has the same parameter list as _Sort_3.
        /// </summary>
        VSDDDataReader LoadComponentsPlainById_Sort_4(string strIdList, string sortKeyFileType,string sortKeyColumnName, string sortOrderDesc);
        /// <summary>
        /// An ID list plus a file-type sort key, passed as strings.
        /// </summary>
        VSDDDataReader LoadComponentsPlainById_Sort_5_1(string strIdList, string sortKeyFileType);
        /// <summary>
        /// Takes only the ID list.
        /// </summary>
        VSDDDataReader LoadComponentsPlainById_Sort_5_2(string strIdList);

        /// <summary>
        /// Returns the Component which has designated component_id from the Component table.
        /// </summary>
        /// <param name="strIdList">Component</param>
        /// <returns>Component information that became target</returns>
        VSDDDataReader LoadComponents(string strIdList);

        /// <summary>
        /// Returns the Component which has designated component_id from the Component table.
        /// </summary>
        /// <param name="strIdList">Component</param>
        /// <returns>Component information that became target</returns>
        VSDDDataReader LoadComponentsById(string strIdList);

        /// <summary>
        /// Update the Component.
        /// </summary>
        /// <param name="updateKey">Key of specified path</param>
        /// <param name="dataMap">Update data</param>
        /// <returns>Number of updates</returns>
        int UpdateComponent(Hashtable updateKey, IDictionary<string, object> dataMap);

        /// <summary>
        /// Submitted path of the designated Component card revise.
        /// And submits that path in the Component pass table.
        /// </summary>
        /// <param name="updateKey">Renew path / Component</param>
        /// <returns>Change</returns>
        int RenameComponent(Hashtable updateKey);

        /// <summary>
        /// Retrieves all Components from the database, and returns the result.
        /// </summary>
        /// <param name="selectKeys">Not used</param>
        /// <returns>Reader that stores the detail information about the all Components</returns>
        VSDDDataReader LoadAllComponentsFromComponentCSV(Hashtable selectKeys);
        /// <summary>
        /// Overload of the method above with an extra DisableProcessingStatus from
        /// Common.ComDisableProcessing. The two-argument form is the one to use when that status
        /// matters to the caller.
        /// </summary>
        VSDDDataReader LoadAllComponentsFromComponentCSV(Hashtable selectKeys, Common.ComDisableProcessing.DisableProcessingStatus disableProcessingStatus);

        /// <summary>
        /// Find sub components of the target Component card.
        /// </summary>
        /// <param name="selectKeys">ComponentId</param>
        /// <returns>Reader that stores the information about Components</returns>
        VSDDDataReader FindSubComponents(Hashtable selectKeys);

        /// <summary>
        /// Returns the CreationTime which has designated component_id from the Component table.
        /// </summary>
        /// <param name="componentId">Component id</param>
        /// <returns>CreationTime</returns>
        DateTime selectCreationTimeByComponentId(string componentId);

        /// <summary>
        /// Returns the ParentID which has designated component_id from the Component table.
        /// </summary>
        /// <param name="componentId">Component id</param>
        string selectParentIDByComponentId(string componentId);

        /// <summary>
        /// Returns all component information which has designated document_id from the document table and the component tables.
        /// </summary>
        /// <param name="selectKeys">document id</param>
        /// <returns>component information</returns>
        VSDDDataReader selectComponentByDocumentId(Hashtable selectKeys);

        /// <summary>
        /// Update component's parentID and LastWriteTime.
        /// </summary>
        /// <param name="updateKey">Specified path</param>
        /// <returns>Update number</returns>
        int UpdateParentComponentLastWriteTime(Hashtable updateKey);
        /// <summary>
        /// Takes one ID as a string and returns a list of type strings, not a reader.
        /// </summary>
        List<string> GetSubComponentTypes(string strID);
        /// <summary>
        /// Takes the same key table as GetLastWriteTimeByDateTimeType below but returns a string.
        /// Pick the overload by the type the caller needs.
        /// </summary>
        string GetLastWriteTime(Hashtable dbKey);
        /// <summary>
        /// Returns a DateTime for the same key table as GetLastWriteTime.
        /// </summary>
        DateTime GetLastWriteTimeByDateTimeType(Hashtable dbKey);
        /// <summary>
        /// Reports its outcome as a bool, unlike the update members here that return a row count.
        /// ftCnt is an int.
        /// </summary>
        bool UpdateFastenerToltal(string compid, int ftCnt);
        string GetComponentType(string strID);

        /// <summary>
        /// Decideds already sdd data.(Sdd, sddBendPart)
        /// </summary>
        /// <param name="selectKeys">Part name</param>
        /// <returns>Exist data:true,not exist data:false</returns>
        bool ExistSddbendPart(Hashtable selectKeys);

        #region RobotBend関連
        /// <summary>
        /// Takes a single component ID and returns only a bool.
        /// </summary>
        bool existRobotBendProgram(string componentId);
        /// <summary>
        /// componentIds is one string, not a list. robotBendSemIds is passed by ref, so the
        /// implementation can replace the caller's list as well as fill it. The caller must pass an
        /// assignable, definitely assigned variable.
        /// </summary>
        void GetRobotBendSemId(string componentIds, ref IList<string> robotBendSemIds);
        #endregion

        /// <summary>
        /// Takes no arguments, so the caller cannot narrow the result set.
        /// </summary>
        IList<string> GetSheetIdWithoutRecycler();

        /// <summary>
        /// search by componentname and componenttype(ex. using re-export check)
        /// </summary>
        /// <param name="componentName">componentName</param>
        /// <param name="componentType">componentType</param>
        /// <returns>Component information that became target</returns>
        VSDDDataReader LoadComponentsByName(string componentName, string componentType);

        /// <summary>
        /// search by componentname and componenttype
        /// </summary>
        /// <param name="folderId"> search target folder id </param>
        /// <param name="nameExpWord">search name </param>
        /// <param name="componentType">search type(folder or not folder) </param>
        /// <returns>Component information that became target</returns>
        VSDDDataReader LoadComponentsByPartialMatchNameInFolder(string folderId, string nameExpWord, string componentType);

        /// <summary>
        /// search by componentname and componenttypes(ex. new export select check)
        /// </summary>
        /// <param name="componentName">componentName</param>
        /// <param name="componentTypes">componentTypes</param>
        /// <returns>Component information that became target</returns>
        VSDDDataReader LoadComponentsByName(string componentName, IList<string> componentTypes);

        /// <summary>
        /// Return the parent ID by explicit name of a Component.
        /// </summary>
        /// <param name="componentName">Name of the Component for search</param>
        /// <returns>If a Component does not found, it returns 'null'</returns>
        VSDDDataReader LoadParentComponentIDByName(string componentName);

        /// <summary>
        /// Get the Component for SELSAVIK3i. 
        /// </summary>
        /// <param name="componentId">Component ID as foreign key for Component table</param>
        Dictionary<string, object> GetComponentForSELSAVIK3i(string componentId);

        /// <summary>
        /// set 1 component
        /// </summary>
        int UpdateRecycleBinFlgFromComponent(string componentId, int val);

        /// <summary>
        /// set 1 folder 
        /// </summary>
        int UpdateRecycleBinFlgFromFolder(string folderId, int val);


        /// <summary>
        /// Get the part information necessary for Starting Production Designer. 
        /// </summary>
        /// <param name="componentId">Component ID</param>
        /// <returns>Reader that stores the part information</returns>
        VSDDDataReader GetThePartInfoForStartingProductionDesigner(string componentId);

        /// <summary>
        /// Decideds already sdd data.(Sdd, sddBendPart)
        /// </summary>
        /// <param name="selectKeys">Part name</param>
        /// <returns>Exist data:true,not exist data:false</returns>
        VSDDDataReader SelectDuplicatePartNameToRegistBendSchedule(Hashtable selectKeys);

        /// <summary>
        /// Part(including the part of bend) retrieves that is below the folder. 
        /// </summary>
        /// <param name="folderIds">containing folder id list (more than one)</param>
        /// <returns>Reader</returns>
        VSDDDataReader IsIncludeBendScheduleDataInFolders(string folderIds);
        
        /// <summary>
        /// Updates Part that was registered by SDD with the right name to another name.
        /// </summary>
        /// <param name="componentIds">component Id list (“,”comma separate)</param>
        /// <param name="disabled">yes or no</param>
        int UpdateProcessingDisabled(string componentIds, string disabled);

        /// <summary>
        /// Get target parts by sdd correspondence Part name
        /// </summary>
        /// <param name="sddPartsName"> part name of binding source (SDD part)</param>
        /// <param name="withRelated">True indicates that is to acquire [descendant of sddcomponents] together</param>
        /// <returns>fetched it search result</returns>
        VSDDDataReader SelectTargetPartsIntegratedSDD(string sddPartsName, bool withRelated);

        /// <summary>
        /// Get target parts of data title that was acquired is SDD part target that is copied corresponds to the name in CAM1 client 
        /// </summary>
        /// <param name="sddPartsName">part name of binding source (SDD part)</param>
        /// <param name="isDuplicateAllow">Duplicate name whether may be acceptable(true:duplicate allow false:not duplicate allow)</param>
        /// <param name="isOtherTypeAllow">Another type whether may be acceptable(true:another type allow false:another type not allow)</param>
        /// <returns>Target data titles that was acquired</returns>
        List<string> SelectDataTitlesUseCopyingIntegratedSDD(string sddPartsName, bool isDuplicateAllow, bool isOtherTypeAllow);

        /// <summary>
        /// Get target parts of data title that was acquired is SDD part target that is copied corresponds to the name in CAM1 client 
        /// </summary>
        /// <param name="dataNames">data names(attempt collection)</param>
        /// <param name="destinationPath">copy destination path</param>        
        /// <param name="isDuplicateAllow">Duplicate name whether may be acceptable(true:duplicate allow false:not duplicate allow)</param>        
        /// <param name="isOtherTypeAllow">Another type whether may be acceptable(true:another type allow false:another type not allow)</param>
        /// <returns>Target data titles that was acquired</returns>
        List<string> SelectDataTitlesUseCopying(List<string> dataNames, string destinationPath, bool isDuplicateAllow, bool isOtherTypeAllow);

        /// <summary>
        /// isAllNgを取得する
        /// </summary>
        VSDDDataReader SelectDisableProcessing(string componentId);
        
        /// <summary>
        /// PartコードNOを指定して、attribute値を更新する
        /// </summary>
        void UpdateAttributeValue(string componentId, int schemaAttributeNo, string value);
        /// <summary>
        /// Attribute名を指定して、attribute値を更新する
        /// </summary>
        void UpdateAttributeValue(string componentId, string schemaAttributeName, string value);
        /// <summary>
        /// Partコードを指定して、複数のattribute値を更新する
        /// </summary>
        void UpdateAttributeValue(string componentId, Dictionary<int, string> attributeNoAndValues);
        /// <summary>
        /// Attribute名を指定して、複数のattribute値を更新する
        /// </summary>
        void UpdateAttributeValue(string componentId, Dictionary<string, string> attributeNameAndValues);
        /// <summary>
        /// 全attributeType（もしくは全Component）が該当attribute値を更新する
        /// </summary>
        void UpdateAllAttributeValue(string colName, int attNo);
        /// <summary>
        /// Takes no arguments. Whatever rows it changes are chosen inside the implementation, not
        /// by the caller.
        /// </summary>
        void UpdateAllRecycleBingFlg();

        /// <summary>
        /// Returns void, so the caller gets no count of affected rows, unlike UpdateParentID and
        /// the other int-returning updates.
        /// </summary>
        void UpdateNumberReferenced(string componentId, int numberReferenced);
        /// <summary>
        /// Returns a ComponentFormatVersion for one component ID rather than a reader.
        /// </summary>
        ComponentFormatVersion GetFormatVersion(string componentId);

        /// <summary>
        /// Retrieves target part that corresponds in Path garbage in normal folder.  
        /// </summary>
        /// <param name="name">target name</param>
        /// <param name="type">target type</param>
        /// <param name="baseComponentId">Base component ID</param>
        /// <param name="second">Second schemaAttributeNo</param>
        /// <returns>The result of part that corresponds from a saved path</returns>
        VSDDDataReader SelectIntegratedDataByNameAndType(string name, string type, string baseComponentId, string second);

        /// <summary>
        /// Update Component class card the ParentID.
        /// </summary>
        /// <param name="componentID">Specified componentId</param>
        /// <param name="parentID">the ParentID</param>
        /// <returns>Update number</returns>
        int UpdateParentID(string componentID, string parentID);

        /// <summary>
        /// updates product/assembly info
        /// </summary>
        /// <param name="componentId">componentId</param>
        /// <param name="custName">custname</param>
        /// <param name="assySizeX">assyx</param>
        /// <param name="assySizeY">assyy</param>
        /// <param name="assySizeZ">assyz</param>
        int UpdateProductAssyInfo(string componentId, string custName, string assySizeX, string assySizeY, string assySizeZ);

        /// <summary>
        /// update product cust name
        /// </summary>
        /// <param name="componentId">componentId</param>
        /// <param name="custName">custname</param>
        int UpdateProductAssyInfo(string componentId, string custName);
                
        /// <summary>
        /// Search Component which has designated component_id from the Component table.
        /// </summary>
        /// <param name="parentId">ParentId</param>
        /// <returns>Component information that became target</returns>
        VSDDDataReader SelectComponentsFromParentID(string parentId);

        /// <summary>
        /// Get Name and Type of Component and its Parent as a result of DataReader
        /// </summary>
        /// <remarks>Component always has its parent. Add condition(ParentId is not null) for safety</remarks>
        /// <param name="componentId">Component Id</param>
        /// <returns>Name and Type of Component and its Parent</returns>
        VSDDDataReader GetNameAndTypeWithParent(string componentId);

        #region わたり電極図面関連
        /// <summary>
        ///  Returns the Component which has designated component_type1 or component_type2 in the Component table.
        /// </summary>
        /// <param name="type1">Component Type1</param>
        /// <param name="type2">Component Type2</param>
        /// <returns>Component information that became target</returns>
        VSDDDataReader DuplicateCheck(string type1, string type2);

        /// <summary>
        ///  Returns the Component which has designated component_type in the Component table.
        /// </summary>
        /// <param name="type">Component Type</param>
        /// <returns>Component information that became target</returns>
        VSDDDataReader DuplicateCheck(string type);
        #endregion

        #region 加工基準性匡体形状データ

        /// <summary>
        /// ScheduleResultを空にする
        /// </summary>
        /// <param name="componentId">componentId</param>
        int ClearBlankScheduleResult(string componentId);

        /// <summary>
        /// AssemblySchedule.StartTimeを空にする
        /// </summary>
        /// <param name="componentId">componentId</param>
        int ClearBlankScheduleStartTime(string componentId);

        /// <summary>
        /// AssemblySchedule.Endtimeを空にする
        /// </summary>
        /// <param name="componentId">componentId</param>
        int ClearBlankScheduleEndTime(string componentId);

        /// <summary>
        /// 展開した加工基準性匡体の紐づくADDをクリアする
        /// </summary>
        /// <param name="componentId">componentId</param>
        void ClearAssemblySize(string componentId);
        #endregion

        /// <summary>
        /// Retrieves retrieve ID of Component target of same System.
        /// </summary>
        /// <param name="compomentId">Parent Component ID</param>
        /// <returns>Component ID list</returns>
        List<string> SelectComponentIdsInSingleLine(string compomentId);

        /// <summary>
        /// Retrieves retrieve ID of SDD Component target of same System.
        /// </summary>
        /// <param name="folderName">folder name including Part</param>
        /// <param name="sddPartsName">name of Part in SDD</param>
        /// <returns>Component ID list</returns>
        List<string> SelectComponentIdsInSingleLine(string folderName, string sddPartsName);


        // for 部品移動
        /// <summary>
        /// BulkMove部品、Componentを取得
        /// </summary>
        /// <returns>VSDDDataReader</returns>
        VSDDDataReader SelectBulkMovePart();

        /// <summary>
        /// BulkMoveに同名のPart,Folderが含まれるかチェックする
        /// </summary>
        /// <param name="partName">Part name</param>
        /// <param name="folderNameIn">親FOLDERName</param>
        /// <returns>VSDDDataReader</returns>
        VSDDDataReader IsExistBulkMovePart(string partName, string folderNameIn);

        /// <summary>
        /// 複数フォルダに存在する名前をすべて取得する
        /// </summary>
        VSDDDataReader GetNamesInFolders(List<string> folderIdList);
    }
}
