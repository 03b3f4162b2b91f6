using System.Collections;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling
{
    /// <summary>
    /// Declared internal, unlike the other handler interfaces, so it is visible only within this
    /// assembly.
    /// </summary>
    internal interface IDbLoadRecycler : IDbHandling
    {
        /// <summary>
        /// Retrieves recycler trash folders and Components with specification of folder ID and sort conditions
        /// </summary>
        /// <param name="selKey">ID of target folder</param>
        /// <returns>Retrieve result</returns>
        VSDDDataReader LoadRecycler(Hashtable selKey);
    }
}
