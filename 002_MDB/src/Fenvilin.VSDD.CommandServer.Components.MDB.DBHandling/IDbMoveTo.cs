using System.Collections;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling
{
    /// <summary>
    /// This interface contains all methods related to generating handler for MoveTo service.
    /// </summary>
    public interface IDbMoveTo : IDbHandling
    {
        /// <summary>
        /// Delete the subsequent affix paths on the move source. 
        /// </summary>
        /// <param name="keys">specified component keys</param>
        /// <returns>Records count</returns>
        int MoveTo_DeleteComponentPaths(Hashtable keys);

        /// <summary>
        /// Update the parent Componentid in the Component information.
        /// </summary>
        /// <param name="keys">specified component keys</param>
        /// <returns>updated count</returns>
        int MoveTo_UpdateComponent(Hashtable keys);

        /// <summary>
        /// Select Component information related to the moved Component.
        /// </summary>
        /// <param name="selectKeys">specified component</param>
        /// <returns>Reader that stores Component information</returns>
        VSDDDataReader MoveTo_SelectComponent(Hashtable selectKeys);

        /// <summary>
        /// Delete the subordinate concatenation pass on the move source.
        /// </summary>
        /// <param name="dbKey">Folder pass to be deleted</param>
        /// <returns>Records count</returns>
        int MoveTo_DeleteFolderPaths(Hashtable dbKey);

        /// <summary>
        /// Insert the pass in the folder by the move destination.
        /// </summary>
        /// <param name="dbKey">Pass information</param>
        /// <returns>Records count</returns>
        int MoveTo_InsertFolderPaths(Hashtable dbKey);

        /// <summary>
        /// UpdateFolder
        /// </summary>
        /// <param name="dbKey">Folder information</param>
        /// <returns>Records count</returns>
        int MoveTo_UpdateFolders(Hashtable dbKey);
    }
}
