/*
 * Reads and writes the TubeInfo table through a SqlServerAccessor, one row of pipe shape and flag
 * columns per ComponentID. Reads, inserts and copies for a single ID use named parameters.
 * GetTubeInfo and Delete instead fill a bracketed IN-list placeholder in the SQL text through
 * DBHandlingUtil.SqlMake. Delete splits its ID list into batches of up to 3000 and adds up the
 * accessor's counts.
 */
using System;
using System.Data;
using System.Collections;
using System.Text;
using System.Collections.Generic;

using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using DBValues = Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.DBAccessValues;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling
{
    /// <summary>
    /// チューブのRead/Write操作を処理するクラス
    /// </summary>
    public class SqlServerTubeInfo : IDbTubeInfo 
        , IDbHandling
    {
        /// <summary>
        /// データベースアクセスオブジェクト。
        /// </summary>
        private SqlServerAccessor _accessor;


        #region "IDbHandling 実装"


        /// <summary>
        /// DBAccesserを設定/取得する.
        /// </summary>
        public IDbAccessor Accessor
        {
            get
            {
                return _accessor;
            }
            set
            {
                // The cast throws InvalidCastException for any accessor other than a
                // SqlServerAccessor.
                _accessor = (SqlServerAccessor)value;

            }
        }

        #endregion


        /// <summary>
        /// インスタンスを生成する。
        /// </summary>
        /// <param name="accessor">DataBase Accessor</param>
        public SqlServerTubeInfo(SqlServerAccessor accessor)
            : base()
        {
            // Stored as given, and each query method calls through this field.
            _accessor = accessor;
        }



        /// <summary>
        /// チューブ情報テーブルから指定したキーの検索を行う
        /// </summary>
        /// <param name="selKey">検索対象のコンポーネントID</param>
        /// <returns>DataReader</returns>
        public VSDDDataReader GetTubeInfo(Hashtable selKey)
        {
            string sql = @"
SELECT
    ComponentID,
    PipeType,
    PipeLength,
    PipeWidth,
    PipeHeight,
    PipeR1,
    PipeR2,
    CadType,
    IsInner,
    IsAttribute,
    UseAttribute,
    EnableRotate,
    EnableFlip,
    IsSeamLine
FROM
    TubeInfo 
WHERE 
    ComponentID IN ([@strIds])
";
            // SqlMake rewrites the placeholder text from selKey, the same way Delete passes its
            // list under the key "[@ComponentIDs]". The IDs end up in the SQL text rather than as
            // parameters.
            sql = Common.DBHandlingUtil.SqlMake(sql, selKey);

            // The returned reader is not disposed here, so the caller owns it.
            return _accessor.Select(sql);
        }


        /// <summary>
        /// チューブテーブルにデータを登録する
        /// </summary>
        /// <param name="keys">登録するレコード</param>
        /// <returns>結果コード</returns>
        public int Insert(Dictionary<string, object> keys)
        {
            string query = @"
Insert Into TubeInfo
(
ComponentID, 
PipeType,
PipeLength,
PipeWidth,
PipeHeight,
PipeR1,
PipeR2,
CadType,
IsInner,
IsAttribute,
UseAttribute,
EnableRotate,
EnableFlip,
IsSeamLine
)
Values
(
@ComponentID, 
@PipeType,
@PipeLength,
@PipeWidth,
@PipeHeight,
@PipeR1,
@PipeR2,
@CadType,
@IsInner,
@IsAttribute,
@UseAttribute,
@EnableRotate,
@EnableFlip,
@IsSeamLine
)
";

            // keys must hold all fourteen parameter names used above, from @ComponentID to
            // @IsSeamLine.
            return this._accessor.Insert(query, keys);
        }

        /// <summary>
        /// チューブテーブルからデータを削除する
        /// </summary>
        /// <param name="componentIds">削除するチューブのコンポーネントＩＤ</param>
        /// <returns>結果コード</returns>
        public int Delete(List<string> componentIds)
        {
            // 削除SQL
            string sql = @"
Delete From TubeInfo 
Where
ComponentID IN ([@ComponentIDs])
";
            int aftCnt = 0;

            // Example: 7000 IDs run three deletes, for indexes 0–2999, 3000–5999 and 6000–6999,
            // with count cut to 1000 on the last pass. An empty list skips the loop and returns 0.
            for (int idx = 0; idx < componentIds.Count; idx = idx + 3000)
            {
                int count = 3000;

                if ((idx + 3000) > componentIds.Count)
                {
                    count = componentIds.Count - idx;
                }

                // createQueryIn turns this batch of IDs into the text that replaces
                // [@ComponentIDs] in the IN clause.
                string strComponentIDs
                    = DBHandlingUtil.createQueryIn(componentIds.GetRange(idx, count));

                Hashtable sqlKey = new Hashtable();
                {
                    sqlKey.Clear();
                    sqlKey.Add("[@ComponentIDs]", strComponentIDs);
                }

                string targetSql = DBHandlingUtil.SqlMake(sql, sqlKey);

                // Each batch runs as its own statement, and the counts returned by the accessor
                // are added into the total.
                aftCnt += this._accessor.Delete(targetSql);
            }

            return aftCnt;
        }

        /// <summary>
        /// チューブ情報を抽出する
        /// </summary>
        /// <param name="componentId">チューブのコンポーネントＩＤ</param>
        /// <returns>チューブ情報</returns>
        public VSDDDataReader Select(string componentId)
        {
            StringBuilder query = new
                 StringBuilder();

            query.AppendLine("SELECT")
                 .AppendLine("   ComponentID ")
                 .AppendLine("   , PipeType ")
                 .AppendLine("   , PipeLength ")
                 .AppendLine("   , PipeWidth ")
                 .AppendLine("   , PipeHeight ")
                 .AppendLine("   , PipeR1 ")
                 .AppendLine("   , PipeR2 ")
                 .AppendLine("   , CadType ")
                 .AppendLine("   , IsInner ")
                 .AppendLine("   , IsAttribute ")
                 .AppendLine("   , UseAttribute ")
                 .AppendLine("   , EnableRotate ")
                 .AppendLine("   , EnableFlip ")
                 .AppendLine("   , IsSeamLine ")
                 .AppendLine("FROM ")
                 .AppendLine("   TubeInfo ")
                 .AppendLine("WHERE ")
                 .AppendLine("   ComponentID = @ComponentID ");

            Dictionary<string, object> keys =
                    new Dictionary<string, object>();

            keys.Add("@ComponentID", componentId);

            // Returns an open reader over the rows with exactly this ComponentID, and the caller
            // must dispose it.
            return this._accessor.Select(query.ToString(), keys);
        }

        /// <summary>
        /// コンポーネントをコピーし、新しいコンポーネントIDを指定して格納する
        /// </summary>
        /// <param name="orgComponentId"></param>
        /// <param name="newComponentId"></param>
        /// <returns></returns>
        public int Copy(string orgComponentId, string newComponentId)
        {
            StringBuilder query = new
                 StringBuilder();

            // The INSERT names no columns, so the SELECT list must stay in the same order as
            // TubeInfo's columns. Adding or reordering a column in the table breaks this copy or
            // puts values in the wrong columns.
            query.AppendLine("INSERT INTO")
                 .AppendLine("    TubeInfo")
                 .AppendLine("SELECT ")
                 .AppendLine("    @NewComponentID ")
                 .AppendLine("    , PipeType ")
                 .AppendLine("    , PipeLength ")
                 .AppendLine("    , PipeWidth ")
                 .AppendLine("    , PipeHeight ")
                 .AppendLine("    , PipeR1 ")
                 .AppendLine("    , PipeR2 ")
                 .AppendLine("    , CadType ")
                 .AppendLine("    , IsInner ")
                 .AppendLine("    , IsAttribute ")
                 .AppendLine("    , UseAttribute ")
                 .AppendLine("    , EnableRotate ")
                 .AppendLine("    , EnableFlip ")
                 .AppendLine("    , IsSeamLine ")
                 .AppendLine("FROM ")
                 .AppendLine("   TubeInfo ")
                 .AppendLine("WHERE ")
                 .AppendLine("   ComponentID = @OrgComponentID ");

            Dictionary<string, object> keys =
                    new Dictionary<string, object>();

            // If orgComponentId has no TubeInfo row, nothing is inserted and newComponentId gets
            // no tube data.
            keys.Add("@NewComponentID", newComponentId);
            keys.Add("@OrgComponentID", orgComponentId);


            return this._accessor.Insert(query.ToString(), keys);
        }

    }

}
