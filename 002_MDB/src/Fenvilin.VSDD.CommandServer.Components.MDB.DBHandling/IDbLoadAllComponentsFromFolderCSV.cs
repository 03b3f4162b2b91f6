using System.Collections;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Components;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling
{
    /// <summary>
    /// Single-member handler. The DXDisplayTarget mode is passed alongside the key table, not
    /// inside it.
    /// </summary>
    public interface IDbLoadAllComponentsFromFolderCSV : IDbHandling
    {
        /// <summary>
        /// Retrieves Component and Document information that are included in the target Folder.
        /// </summary>
        /// <param name="selKey">target Folder Id</param>
        /// <param name="mode"> request data mode</param>
        /// <returns>Reader that stores the Folder information</returns>
        VSDDDataReader LoadAllComponentsFromFolderCSV(Hashtable selKey, DXDisplayTarget mode);
    }
}
