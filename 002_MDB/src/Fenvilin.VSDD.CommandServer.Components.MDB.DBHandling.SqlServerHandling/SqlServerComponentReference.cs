/*
 * Reads and writes the ComponentReference table, where each row links a ComponentID to a
 * ReferenceComponentID with a Quantity. Every method builds a SQL Server statement with named
 * parameters and hands it to the one shared SqlServerAccessor; the accessor's result or reader
 * goes back to the caller unchanged. The select methods follow links in both directions: down to
 * the components a component refers to, and up to the components that refer to it. Some queries
 * skip components whose RecycleBinFlg is set. The multi-level loaders and
 * selectFirstParentComponent unroll up to five or six levels of links as fixed self-joins instead
 * of recursing in SQL.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling
{
    /// <summary>
    /// componentの参照・被参照情報にアクセスするクラス
    /// </summary>
    class SqlServerComponentReference : IDbComponentReference
    {
        /// <summary>
        /// ロガー
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// アクセサオブジェクト
        /// </summary>
        private SqlServerAccessor _accessor = null;

        #region IDbHandlingの実装

        /// <summary>
        /// アクセサオブジェクトアクセサ
        /// </summary>
        public IDbAccessor Accessor
        {
            get { return _accessor; }
            // The setter casts to SqlServerAccessor, so assigning any other IDbAccessor
            // implementation throws InvalidCastException, while null is stored as is.
            set { _accessor = (SqlServerAccessor)value; }
        }
        #endregion

        /// <summary>
        /// コンストラクター
        /// </summary>
        /// <param name="access">ＤＢアクセス</param>
        public SqlServerComponentReference(SqlServerAccessor access)
        {
            // No null check is made here; with a null accessor, the first query method called
            // throws NullReferenceException.
            _accessor = access;
        }

        /// <summary>
        ///     参照情報削除処理
        /// </summary>
        /// <param name="componentId">対象のComponentID</param>
        /// <param name="referenceComponentID">参照先ComponentID</param>
        /// <returns>処理結果</returns>
        public int Delete(string componentId, string referenceComponentID)
        {
            // Removes only the single link between this pair of IDs and returns whatever the
            // accessor's Update reports.
            StringBuilder bld = new StringBuilder();

            bld.AppendLine("DELETE FROM ComponentReference ");
            bld.AppendLine("WHERE ComponentID = @ComponentID ");
            bld.AppendLine("AND ReferenceComponentID = @ReferenceComponentID ");

            Dictionary<string, object> parameters = new Dictionary<string, object>();

            parameters.Add("@ComponentID", componentId);
            parameters.Add("@ReferenceComponentID", referenceComponentID);

            return _accessor.Update(bld.ToString(), parameters);
        }

        /// <summary>
        ///     参照情報削除処理
        /// </summary>
        /// <param name="componentId">対象のComponentID</param>
        /// <returns>処理結果</returns>
        public int Delete(string componentId)
        {
            // Removes every outgoing link of the component, that is, all the rows in which it is
            // the referrer.
            StringBuilder bld = new StringBuilder();

            bld.AppendLine("DELETE FROM ComponentReference ");
            bld.AppendLine("WHERE ComponentID = @ComponentID ");

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ComponentID", componentId);

            return _accessor.Update(bld.ToString(), parameters);
        }

        /// <summary>
        /// 参照情報削除処理(参照先による指定)
        /// </summary>
        /// <param name="referenceId">参照先ComponentID</param>
        /// <returns>処理結果</returns>
        public int DeleteByReferenceID(string referenceId)
        {
            // Removes every incoming link, that is, all the rows that point at this ID from any
            // referrer.
            StringBuilder bld = new StringBuilder();

            bld.AppendLine("DELETE FROM ComponentReference ");
            bld.AppendLine("WHERE ReferenceComponentID = @ReferenceComponentID ");

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ReferenceComponentID", referenceId);

            return _accessor.Update(bld.ToString(), parameters);
        }

        /// <summary>
        /// 参照情報更新処理（参照数変更）
        /// </summary>
        /// <param name="componentId">対象のComponentID</param>
        /// <param name="referenceComponentID">参照先ComponentID</param>
        /// <param name="quantity">参照数</param>
        /// <returns>処理結果</returns>
        public int Update(string componentId, string referenceComponentID, int quantity)
        {
            // Changes only the Quantity of one existing link. This overload differs from the
            // rename overload only by the int type of its third argument.
            StringBuilder bld = new StringBuilder();

            bld.AppendLine("UPDATE ComponentReference ");
            // There is no trailing space here, but AppendLine ends the fragment with a newline, so
            // WHERE is still kept apart from @Quantity.
            bld.AppendLine("SET Quantity = @Quantity");
            bld.AppendLine("WHERE ComponentID = @ComponentID ");
            bld.AppendLine("AND ReferenceComponentID = @ReferenceComponentID ");

            Dictionary<string, object> parameters = new Dictionary<string, object>();

            parameters.Add("@Quantity", quantity);
            parameters.Add("@ComponentID", componentId);
            parameters.Add("@ReferenceComponentID", referenceComponentID);

            return _accessor.Update(bld.ToString(), parameters);
        }

        /// <summary>
        /// 参照情報更新処理（componentID変更）
        /// </summary>
        /// <param name="orgComponentId">対象のComponentID</param>
        /// <param name="referenceComponentID">参照先ComponentID</param>
        /// <param name="newComponentId">新ComponentID</param>
        /// <returns>処理結果</returns>
        public int Update(string orgComponentId, string referenceComponentID, string newComponentId)
        {
            // Moves one link to a new referrer by rewriting its ComponentID, and leaves the
            // ReferenceComponentID and Quantity as they were.
            StringBuilder bld = new StringBuilder();

            bld.AppendLine("UPDATE ComponentReference ");
            bld.AppendLine("SET ComponentID = @NewComponentID");
            bld.AppendLine("WHERE ComponentID = @ComponentID ");
            bld.AppendLine("AND ReferenceComponentID = @ReferenceComponentID ");

            Dictionary<string, object> parameters = new Dictionary<string, object>();

            parameters.Add("@ComponentID", orgComponentId);
            parameters.Add("@ReferenceComponentID", referenceComponentID);
            parameters.Add("@NewComponentID", newComponentId);

            return _accessor.Update(bld.ToString(), parameters);
        }

        #region Select
        /// <summary>
        /// 参照情報取得処理
        /// </summary>
        /// <param name="componentId">対象のComponentID</param>
        /// <param name="referenceComponentID">参照先ComponentID</param>
        /// <returns>VSDDDataReader</returns>
        public VSDDDataReader Select(string componentId, string referenceComponentID)
        {
            StringBuilder bld = new StringBuilder();

            // The columns are renamed to ChildComponentID and NumberOfChild, so callers must read
            // these alias names, not the table's column names.
            bld.AppendLine("SELECT ComponentID, ReferenceComponentID AS ChildComponentID, Quantity AS NumberOfChild ");
            bld.AppendLine("FROM ComponentReference ");
            bld.AppendLine("WHERE ComponentID = @ComponentID ");
            bld.AppendLine("AND ReferenceComponentID = @ReferenceComponentID; ");

            Dictionary<string, object> parameters = new Dictionary<string, object>();

            parameters.Add("@ComponentID", componentId);
            parameters.Add("@ReferenceComponentID", referenceComponentID);

            return _accessor.Select(bld.ToString(), parameters);
        }

        /// <summary>
        ///     参照情報取得処理
        /// </summary>
        /// <param name="componentId">対象のComponentID</param>
        /// <returns>VSDDDataReader</returns>
        public VSDDDataReader Select(string componentId)
        {
            StringBuilder bld = new StringBuilder();

            // The INNER JOIN adds the referenced component's Name and Type, and it drops any link
            // whose ReferenceComponentID has no row in Components.
            bld.AppendLine("SELECT R.ComponentID, R.ReferenceComponentID, R.Quantity, CR.Name AS ReferenceComponentName, CR.Type AS ReferenceComponentType ");
            bld.AppendLine("FROM ComponentReference AS R ");
            bld.AppendLine("INNER JOIN Components AS CR ON R.ReferenceComponentID = CR.ComponentID ");
            bld.AppendLine("WHERE R.ComponentID = @ComponentID ");

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ComponentID", componentId);

            return _accessor.Select(bld.ToString(), parameters);
        }

        /// <summary>
        ///     参照情報取得処理
        /// </summary>
        /// <param name="referenceComponentID">参照先のComponentID</param>
        /// <returns>VSDDDataReader</returns>
        public VSDDDataReader SelectByReferenceComponentID(string referenceComponentID)
        {
            StringBuilder bld = new StringBuilder();

            // Returns the referrers of the given ID, that is, every row pointing at it, with no
            // recycle-bin filter and no join.
            bld.AppendLine("SELECT ComponentID, ReferenceComponentID, Quantity ");
            bld.AppendLine("FROM ComponentReference ");
            bld.AppendLine("WHERE ReferenceComponentID = @ReferenceComponentID ");

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ReferenceComponentID", referenceComponentID);

            return _accessor.Select(bld.ToString(), parameters);
        }

        /// <summary>
        ///     参照情報取得処理
        /// </summary>
        /// <param name="referenceComponentID">参照先のComponentID</param>
        /// <returns>VSDDDataReader</returns>
        public VSDDDataReader SelectByReferenceComponentIDWithOutRecycleBin(string referenceComponentID)
        {
            StringBuilder bld = new StringBuilder();

            // Like SelectByReferenceComponentID, but the referrer must have a Components row whose
            // RecycleBinFlg is 0 or NULL. Referrers that are in the bin, or that have no
            // Components row, are left out.
            bld.AppendLine("SELECT R.ComponentID, R.ReferenceComponentID, R.Quantity ");
            bld.AppendLine("FROM ComponentReference R ");
            bld.AppendLine("INNER JOIN Components AS CR ");
            bld.AppendLine("ON R.ComponentID = CR.ComponentID ");
            bld.AppendLine("WHERE R.ReferenceComponentID = @ReferenceComponentID ");
            bld.AppendLine("AND (CR.RecycleBinFlg = 0 OR CR.RecycleBinFlg IS NULL) ");
            Dictionary<string, object> parameters = new Dictionary<string, object>();

            parameters.Add("@ReferenceComponentID", referenceComponentID);

            return _accessor.Select(bld.ToString(), parameters);
        }

        /// <summary>
        ///     Component参照数参照
        /// </summary>
        /// <param name="componentId">調査するComponentID</param>
        /// <returns>参照数</returns>
        public int GetReferencedCount(string componentId)
        {
            StringBuilder bld = new StringBuilder();

            // Counts the referrers of componentId that are not in the recycle bin, with the same
            // filter as SelectByReferenceComponentIDWithOutRecycleBin; the ID is bound to
            // @ReferenceComponentID.
            bld.AppendLine("SELECT COUNT(*) AS CNT ");
            bld.AppendLine("FROM ComponentReference AS CR ");
            bld.AppendLine("INNER JOIN Components AS C ON CR.ComponentID = C.ComponentID ");
            bld.AppendLine("WHERE CR.ReferenceComponentID = @ReferenceComponentID ");
            bld.AppendLine("AND ( C.RecycleBinFlg = 0 OR C.RecycleBinFlg IS NULL ) ");

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ReferenceComponentID", componentId);

            int ret = 0;
            using (VSDDDataReader reader = _accessor.Select(bld.ToString(), parameters))
            {
                // COUNT(*) returns exactly one row, so the loop reads the first row and stops. ret
                // stays 0 only if the reader yields no rows.
                while (reader.Read())
                {
                    ret = reader.GetInt16("CNT");
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// プリセットComponentの構成機器情報を階層構造のまま取得する
        /// </summary>
        /// <param name="componentIdList">Product/Part識別子リスト</param>
        /// <param name="excludeTypeList">除外する構成機器のタイプ</param>
        /// <returns>VSDDDataReader</returns>
        public VSDDDataReader LoadReferenceStructure(List<string> componentIdList, IList<string> excludeTypeList)
        {
            //SQLの作成
            StringBuilder bld = new StringBuilder();

            // Walks down from each requested root, C1, through up to four joined levels of
            // children, C2 to C5. A sixth level gives only the child ID, from T5, with no name or
            // type. One row comes back per path, and levels that don't exist are NULL. CNTn is the
            // Quantity on the link leading into level n.
            bld.AppendLine("SELECT ");
            bld.AppendLine("    C1.ComponentID AS ID1 ");
            bld.AppendLine("    ,C2.ComponentID AS ID2 ");
            bld.AppendLine("    ,C3.ComponentID AS ID3 ");
            bld.AppendLine("    ,C4.ComponentID AS ID4 ");
            bld.AppendLine("    ,C5.ComponentID AS ID5 ");
            bld.AppendLine("    ,T5.ReferenceComponentID AS ID6 ");
            bld.AppendLine("    ,T1.Quantity AS CNT2 ");
            bld.AppendLine("    ,T2.Quantity AS CNT3 ");
            bld.AppendLine("    ,T3.Quantity AS CNT4 ");
            bld.AppendLine("    ,T4.Quantity AS CNT5 ");
            bld.AppendLine("    ,T5.Quantity AS CNT6 ");
            bld.AppendLine("    ,C1.Name AS NAME1 ");
            bld.AppendLine("    ,C2.Name AS NAME2 ");
            bld.AppendLine("    ,C3.Name AS NAME3 ");
            bld.AppendLine("    ,C4.Name AS NAME4 ");
            bld.AppendLine("    ,C5.Name AS NAME5 ");
            bld.AppendLine("    ,C1.Type AS TYPE1 ");
            bld.AppendLine("    ,C2.Type AS TYPE2 ");
            bld.AppendLine("    ,C3.Type AS TYPE3 ");
            bld.AppendLine("    ,C4.Type AS TYPE4 ");
            bld.AppendLine("    ,C5.Type AS TYPE5 ");
            bld.AppendLine("    ,C1.ParentID AS PARENTID1 ");
            bld.AppendLine("    ,C2.ParentID AS PARENTID2 ");
            bld.AppendLine("    ,C3.ParentID AS PARENTID3 ");
            bld.AppendLine("    ,C4.ParentID AS PARENTID4 ");
            bld.AppendLine("    ,C5.ParentID AS PARENTID5 ");
            bld.AppendLine("    ,C2.RelatedID AS RelatedID2 ");
            bld.AppendLine("    ,C3.RelatedID AS RelatedID3 ");
            bld.AppendLine("    ,C4.RelatedID AS RelatedID4 ");
            bld.AppendLine("    ,C5.RelatedID AS RelatedID5 ");
            bld.AppendLine("FROM ");
            bld.AppendLine("    Components C1 ");
            bld.AppendLine("    LEFT JOIN ComponentReference T1 ON C1.ComponentID = T1.ComponentID  ");
            // The recycle-bin test sits in the ON clause, not in WHERE, so a child that is in the
            // bin becomes NULL columns while the row itself is kept. T1.Quantity is still returned
            // for that link.
            bld.AppendLine("    LEFT JOIN Components C2 ON T1.ReferenceComponentID = C2.ComponentID AND ( C2.RecycleBinFlg IS NULL OR C2.RecycleBinFlg <> 1 )  ");
            bld.AppendLine("    LEFT JOIN ComponentReference T2 ON C2.ComponentID = T2.ComponentID  ");
            bld.AppendLine("    LEFT JOIN Components C3 ON T2.ReferenceComponentID = C3.ComponentID AND ( C3.RecycleBinFlg IS NULL OR C3.RecycleBinFlg <> 1 )  ");
            bld.AppendLine("    LEFT JOIN ComponentReference T3 ON C3.ComponentID = T3.ComponentID  ");
            bld.AppendLine("    LEFT JOIN Components C4 ON T3.ReferenceComponentID = C4.ComponentID AND ( C4.RecycleBinFlg IS NULL OR C4.RecycleBinFlg <> 1 )  ");
            bld.AppendLine("    LEFT JOIN ComponentReference T4 ON C4.ComponentID = T4.ComponentID  ");
            bld.AppendLine("    LEFT JOIN Components C5 ON T4.ReferenceComponentID = C5.ComponentID AND ( C5.RecycleBinFlg IS NULL OR C5.RecycleBinFlg <> 1 )  ");
            bld.AppendLine("    LEFT JOIN ComponentReference T5 ON C5.ComponentID = T5.ComponentID  ");
            bld.AppendLine("WHERE ");

            Dictionary<string, object> paramsList = new Dictionary<string, object>();
            // SQL Server accepts at most 2100 parameters per request, so a list of more than 2000
            // IDs is rejected before any statement is sent.
            if (componentIdList.Count > 2000)
            {
                throw new ApplicationException("Error. Count of ComponentID over 2000.");
            }
            int count = 0;
            // Each ID gets its own numbered parameter, and the value stored is the ID as returned
            // by Component.GetRealId. For example, ["a","b"] gives "IN ( @componentID0,
            // @componentID1)".
            bld.AppendLine("    C1.ComponentID IN ( ");
            foreach (string componentID in componentIdList)
            {
                if (count != 0)
                {
                    bld.Append(", ");
                }
                bld.Append("@componentID");
                bld.Append(count);

                paramsList.Add(string.Format("@componentID{0}", count), Component.GetRealId(componentID));
                count++;
            }
            bld.Append(")");
            // ORDER BY is appended right after the closing parenthesis, with a leading space, so
            // it follows the IN list on the same line.
            bld.AppendLine(" ORDER BY C1.Name, C2.Name, C3.Name, C4.Name, C5.Name");

            return _accessor.Select(bld.ToString(), paramsList);
        }

        /// <summary>
        /// プリセットComponentの構成機器情報を1階層分のみ取得する
        /// </summary>
        /// <param name="componentIdList">Product/Part識別子リスト</param>
        /// <param name="excludeTypeList">除外する構成機器のタイプ</param>
        /// <returns>VSDDDataReader</returns>
        public VSDDDataReader LoadOldReferenceStructure(List<string> componentIdList, IList<string> excludeTypeList)
        {
            //SQLの作成
            StringBuilder bld = new StringBuilder();

            // Returns one level only. Children are found through Components.ParentID, not through
            // ComponentReference, and CNT is the child component's own Quantity column. Roots with
            // no children still appear once, with NULL child columns, because of the LEFT JOIN.
            bld.AppendLine("SELECT ");
            bld.AppendLine("    C1.ComponentID AS ID ");
            bld.AppendLine("    ,C1.Name AS NAME ");
            bld.AppendLine("    ,C1.Type AS TYPE ");
            bld.AppendLine("    ,C2.ComponentID AS CHILDID ");
            bld.AppendLine("    ,C2.Name AS CHILDNAME ");
            bld.AppendLine("    ,C2.Type AS CHILDTYPE ");
            bld.AppendLine("    ,C2.Quantity AS CNT ");
            bld.AppendLine("FROM ");
            bld.AppendLine("    Components C1 ");
            // The link here is the parent column on the child row, so this covers a different
            // relation from the reference table used by LoadReferenceStructure.
            bld.AppendLine("    LEFT JOIN Components C2 ON C1.ComponentID = C2.ParentID  ");
            bld.AppendLine("WHERE ");

            Dictionary<string, object> paramsList = new Dictionary<string, object>();
            if (componentIdList.Count > 2000)
            {
                throw new ApplicationException("Error. Count of ComponentID over 2000.");
            }
            int count = 0;
            bld.AppendLine("    C1.ComponentID IN ( ");
            foreach (string componentID in componentIdList)
            {
                if (count != 0)
                {
                    bld.Append(", ");
                }
                bld.Append("@componentID");
                bld.Append(count);

                paramsList.Add(string.Format("@componentID{0}", count), Component.GetRealId(componentID));
                count++;
            }
            bld.Append(")");

            // Each excluded type adds one parameter, @Type{i}, which is used twice in the clause.
            // The child test sits in WHERE, so a row with an excluded child type is dropped rather
            // than nulled. A root whose children are all excluded therefore returns no rows.
            if (excludeTypeList != null && excludeTypeList.Count > 0)
            {
                for (int i = 0; i < excludeTypeList.Count; i++)
                {
                    bld.AppendFormat(" AND C1.Type <> @Type{0} AND (C2.Type IS NULL OR C2.Type <> @Type{0})", i);
                    paramsList.Add(string.Format("@Type{0}", i), excludeTypeList[i]);
                }
            }

            bld.AppendLine(" ORDER BY C2.Name");

            return _accessor.Select(bld.ToString(), paramsList);
        }

        #endregion

        #region データベース追加・削除

        /// <summary>
        ///     参照情報挿入処理
        /// </summary>
        /// <param name="componentId">参照し、新規にComponentIDが割り当てられたComponent</param>
        /// <param name="childComponentId">参照されたオリジナルのComponentIDへの参照</param>
        /// <param name="numberOfChild">参照数</param>
        /// <returns>処理結果</returns>
        public int Insert(string componentId, string childComponentId, int numberOfChild)
        {
            StringBuilder bld = new StringBuilder();

            // With no column list, the values are matched by position, so they must appear in the
            // same order as the table's columns.
            bld.AppendLine("INSERT INTO ComponentReference ");
            bld.AppendLine("VALUES ( @ComponentID, @ReferenceComponentID, @Quantity ); ");

            Dictionary<string, object> parameters = new Dictionary<string, object>();

            parameters.Add("@ComponentID", componentId);
            parameters.Add("@ReferenceComponentID", childComponentId);
            parameters.Add("@Quantity", numberOfChild);

            return _accessor.Insert(bld.ToString(), parameters);
        }

        /// <summary>
        ///     指定したComponentに対し、一番上位のComponentにたどり着く
        /// </summary>
        /// <param name="componentId">検索対象Component</param>
        public List<string> selectFirstParentComponent(string componentId)
        {
            // Finds the topmost referrers of componentId by following incoming links upward.
            // nextCheckId ends up holding the highest ID reached on the current row, and each row
            // adds its own topmost ID, so the list can hold the same ID more than once. When
            // componentId is not itself a referrer in any row, the query returns no rows and the
            // list is empty.
            string nextCheckId = componentId;

            // CR1 is a link owned by componentId. Each CRn+1 is a link whose ReferenceComponentID
            // is CRn's owner, so IDn is the chain upward, with ID1 being componentId. Because the
            // recycle-bin tests are in WHERE, a row whose chain passes a component flagged other
            // than 0 or NULL is dropped entirely.
            string sqlString = new StringBuilder()
                .AppendLine("")
                .AppendLine("SELECT ")
                .AppendLine("    CR1.ComponentID AS ID1 ")
                .AppendLine("    ,CR2.ComponentID AS ID2 ")
                .AppendLine("    ,CR3.ComponentID AS ID3 ")
                .AppendLine("    ,CR4.ComponentID AS ID4 ")
                .AppendLine("    ,CR5.ComponentID AS ID5 ")
                .AppendLine("    ,CR6.ComponentID AS ID6 ")
                .AppendLine("FROM ")
                .AppendLine("    (((((((((((ComponentReference CR1 ")
                .AppendLine("    LEFT JOIN Components C1 ON CR1.ComponentID = C1.ComponentID )")
                .AppendLine("    LEFT JOIN ComponentReference CR2 ON CR1.ComponentID = CR2.ReferenceComponentID)  ")
                .AppendLine("    LEFT JOIN Components C2 ON CR2.ComponentID = C2.ComponentID )")
                .AppendLine("    LEFT JOIN ComponentReference CR3 ON CR2.ComponentID = CR3.ReferenceComponentID) ")
                .AppendLine("    LEFT JOIN Components C3 ON CR3.ComponentID = C3.ComponentID )")
                .AppendLine("    LEFT JOIN ComponentReference CR4 ON CR3.ComponentID = CR4.ReferenceComponentID)  ")
                .AppendLine("    LEFT JOIN Components C4 ON CR4.ComponentID = C4.ComponentID )")
                .AppendLine("    LEFT JOIN ComponentReference CR5 ON CR4.ComponentID = CR5.ReferenceComponentID)  ")
                .AppendLine("    LEFT JOIN Components C5 ON CR5.ComponentID = C5.ComponentID )")
                .AppendLine("    LEFT JOIN ComponentReference CR6 ON CR5.ComponentID = CR6.ReferenceComponentID)  ")
                .AppendLine("    LEFT JOIN Components C6 ON CR6.ComponentID = C6.ComponentID )")
                .AppendLine("WHERE ( C1.RecycleBinFlg IS NULL OR C1.RecycleBinFlg = 0 ) ")
                .AppendLine("AND ( C2.RecycleBinFlg IS NULL OR C2.RecycleBinFlg = 0 ) ")
                .AppendLine("AND ( C3.RecycleBinFlg IS NULL OR C3.RecycleBinFlg = 0 ) ")
                .AppendLine("AND ( C4.RecycleBinFlg IS NULL OR C4.RecycleBinFlg = 0 ) ")
                .AppendLine("AND ( C5.RecycleBinFlg IS NULL OR C5.RecycleBinFlg = 0 ) ")
                .AppendLine("AND ( C6.RecycleBinFlg IS NULL OR C6.RecycleBinFlg = 0 ) ")
                .AppendLine("AND CR1.ComponentID = @ComponentID  ")
                .ToString();

            List<String> rootComponentList = new List<string>();
            Dictionary<string, object> parametersList = new Dictionary<string, object>() { { "@ComponentID", componentId } };

            using (VSDDDataReader reader = _accessor.Select(sqlString, parametersList))
            {
                // Each row is one upward path. addList holds the IDs already seen on this path, so
                // loops can be detected.
                while (reader.Read())
                {
                    List<string> addList = new List<string>();

                    // This stops at the first empty ID. For example, with A referred to by B, and
                    // B by C, the row gives A, B, C and then empty, so nextCheckId ends as C.
                    for (int i = 1; i <= 5; i++)
                    {
                        string tmp = reader.GetString(string.Format("ID{0}", i));
                        if (string.IsNullOrEmpty(tmp))
                        {
                            break;
                        }
                        // An ID seen twice on one path means the links form a cycle. For example,
                        // with A referred to by B and B referred to by A, the row gives A, B, A,
                        // and the third ID throws.
                        if (addList.Contains(tmp))
                        {
                            string mes = "Product/Parts configulation is circulating. ";
                            logger.Error(mes);
                            throw new ApplicationException(mes);
                        }

                        nextCheckId = tmp;
                        addList.Add(tmp);
                    }

                    // ID6 is non-empty only when the chain is still going after five levels, so
                    // the walk must go on from there.
                    string tmp2 = reader.GetString("ID6");
                    if (!string.IsNullOrEmpty(tmp2) && addList.Contains(tmp2))
                    {
                        string mes = "Product/Parts configulation is circulating. ";
                        logger.Error(mes);
                        throw new ApplicationException(mes);
                    }
                    if (!string.IsNullOrEmpty(tmp2))
                    {
                        // The walk goes on recursively from ID6, and the topmost IDs found from it
                        // are added in place of this row's result. Cycles are checked only within
                        // one call, against that call's own addList.
                        List<string> retList = selectFirstParentComponent(tmp2);
                        rootComponentList.AddRange(retList);
                    }
                    else
                    {
                        // The chain ended within five levels, so the last ID read is this path's
                        // root.
                        rootComponentList.Add(nextCheckId);
                    }
                }
            }
            return rootComponentList;
        }

        #endregion

        #region フォルダ対応
        /// <summary>
        /// 参照情報削除(指定した共有Recycle対象)
        /// </summary>
        /// <param name="selKey">参照から削除する削除予定品番(メインComponentID)一覧</param>
        /// <returns>参照から削除した件数</returns>
        public int Delete(System.Collections.Hashtable selKey)
        {
            // The statement text comes from this template and selKey through
            // DBHandlingUtil.SqlMake. No parameter dictionary is passed to the accessor's Update.
            string sql = "DELETE FROM ComponentReference WHERE ComponentID IN ( [@strIdList] )";
            sql = DBHandlingUtil.SqlMake(sql, selKey);
            System.Collections.Generic.Dictionary<string, object> par = null;

            return _accessor.Update(sql, par);
        }
        #endregion
    }
}
