/*
 * Reads and writes the SemModelUpdateTime table through a SqlServerAccessor, keeping timestamps
 * per ID for flat layout, merged unfold and program. DateTime.MinValue means "no time" in both
 * directions: loadUpdateValueOrNull turns it into DBNull on writes, and loadUpdateTime turns NULL
 * back into MinValue on reads. SelectFlatLayout and SelectMergedUnfold build on SelectAll.
 * SelectAll joins Components, so a component with no timestamp row still returns its
 * LastWriteTime, which those two methods use as a fallback. The two DeleteNotExists methods remove
 * rows whose IDs no longer match Components or ToolSetup, told apart by the last character of the
 * ID.
 */
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using System;
using System.Collections.Generic;
using log4net;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling
{
    /// <summary>
    /// DBハンドリング処理たち.
    /// </summary>
    public class SqlServerSemModelUpdateTime : IDbSemModelUpdateTime, IDbHandling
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
                // The cast throws InvalidCastException for any accessor that is not a
                // SqlServerAccessor, while null passes through and leaves the object with no
                // accessor until it is set again.
                _accessor = (SqlServerAccessor)value;
            }
        }

        #endregion


        #region "public メソッド"

        /// <summary>
        /// インスタンスを生成する。
        /// </summary>
        /// <param name="accessor">DBアクセスオブジェクト(必須)</param>
        public SqlServerSemModelUpdateTime(SqlServerAccessor accessor)
        {
            // The accessor is stored as given, and every query method calls through this field, so
            // a null here only shows up as a NullReferenceException on the first query.
            _accessor = accessor;
        }

        /// <summary>
        /// SemModelUpdateTimeテーブルをインサートします.
        /// </summary>
        /// <param name="componentId">コンポーネントID</param>
        /// <param name="flatLayout">フラット展開最終更新日時</param>
        /// <param name="mergedUnfold">統合展開最終更新日時</param>
        /// <returns></returns>
        public int Insert(
            string componentId
          , DateTime flatLayout
          , DateTime mergedUnfold)
        {
            // Program is not part of this insert, and UpdateProgram is the method that writes that
            // column later.
            string sql = @"
INSERT INTO SemModelUpdateTime
    (ComponentID
    ,FlatLayout
    ,MergedUnfold)
VALUES
    (@componentId
    ,@flatLayout
    ,@mergedUnfold)";

            Dictionary<string, object> keys =
                new Dictionary<string, object>();

            keys.Add("@componentId", componentId);
            // A MinValue argument becomes DBNull, so passing DateTime.MinValue stores NULL rather
            // than the year-1 date, and SelectAll reads that NULL back as MinValue.
            keys.Add("@flatLayout", this.loadUpdateValueOrNull(flatLayout));
            keys.Add("@mergedUnfold", this.loadUpdateValueOrNull(mergedUnfold));

            return _accessor.Insert(sql, keys);
        }

        /// <summary>
        /// SemModelUpdateTimeテーブルを削除します.
        /// </summary>
        /// <param name="componentId">コンポーネントID</param>
        /// <returns></returns>
        public int Delete(string componentId)
        {
            string sql = @"
DELETE FROM SemModelUpdateTime WHERE ComponentID=@componentId";

            Dictionary<string, object> keys =
                new Dictionary<string, object>();
            keys.Add("@componentId", componentId);

            // The delete goes through the accessor's parameterised Update call, and its result is
            // returned unchanged.
            return _accessor.Update(sql, keys);            
        }

        /// <summary>
        /// Deletes the rows for many IDs in several statements. Each string produced by
        /// DBHandlingUtil.makeIDListStrSeparate is put into the IN clause, one statement is run per
        /// string, and the accessor's counts are added up.
        /// </summary>
        public int Delete(List<string> componentIds)
        {
            int aftCnt = 0;
            string sql = @"
DELETE FROM SemModelUpdateTime WHERE ComponentID IN ({0})
";

            foreach (string componentId in DBHandlingUtil.makeIDListStrSeparate(componentIds))
            {
                // The string is put into the SQL text with string.Format rather than passed as a
                // parameter, so it must already be a complete IN list, as the helper builds it.
                string targettSql = string.Format(sql, componentId);
                int count = 0;

                count = _accessor.Update(targettSql);
                

                aftCnt += count;
            }
            // If the helper yields no strings, the total stays 0.
            return aftCnt;
        }

        /// <summary>
        /// フラット展開のタイムスタンプを更新する。
        /// </summary>
        /// <param name="componentId">更新対象のコンポーネントID</param>
        /// <param name="updatetime">タイムスタンプ</param>
        /// <returns></returns>
        public int UpdateFlatLayout(string componentId, DateTime updatetime)
        {
            // Only FlatLayout changes. If no row exists for the ID, nothing is updated, so Insert
            // must have created the row first.
            string sql = @"
UPDATE SemModelUpdateTime
SET 
    FlatLayout = @flatLayout
WHERE
    ComponentID = @componentId
";
            Dictionary<string, object> keys =
                new Dictionary<string, object>();
            keys.Add("@flatLayout", this.loadUpdateValueOrNull(updatetime));
            keys.Add("@componentId", componentId);

            return _accessor.Update(sql, keys);
        }

        /// <summary>
        /// 統合展開のタイムスタンプを更新する。
        /// </summary>
        /// <param name="componentId">更新対象のコンポーネントID</param>
        /// <param name="updatetime">タイムスタンプ</param>
        /// <returns></returns>
        public int UpdateMergedUnfold(string componentId, DateTime updatetime)
        {
            // Same pattern as UpdateFlatLayout for the MergedUnfold column, and passing MinValue
            // clears the stored time to NULL.
            string sql = @"
UPDATE SemModelUpdateTime
SET 
    MergedUnfold = @mergedUnfold
WHERE
    ComponentID = @componentId
";
            Dictionary<string, object> keys =
                new Dictionary<string, object>();
            keys.Add("@mergedUnfold", this.loadUpdateValueOrNull(updatetime));
            keys.Add("@componentId", componentId);

            return _accessor.Update(sql, keys);
        }

        /// <summary>
        /// 最終更新日時を取得する。
        /// </summary>
        /// <param name="componentId">取得対象のコンポーネントID</param>
        /// <returns>最終更新日時（最終更新日時、フラット展開最終更新日時,統合展開最終更新日時）</returns>
        public Dictionary<string, DateTime> SelectAll(string componentId)
        {
            // The LEFT JOIN from Components means a component with no SemModelUpdateTime row still
            // returns one row, with FlatLayout and MergedUnfold NULL. An ID that is not in
            // Components returns no row.
            string sql = @"
SELECT 
	LastWriteTime
    ,FlatLayout
    ,MergedUnfold
FROM
	Components C
	LEFT JOIN SemModelUpdateTime SU
	ON C.ComponentID=SU.ComponentID
WHERE 
	C.ComponentID=@ComponentId
";
            Dictionary<string, object> keys =
                new Dictionary<string, object>();
            keys.Add("@ComponentId", componentId);
            using (VSDDDataReader dataReader = _accessor.Select(sql, keys))
            {
                // Only the first row is read and returned, and each NULL column becomes
                // DateTime.MinValue through loadUpdateTime.
                while (dataReader.Read())
                {
                    return new Dictionary<string, DateTime>{
                        {"LastWriteTime", this.loadUpdateTime(dataReader.GetValue("LastWriteTime"))},
                        {"FlatLayout", this.loadUpdateTime(dataReader.GetValue("FlatLayout"))},
                        {"MergedUnfold", this.loadUpdateTime(dataReader.GetValue("MergedUnfold"))}                        
                    };
                }
            }
            // Reached only when the query returned no row, that is, when the ID is not in
            // Components.
            return null;
        }

        /// <summary>
        /// 指定されたコンポーネントIDを持つSemモデルの最終更新日時（全）を更新日時が存在しない場合は初期値で返却する
        /// </summary>
        /// <param name="componentId">SemコンポーネントID</param>
        /// <returns>フラット展開最終更新日時（全）</returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="componentId"/> が null 参照か空の場合にスローされます。</exception>
        public DateTime SelectFlatLayout(string componentId)
        {
            // Null and empty IDs are both rejected with ArgumentNullException before any query
            // runs.
            if (string.IsNullOrEmpty(componentId))
            {
                throw new ArgumentNullException("componentId");
            }

            var lastWriteTimes = this.SelectAll(componentId);

            //更新データ無し
            if (lastWriteTimes == null)
            {
                // An unknown component yields MinValue, the same value a caller gets for a known
                // component that has no times at all.
                return DateTime.MinValue;
            }

            //フラット展開が行われたことがない
            if (DateTime.MinValue == lastWriteTimes["FlatLayout"])
            {
                // Example: FlatLayout is NULL and LastWriteTime is set, so the MinValue comparison
                // matches and the component's LastWriteTime is returned instead. If LastWriteTime
                // is also NULL, the result is MinValue.
                return lastWriteTimes["LastWriteTime"];
            }

            return lastWriteTimes["FlatLayout"];
        }

        /// <summary>
        /// 指定されたコンポーネントIDを持つSemモデルの最終更新日時（全）を更新日時が存在しない場合は初期値で返却する
        /// </summary>
        /// <param name="componentId">SemコンポーネントID</param>
        /// <returns>統合展開最終更新日時（全）</returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="componentId"/> が null 参照か空の場合にスローされます。</exception>
        public DateTime SelectMergedUnfold(string componentId)
        {
            if (string.IsNullOrEmpty(componentId))
            {
                throw new ArgumentNullException("componentId");
            }
            
            var lastWriteTimes = this.SelectAll(componentId);

            //更新データ無し
            if (lastWriteTimes == null)
            {
                return DateTime.MinValue;
            }

            //統合展開が行われたことがない
            if (DateTime.MinValue == lastWriteTimes["MergedUnfold"])
            {
                // Mirrors SelectFlatLayout: a MergedUnfold that was never recorded falls back to
                // the component's LastWriteTime.
                return lastWriteTimes["LastWriteTime"];
            }

            return lastWriteTimes["MergedUnfold"];
        }

        /// <summary>
        /// 指定されたコンポーネントを持つSemModelUpdateTimeが存在しているか取得する
        /// </summary>
        /// <param name="componentId">SemコンポーネントID</param>
        /// <returns>条件にあうコンポーネントが存在しているか</returns>
        public bool IsExist(string componentId)
        {
            // Checks only SemModelUpdateTime, not Components, so it tells whether a row has
            // already been inserted for the ID. The selected columns are never read, only whether
            // a row exists.
            string sql = @"
SELECT 
    ComponentID
	,FlatLayout
    ,MergedUnfold
FROM
    SemModelUpdateTime SU
WHERE 
	SU.ComponentID=@ComponentId
";
            Dictionary<string, object> keys =
                new Dictionary<string, object>();
            keys.Add("@ComponentId", componentId);

            using (VSDDDataReader dataReader = _accessor.Select(sql, keys))
            {
                while (dataReader.Read())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// SemModelUpdateTimeのテーブルにコンポーネント、らちしていないデーターを削除する
        /// </summary>
        /// <returns></returns>
        public int DeleteNotExistsComponent()
        {
            // Removes rows whose ComponentID has no match in Components, limited to IDs ending in
            // 'c'. Rows with other endings are left alone here, and those ending in 'p' are
            // handled by DeleteNotExistsProgram.
            string sql = @"
DELETE 
    FROM SemModelUpdateTime
WHERE
	ComponentID IN
	(
        SELECT S.ComponentID
        FROM SemModelUpdateTime S
	        LEFT JOIN Components C
	        ON S.ComponentID=C.ComponentID
	    WHERE C.ComponentID IS NULL
            AND S.ComponentID LIKE '%c'
    )
";
            return _accessor.Update(sql);
        }

        /// <summary>
        /// SemModelUpdateTimeテーブルをインサートします.
        /// </summary>
        /// <param name="componentIdFrom">コンポーネントID</param>
        /// <param name="componentIdTo">コンポーネントID</param>
        /// <returns></returns>
        public int Copy(
            string componentIdFrom
          , string componentIdTo
          )
        {
            // INSERT ... SELECT copies FlatLayout, MergedUnfold and Program under the new ID. If
            // the source ID has no row, nothing is inserted.
            string sql = @"
INSERT INTO SemModelUpdateTime
    (ComponentID
    ,FlatLayout
    ,MergedUnfold
    ,Program
)
SELECT
    @componentIdTo
    ,FlatLayout
    ,MergedUnfold
    ,Program
FROM
    SemModelUpdateTime
WHERE
    ComponentID=@componentIdFrom
";

            Dictionary<string, object> keys =
                new Dictionary<string, object>() 
                {
                    {"@componentIdTo", componentIdTo},
                    {"@componentIdFrom", componentIdFrom}
                };

            return _accessor.Insert(sql, keys);
        }

        /// <summary>
        /// Creates a row keyed by the program ID with only the Program column filled from the
        /// argument, and a MinValue argument stores NULL.
        /// </summary>
        public int InsertProgram(string programId
          , DateTime program)
        {
            string sql = @"
INSERT INTO SemModelUpdateTime
    (ComponentID
    ,Program)
VALUES
    (@programId
    ,@program)";

            Dictionary<string, object> keys =
                new Dictionary<string, object>();

            keys.Add("@programId", programId);
            keys.Add("@program", this.loadUpdateValueOrNull(program));

            return _accessor.Insert(sql, keys);
        }

        /// <summary>
        /// プログラムの追加日時を更新する。
        /// </summary>
        /// <param name="programId">更新対象のプログラムID</param>
        /// <param name="updatetime">タイムスタンプ</param>
        /// <returns></returns>
        public int UpdateProgram(string programId, DateTime updatetime)
        {
            // Updates Program on an existing row only, so a new program ID needs InsertProgram
            // first.
            string sql = @"
UPDATE SemModelUpdateTime
SET 
    Program = @updateTime
WHERE
    ComponentID = @programId
";
            Dictionary<string, object> keys =
                new Dictionary<string, object>();
            keys.Add("@updateTime", this.loadUpdateValueOrNull(updatetime));
            keys.Add("@programId", programId);

            return _accessor.Update(sql, keys);
        }

        /// <summary>
        /// Returns a one-entry dictionary keyed "Program" for the first matching row, with NULL
        /// read as MinValue, or null when the ID has no row.
        /// </summary>
        public Dictionary<string, DateTime> SelectProgram(string programId)
        {
            string sql = @"
SELECT
	Program
FROM
	SemModelUpdateTime
WHERE 
	ComponentID=@programId
";
            Dictionary<string, object> keys =
                new Dictionary<string, object>();
            keys.Add("@programId", programId);
            using (VSDDDataReader dataReader = _accessor.Select(sql, keys))
            {
                while (dataReader.Read())
                {
                    return new Dictionary<string, DateTime>{
                        {"Program", this.loadUpdateTime(dataReader.GetValue("Program"))}
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// Removes rows ending in 'p' whose ID matches no ToolSetup.ProgramID, the program
        /// counterpart of DeleteNotExistsComponent.
        /// </summary>
        public int DeleteNotExistsProgram()
        {
            string sql = @"
DELETE 
    FROM SemModelUpdateTime
WHERE
	ComponentID IN
	(
        SELECT S.ComponentID
        FROM SemModelUpdateTime S
	        LEFT JOIN ToolSetup TS
	        ON S.ComponentID=TS.ProgramID
	    WHERE TS.ProgramID IS NULL
            AND S.ComponentID LIKE '%p'
    )
";

            return _accessor.Update(sql);
        }

        /// <summary>
        /// Lists the program IDs and times linked to the component through ToolSetup. The inner
        /// join drops programs that have no SemModelUpdateTime row.
        /// </summary>
        public VSDDDataReader SelectAlllPrograms(string componentId)
        {
            string sql = @"
SELECT
    SU.ComponentID AS ProgramID
    ,SU.Program
FROM
    ToolSetup AS TS INNER JOIN SemModelUpdateTime AS SU
    ON TS.ProgramID=SU.ComponentID
WHERE
    TS.ComponentID=@ComponentId
";

            Dictionary<string, object> keys =
                new Dictionary<string, object>();
            keys.Add("@ComponentId", componentId);

            // The reader is returned without a using block, so the caller owns it and must dispose
            // it.
            return _accessor.Select(sql, keys);

        }

        #endregion

        #region "private メソッド"

        /// <summary>
        /// 値がnullの場合はデータベースのNULL値に変換する。
        /// </summary>
        /// <param name="updateTime">値</param>
        /// <returns>
        /// データベースのNULL値に変換済みの値
        /// </returns>
        private object loadUpdateValueOrNull(DateTime updateTime)
        {
            // MinValue is the marker for "no time". Any other value, including DateTime.MaxValue,
            // is stored unchanged.
            if (DateTime.MinValue == updateTime)
            {
                return DBNull.Value;
            }

            return updateTime;
        }

        /// <summary>
        /// 最終更新日時をロードする。
        /// </summary>
        /// <param name="value">ロードする値</param>
        /// <returns>最終更新日時</returns>
        /// <remarks>
        /// valueがnullまたはDBNull.Valuneの場合はDateTime.MinValueを返却します。
        /// </remarks>
        public DateTime loadUpdateTime(object value)
        {
            // Accepts both a C# null and DBNull. Any other value must be a boxed DateTime, or the
            // cast below throws InvalidCastException.
            if (null == value || value is DBNull)
            {
                return DateTime.MinValue;
            }

            return (DateTime)value;
        }

        #endregion
    }
}
