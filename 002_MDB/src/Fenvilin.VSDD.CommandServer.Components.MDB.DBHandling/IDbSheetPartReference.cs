/*
 * Declares select, insert, delete and copy operations on sheet part references, addressed by
 * Hashtable keys or component IDs.
 */
using System.Collections;
using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling
{
    /// <summary>
    /// DBアクセス用インターフェース： シートパート参照 の操作
    /// </summary>
    public interface IDbSheetPartReference : IDbHandling
    {
        VSDDDataReader Select(Hashtable sqlKey);
        int Insert(Dictionary<string, object> keys);
        /// <summary>
        /// シートパート参照を削除する
        /// </summary>
        int Delete(Hashtable sqlKey);
        /// <summary>
        /// Overload that deletes by a list of component IDs instead of Hashtable keys.
        /// </summary>
        int Delete(List<string> componentIDs);
        int Copy(string orgComponentId, string newComponentId);
    }
}
