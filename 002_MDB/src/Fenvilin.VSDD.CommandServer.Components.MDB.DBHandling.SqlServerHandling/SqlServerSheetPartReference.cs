/*
 * Reads, inserts, deletes and copies SheetPartReference rows in SQL Server, using the same
 * statements as the Access handler except in Insert. Select and both Delete methods splice ID
 * lists into the SQL text through DBHandlingUtil.SqlMake and run it without parameters. Insert and
 * Copy pass their values through a dictionary of named @ parameters. Every call goes through the
 * SqlServerAccessor supplied by the constructor or the Accessor property.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling
{
    /// <summary>
    /// 部品表情報操作クラス(SqlServer用)
    /// </summary>
    public class SqlServerSheetPartReference : IDbSheetPartReference, IDbHandling
    {
        #region アクセッサ
        /// <summary>
        /// アクセッサの設定を行います。
        /// </summary>
        public IDbAccessor Accessor
        {
            // Assigning an IDbAccessor that is not a SqlServerAccessor throws
            // InvalidCastException.
            set { _accessor = (SqlServerAccessor)value; }
            get { return _accessor; }
        }
        private SqlServerAccessor _accessor;
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="accessor">DBアクセッサ</param>
        public SqlServerSheetPartReference(SqlServerAccessor accessor)
        {
            _accessor = accessor;
        }

        #region  部品表情報データを取得するSELECT文の発行メソッドです。
        /// <summary>
        /// 部品表情報を取得するSELECT文を発行
        /// </summary>
        /// <param name="sqlKey">パラメータ渡し用のキー集合</param>
        public VSDDDataReader Select(Hashtable sqlKey)
        {

            string sql = @"
SELECT
    SheetID,
    ComponentID,
    DataName,
    Program,
    Quantity,
    MergedUnfoldDate,
    ProgramUpdateDate,
    MachineName,
    vSDDFlg,
    ServerName
FROM
    SheetPartReference
WHERE
    SheetID IN ([@strId])
";

            // SqlMake fills the [@strId] placeholder from sqlKey, so sqlKey is expected to carry
            // the ID list for it. The finished text runs with no parameters.
            sql = DBHandlingUtil.SqlMake(sql, sqlKey);

            return _accessor.Select(sql);
        }
        #endregion

        #region 部品表情報追加用メソッド
        /// <summary>
        /// 部品表情報を追加する。
        /// </summary>
        /// <param name="keys">データ追加に必要な情報</param>
        public int Insert(Dictionary<string, object> keys)
        {
            // This statement names its values @SheetID through @ServerName, matching the column
            // names, and the keys dictionary supplies them; it has no PARAMETERS clause like the
            // Access version.
            string sql = @"
Insert Into SheetPartReference
(
    SheetID,
    ComponentID,
    DataName,
    Program,
    Quantity,
    MergedUnfoldDate,
    ProgramUpdateDate,
    MachineName,
    vSDDFlg,
    ServerName
)
Values
(
    @SheetID,
    @ComponentID,
    @DataName,
    @Program,
    @Quantity,
    @MergedUnfoldDate,
    @ProgramUpdateDate,
    @MachineName,
    @vSDDFlg,
    @ServerName
)
";

            return _accessor.Insert(sql, keys);
        }
        #endregion

        #region  部品表情報削除用メソッド

        /// <summary>
        /// 部品表情報を削除する。
        /// </summary>
        /// <param name="sqlKey">削除条件を指定する集合</param>
        public int Delete(Hashtable sqlKey)
        {
            string sql = "DELETE FROM SheetPartReference where SheetID IN ( [@strIdList] )";
            // The placeholder here is [@strIdList], not the [@strId] used in Select, so sqlKey
            // must supply that key instead.
            sql = DBHandlingUtil.SqlMake(sql, sqlKey);
            return _accessor.Delete(sql);
        }

        #endregion
        #region comment
        /// <summary>
        /// SheetPartReference を削除処理
        /// </summary>
        /// <param name="componentIds"></param>
        /// <returns>削除行数</returns>
        #endregion
        public int Delete(List<string> componentIds)
        {
            int iCnt = 0;
            string sql = "DELETE FROM SheetPartReference where SheetID IN([@ComponentIDs])";
            const int MAX_ID_COUNT = 3000;
            // IDs are deleted in batches of at most 3000 per statement. Example: 7000 IDs run
            // three deletes, covering indices 0–2999, 3000–5999 and 6000–6999, where the last
            // batch size is 7000 - 6000 = 1000. The per-batch counts are summed, and an empty list
            // runs nothing and returns 0.
            for (int i = 0; i < componentIds.Count; i += MAX_ID_COUNT)
            {
                int index = MAX_ID_COUNT;
                if (i + MAX_ID_COUNT > componentIds.Count)
                {
                    index = componentIds.Count - i;
                }
                string idList = DBHandlingUtil.createQueryIn(componentIds.GetRange(i, index));
                Hashtable keyVal = new Hashtable();
                keyVal.Clear();
                keyVal.Add("[@ComponentIDs]", idList);
                string execSql = DBHandlingUtil.SqlMake(sql, keyVal);
                iCnt += _accessor.Delete(execSql);
            }
            return iCnt;
        }

        /// <summary>
        /// 部品表情報をコピーする。
        /// </summary>
        /// <param name="orgComponentId">コピー元の形状ID</param>
        /// <param name="newComponentId">新形状ID</param>
        public int Copy(string orgComponentId, string newComponentId)
        {
            // The INSERT has no column list, so the SELECT must list values in the table's own
            // column order. Every row of the source sheet is duplicated with SheetID replaced by
            // newComponentId, and nothing is inserted when the source has no rows.
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("INSERT INTO");
            sql.AppendLine("    SheetPartReference");
            sql.AppendLine("SELECT ");
            sql.AppendLine("    @NewComponentID ");
            sql.AppendLine("    , ComponentID ");
            sql.AppendLine("    , DataName ");
            sql.AppendLine("    , Program ");
            sql.AppendLine("    , Quantity ");
            sql.AppendLine("    , MergedUnfoldDate ");
            sql.AppendLine("    , ProgramUpdateDate ");
            sql.AppendLine("    , MachineName ");
            sql.AppendLine("    , vSDDFlg ");
            sql.AppendLine("    , ServerName ");
            sql.AppendLine("FROM ");
            sql.AppendLine("   SheetPartReference ");
            sql.AppendLine("WHERE ");
            sql.AppendLine("   SheetID = @OrgComponentID ");
            Dictionary<string, object> keys = new Dictionary<string, object>();
            keys.Add("@NewComponentID", newComponentId);
            keys.Add("@OrgComponentID", orgComponentId);
            return _accessor.Insert(sql.ToString(), keys);
        }

    }
}
