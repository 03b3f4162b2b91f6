using System.Collections;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling
{
    /// <summary>
    /// Declares DeleteComponentInternal(Hashtable) with the same signature as IDbComponent. A class
    /// implementing both interfaces satisfies both with one public method unless it uses explicit
    /// interface implementation.
    /// </summary>
    public interface IDbComponentPaths : IDbHandling
    {
        /// <summary>
        /// ComponentPathsWithBelowComponentInternal
        /// </summary>
        /// <param name="keys">Deleted information</param>
        /// <returns>Deletion number</returns>
        int DeleteComponentInternal(Hashtable keys);

        /// <summary>
        /// Create the target path pass table.
        /// </summary>
        /// <param name="keys">Created path</param>
        /// <returns>Creation number</returns>
        int CreateComponentInternal(Hashtable keys);
        /// <summary>
        /// The bool comes first and the key table second, the reverse of the Hashtable-first
        /// members elsewhere.
        /// </summary>
        VSDDDataReader BuildComponentPathMap(bool isFromComponent, Hashtable selKey);
        /// <summary>
        /// Takes the IDs as one string rather than a list.
        /// </summary>
        VSDDDataReader GetChildrenByIDs(string strIds);
    }
}
