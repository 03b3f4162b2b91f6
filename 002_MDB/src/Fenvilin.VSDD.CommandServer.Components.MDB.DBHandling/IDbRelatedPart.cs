/*
 * Declares lookups that map component IDs to the IDs they are related to, as an extension of
 * IDbHandling. Results come back in several shapes: reader rows, bool checks, a single string, a
 * List of IDs, or a Dictionary of string pairs. Hashtable-keyed members take their criteria
 * untyped, while the later members take one component ID string. The update and release calls
 * return bool rather than a count.
 */
using System.Collections;
using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling
{
    /// <summary>
    /// DBアクセス用インターフェース： DataConversionor.
    /// </summary>
    public interface IDbRelatedPart : IDbHandling
    {
        /// <summary>
        /// Takes a Hashtable of keys and returns reader rows for component IDs; the next member
        /// does the same for program IDs.
        /// </summary>
        VSDDDataReader SelectComponentIdFromSemComponentId(Hashtable selKey);
        /// <summary>
        /// Mirrors the member above, using SemProgramId in place of SemComponentId.
        /// </summary>
        VSDDDataReader SelectProgramIdFromSemProgramId(Hashtable selKey);
        /// <summary>
        /// SDDのパートを示すComponentIdならばTrue
        /// </summary>
        bool isSddComponentID(Hashtable selKey);
        /// <summary>
        /// SDDのプログラムを示すComponentIdならばTrue
        /// </summary>
        bool isSddProgramID(Hashtable selKey);

        /// <summary>
        /// 関連するコンポーネトIDを返します。
        /// </summary>
        string SelectRelatedPartID(Hashtable selKey);

        /// <summary>
        /// 指定したIDに関連しているIDのリストを子孫も含めて返す
        /// </summary>
        List<string> SelectRelatedPartIDwithSub(Hashtable selKey);
        /// <summary>
        /// 指定したIDに関連しているIDのリストを子孫と指定したIDを含めて返す
        /// </summary>
        List<string> GetRelatedIDwithOwn(string strID);
        /// <summary>
        /// 指定したIDに関連しているIDのリストを返す構造もとる
        /// </summary>
        Dictionary<string, string> GetRelatedComponents(string strID);
        /// <summary>
        /// 指定したIDの関連していいるIDの関連を解除する
        /// </summary>
        bool UpdateRelatedID(string strID, string relatedID);
        /// <summary>
        /// 指定したIDの関連するIDの関連元パートが「SDD」の場合に関連を解除する
        /// </summary>
        bool ReleaseRelatedIDByTypeSDD(string strID);

        /// <summary>
        /// 指定のIDがパートならばそれ自身を、パートの部品ならば親のIDを返す
        /// </summary>
        VSDDDataReader GetParentOrSelfID(string componentId);

        /// <summary>
        /// 部品ならば自身を参照するパートのIDを、パートならば部品が自身を参照している部品のIDを返す
        /// </summary>
        VSDDDataReader GetRelatedIDToChildren(string componentId);

        /// <summary>
        /// 部品ならば自身が参照しているを、パートならば自身とグループの部品が参照しているIDを返す
        /// </summary>
        VSDDDataReader GetRelatedIDToSelf(string componentId);

        /// <summary>
        /// 子の部品とその部品に関連するComponentIdを返す
        /// </summary>
        VSDDDataReader GetChildAndChildRelatedComponentId(string componentId);
    }
}
