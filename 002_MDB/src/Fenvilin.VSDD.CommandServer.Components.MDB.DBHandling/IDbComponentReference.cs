using System.Collections;
using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Components.Persistences;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling
{
    /// <summary>
    /// This interface contains all methods related to generating handler for ComponentReference table.
    /// </summary>
    public interface IDbComponentReference : IDbHandling
    {
        /// <summary>
        /// Delete ComponentReference that is specified.
        /// </summary>
        /// <param name="componentId">componentId</param>
        /// <param name="referenceComponentID">referenceComponentID</param>
        /// <returns>The number of deleted records</returns>
        int Delete(string componentId, string referenceComponentID);

        /// <summary>
        /// Delete ComponentReference that is specified.
        /// </summary>
        /// <param name="componentId">componentId</param>
        /// <returns>The number of deleted records</returns>
        int Delete(string componentId);

        /// <summary>
        /// Update the records of ComponentReference table.
        /// </summary>
        /// <param name="componentId">componentIdoldkey</param>
        /// <param name="referenceComponentID">referenceComponentIDoldkey</param>
        /// <param name="quantity">quantityfaw</param>
        /// <returns>The number of updated records</returns>
        int Update(string componentId, string referenceComponentID, int quantity);

        /// <summary>
        /// Update the records of ComponentReference table.
        /// </summary>
        /// <param name="orgComponentId">orgComponentId</param>
        /// <param name="orgReferenceComponentID">orgReferenceComponentID</param>
        /// <param name="newComponentId">newComponentId</param>
        /// <returns>The number of updated records</returns>
        int Update(string orgComponentId, string orgReferenceComponentID, string newComponentId);

        /// <summary>
        /// Select ComponetReference.
        /// </summary>
        /// <param name="componentId">componentId</param>
        /// <param name="referenceComponentID">referenceComponentID</param>
        /// <returns>Reader that stores the ComponetReferenc</returns>
        VSDDDataReader Select(string componentId, string referenceComponentID);

        /// <summary>
        /// Select ComponentReference.
        /// </summary>
        /// <param name="componentId">componentId</param>
        /// <returns>Reader that stores the ComponentReference</returns>
        VSDDDataReader Select(string componentId);

        /// <summary>
        /// Select ComponentReference.
        /// </summary>
        /// <param name="referenceComponentID">referenceComponentID</param>
        /// <returns>Reader that stores the ComponentReference</returns>
        VSDDDataReader SelectByReferenceComponentID(string referenceComponentID);

        /// <summary>
        /// Select ComponentReference that do not include data under the Recycle bin.
        /// </summary>
        /// <param name="referenceComponentID">referenceComponentID</param>
        VSDDDataReader SelectByReferenceComponentIDWithOutRecycleBin(string referenceComponentID);

        /// <summary>
        /// Get the referenced count of ComponentReference that is specified.
        /// </summary>
        /// <param name="componentId">componentId</param>
        int GetReferencedCount(string componentId);

        /// <summary>
        /// Get the structure of  Component that has reference structure.
        /// </summary>
        VSDDDataReader LoadReferenceStructure(List<string> componentIdList, IList<string> excludeTypeList);

        /// <summary>
        /// Same parameter list as LoadReferenceStructure above. Only the name selects which
        /// structure is read.
        /// </summary>
        VSDDDataReader LoadOldReferenceStructure(List<string> componentIdList, IList<string> excludeTypeList);

        /// <summary>
        /// 参照情報を登録する。
        /// </summary>
        /// <param name="componentId">ComponentId</param>
        /// <param name="referenceComponentID">参照先ComponentId</param>
        /// <param name="quantity">参照数</param>
        int Insert(string componentId, string referenceComponentID, int quantity);

        /// <summary>
        /// 指定Componentを参照している最初の親Componentを返す
        /// </summary>
        /// <param name="realComponentId">参照先ComponentId</param>
        List<string> selectFirstParentComponent(string realComponentId);

        /// <summary>
        /// 指定した引数を条件に削除する.
        /// </summary>
        int Delete(Hashtable selKey);

        /// <summary>
        /// 指定した参照先Idの参照情報を削除
        /// </summary>
        /// <param name="referenceId">参照先COMPONENTID</param>
        /// <returns>RecordCount</returns>
        int DeleteByReferenceID(string referenceId);
    }
}
