/*
 * Builds SQL Server statements for the SCHEDULES table, sometimes joined with SCHEDULEDATA or
 * Folders, and runs each one through the one SqlServerAccessor held in _accessor, returning either
 * a VSDDDataReader or an affected-row count. Two ways of passing values exist side by side:
 * methods that take a Hashtable give the template and its @ placeholders to DBHandlingUtil.SqlMake
 * and run the resulting text with no parameter list, while methods that build a Dictionary<string,
 * object> pass it to the accessor along with the text. The search methods collect optional AND
 * clauses in a StringBuilder and splice them into the template with string.Format.
 * UpdateTopDeliveryDate is the one method that reads and then writes, and it adds a key to the
 * caller's Hashtable on the way. Readers handed back are not disposed here, so callers own them;
 * methods that use a reader themselves wrap it in using.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlTypes;

using log4net;

using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling
{
	/// <summary>
	/// SCHEDULES情報を取り扱うクラス。
	/// </summary>
	public class SqlServerSchedules : IDbSchedules
	{
        /// <summary>
        /// ロガー
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
		/// DBアクセス先
		/// </summary>
		private SqlServerAccessor _accessor;

		/// <summary>
		/// DBアクセス先
		/// </summary>
		public IDbAccessor Accessor
		{
			// Returns the stored SqlServerAccessor through its interface type, so callers see only
			// the IDbAccessor members.
			get { return _accessor; }
			// The explicit cast throws InvalidCastException for any IDbAccessor that is not a
			// SqlServerAccessor; a null value passes the cast and is stored.
			set { _accessor = (SqlServerAccessor)value; }
		}

		/// <summary>
		/// コンストラクター
		/// </summary>
		/// <param name="accessor">Mdbアクセサ</param>
		public SqlServerSchedules(SqlServerAccessor accessor)
		{
			// The accessor is stored without a null check, so a null accessor only fails at the
			// first query, when a method dereferences _accessor.
			_accessor = accessor;
		}

		/// <summary>
		/// SCHEDULESテーブルにレコードを挿入する
		/// </summary>
        /// <param name="keys">パラメータ</param>
		/// <returns>影響を受けた行数</returns>
		public int Insert(Hashtable keys)
		{
			// Replaced below by one of two templates; the empty value is never executed.
			string sqltext = string.Empty;

			// Both templates are filled from keys, so a missing table is rejected here before any
			// SQL is built.
			if (keys == null)
			{
				throw new ArgumentNullException("keys");
			}

            // The presence of the key decides the template, not its value: a key mapped to null
            // still picks the 13-column form. Without the key the 12-column form leaves
            // TopDeliveryDate out, and the database supplies that column's value.
            if (keys.ContainsKey("@TopDeliveryDate"))
            {
                // Quoted placeholders become string literals, and N'...' makes WorkCenterName and
                // Comment Unicode literals. @WorkCenterNo, @SelsavikType and @OperatingConditions
                // are unquoted, so their values must already read as valid SQL values after
                // substitution.
                sqltext =
                @"
INSERT INTO SCHEDULES
(
    ScheduleID,
    FolderID,
    ScheduleName,
    WorkCenterNo,
    WorkCenterName,
    MachineName,
    SelsavikType,
    Category,
    Comment,
    TopDeliveryDate,
    OperatingConditions,
    CreationTime,
    LastWriteTime
)
VALUES
(
    '@ScheduleID',
    '@FolderID',
    '@ScheduleName',
    @WorkCenterNo,
    N'@WorkCenterName',
    '@MachineName',
    @SelsavikType,
    '@Category',
    N'@Comment',
    '@TopDeliveryDate',
    @OperatingConditions,
    '@CreationTime',
    '@LastWriteTime'
)
";
            }
            else
            {
                // Same column order as the branch above, minus TopDeliveryDate in both lists; the
                // two lists must keep matching positions or values land in the wrong columns.
                sqltext =
@"
INSERT INTO SCHEDULES
(
    ScheduleID,
    FolderID,
    ScheduleName,
    WorkCenterNo,
    WorkCenterName,
    MachineName,
    SelsavikType,
    Category,
    Comment,
    OperatingConditions,
    CreationTime,
    LastWriteTime
)
VALUES
(
    '@ScheduleID',
    '@FolderID',
    '@ScheduleName',
    @WorkCenterNo,
    N'@WorkCenterName',
    '@MachineName',
    @SelsavikType,
    '@Category',
    N'@Comment',
    @OperatingConditions,
    '@CreationTime',
    '@LastWriteTime'
)
";
            }
			// SqlMake receives the whole key table, so extra keys that have no placeholder in this
			// template are simply not used by it.
			sqltext = Fenvilin.VSDD.CommandServer.Components.MDB.Common.DBHandlingUtil.SqlMake(sqltext, keys);
			// The text is final here; Insert gets no parameter list and returns the affected-row
			// count.
			return _accessor.Insert(sqltext);
        }

        /// <summary>
        /// SCHEDULESDATAテーブルからレコードを読込む
        /// </summary>
        /// <param name="scheduleDataId">ScheduleDataのID</param>
        /// <returns>ScheduleData情報</returns>
        public VSDDDataReader SelectScheduleDataId(string scheduleDataId)
        {
            // SELECT * over the join returns the columns of both tables, so ScheduleID appears
            // twice in each row; there is one row for each SCHEDULEDATA row that matches the id.
            string sqltext =
            @"
SELECT * 
FROM
    SCHEDULES S JOIN SCHEDULEDATA D ON
    (
        S.SCHEDULEID=D.SCHEDULEID
    ) 
WHERE
    D.SCHEDULEDATAID=@ScheduleDataId 
";
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // Null is sent as an empty string so the parameter always has a value; such a call
            // matches only rows whose SCHEDULEDATAID is empty.
            parameters.Add("@ScheduleDataId", scheduleDataId ?? string.Empty);
            return _accessor.Select(sqltext, parameters);
        }

		/// <summary>
		/// SCHEDULESテーブルより、指定したフォルダーIDの情報を読み込む
		/// </summary>
        /// <param name="folderId">フォルダID</param>
		/// <returns>SCHEDULES情報</returns>
		public VSDDDataReader SelectSchedulesInFolder(string folderId)
		{
			// The derived table SD computes the largest SddScheduleOrder per schedule, for example
			// orders 0, 2 and 1 give SddOrderMax 2. Because of the LEFT JOIN, a schedule with no
			// ScheduleData rows still appears, with SddOrderMax NULL. FolderName='' adds a
			// constant empty column with the same name that SearchSchedulesAll fills from Folders.
			string sqltext =
			@"
SELECT
S.*
,SD.SddOrderMax
,FolderName=''
FROM
	Schedules AS S
	LEFT JOIN 
	(
		SELECT 
			ScheduleID,
			MAX(SddScheduleOrder) AS SddOrderMax
		FROM
			ScheduleData
		GROUP BY
			ScheduleID
	) AS SD
	ON S.ScheduleID=SD.ScheduleID
WHERE
    FOLDERID=@FolderId
";
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			// A null folder id becomes an empty string, which matches only rows whose FOLDERID is
			// empty.
			parameters.Add("@FolderId", folderId ?? string.Empty);

			return _accessor.Select(sqltext, parameters);
        }

		/// <summary>
		/// SCHEDULESテーブルより、指定したスケジュールIDの情報を読み込む
		/// </summary>
		/// <param name="scheduleId">スケジュールID</param>
		/// <returns>SCHEDULES情報</returns>
		public VSDDDataReader SelectScheduleByScheduleId(string scheduleId)
		{
			// Same result shape as SelectSchedulesInFolder, but filtered on S.ScheduleID instead
			// of the folder.
			string sqltext =
			@"
SELECT
S.*
,SD.SddOrderMax
,FolderName=''
FROM
	Schedules AS S
	LEFT JOIN 
	(
		SELECT 
			ScheduleID,
			MAX(SddScheduleOrder) AS SddOrderMax
		FROM
			ScheduleData
		GROUP BY
			ScheduleID
	) AS SD
	ON S.ScheduleID=SD.ScheduleID
WHERE
    S.ScheduleID=@ScheduleId
";
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			// Null becomes an empty string, so a null id matches only rows whose ScheduleID is
			// empty.
			parameters.Add("@ScheduleId", scheduleId ?? string.Empty);

			return _accessor.Select(sqltext, parameters);
		}

		/// <summary>
		/// SCHEDULESテーブルの作業状態を 開始し、開始日時を更新する
		/// </summary>
        /// <param name="keys">SCHEDULESDATAのID、最終書込日時</param>
		/// <returns>影響を受けた行数</returns>
		public int UpdateProcessStatusStart(Hashtable keys)
		{
			// Sets OperatingConditions to 9 and stamps StartTime on whichever schedule owns the
			// given SCHEDULEDATA row. If no SCHEDULEDATA row has that id, the IN subquery is empty
			// and 0 rows are updated.
			string sqltext =
			@"
UPDATE SCHEDULES SET
    OperatingConditions = 9,
    StartTime = '@StartTime',
    LastWriteTime = '@LastWriteTime'
WHERE SCHEDULEID IN
(
    SELECT SCHEDULEID 
    FROM SCHEDULEDATA
    WHERE SCHEDULEDATAID='@ScheduleDataId'
)
";
			// SQL文内のパラメータを具体的な値に置き換える
			sqltext = Fenvilin.VSDD.CommandServer.Components.MDB.Common.DBHandlingUtil.SqlMake(sqltext, keys);
			// Returns the affected-row count; 0 means no owning schedule was found.
			return _accessor.Update(sqltext);
		}

        /// <summary>
		/// SCHEDULESテーブルの作業状態を 開始し、開始日時を更新する（開始日時自体は更新しない）
        /// [ 更新条件 ] 指定の「SCHEDULEDATAID」かつ 作業状態=99
		/// </summary>
		/// <param name="keys">SCHEDULESDATAのID、最終書込日時</param>
		/// <returns>影響を受けた行数</returns>
		public int UpdateProcessStatusStartExceptStartDate(Hashtable keys)
		{
            // The values are read from keys by index below, so the table itself must exist.
            if (keys == null)
            {
                throw new ArgumentNullException("keys");
            }

            // Unlike UpdateProcessStatusStart, StartTime is left alone and only schedules
            // currently at 99 change. So a first call on a schedule at 99 returns 1, and a repeat
            // call returns 0 because the row is now at 9.
            string sqltext =
            @"
UPDATE SCHEDULES SET
    OperatingConditions = 9,
    LastWriteTime = @LastWriteTime
WHERE SCHEDULEID IN
(
    SELECT SCHEDULEID 
    FROM SCHEDULEDATA
    WHERE SCHEDULEDATAID=@ScheduleDataId
)
AND OperatingConditions=99
";

            //更新
            Dictionary<string, object> iParams = new Dictionary<string, object>();
            // The Hashtable indexer returns null for an absent key instead of throwing, so a
            // missing entry reaches the accessor as a null value.
            iParams.Add("@LastWriteTime", keys["@LastWriteTime"]);
            iParams.Add("@ScheduleDataId", keys["@ScheduleDataId"]);
            // SQL実行. 影響を受けた行数を取得する
            return _accessor.Update(sqltext, iParams);
		}

        /// <summary>
		/// SCHEDULESテーブルの作業状態を 開始し、終了日時を更新する（開始日時自体は更新しない）
        /// [ 更新条件 ] 指定の「SCHEDULEDATAID」
		/// </summary>
		/// <param name="keys">SCHEDULESDATAのID、終了日時、最終書込日時</param>
		/// <returns>影響を受けた行数</returns>
		public int UpdateProcessStatusStartExceptStartDateAndEndTime(Hashtable keys)
		{
            // keys is indexed three times below, so a null table is rejected first.
            if (keys == null)
            {
                throw new ArgumentNullException("keys");
            }

            // Sets 9 and EndTime regardless of the current OperatingConditions, and leaves
            // StartTime unchanged; the schedule is again found through the SCHEDULEDATA row it
            // owns.
            string sqltext =
            @"
UPDATE SCHEDULES SET
    OperatingConditions = 9,
    EndTime = @EndTime,
    LastWriteTime = @LastWriteTime
WHERE SCHEDULEID IN
(
    SELECT SCHEDULEID 
    FROM SCHEDULEDATA
    WHERE SCHEDULEDATAID = @ScheduleDataId
)
";

            //更新
            Dictionary<string, object> iParams = new Dictionary<string, object>();
            // Each name added here must match a placeholder in the text; absent Hashtable keys
            // come through as null values.
            iParams.Add("@EndTime",         keys["@EndTime"]);
            iParams.Add("@LastWriteTime",   keys["@LastWriteTime"]);
            iParams.Add("@ScheduleDataId",  keys["@ScheduleDataId"]);
            // SQL実行. 影響を受けた行数を取得する
            return _accessor.Update(sqltext, iParams);
		}

        /// <summary>
        /// SCHEDULESテーブルの作業状態を 開始し、開始日時を更新する
        /// [ 更新条件 ] 指定の「SCHEDULEID」
        /// </summary>
        /// <param name="keys">SCHEDULESのID、開始日時、終了日時、最終書込日時</param>
        /// <returns>影響を受けた行数</returns>
        public int UpdateProcessStatusStartAndStartDateAndEndTime(Hashtable keys)
        {
            // Four values are indexed from keys below, so a null table is rejected first.
            if (keys == null)
            {
                throw new ArgumentNullException("keys");
            }

            // Unlike the methods above, this one targets the schedule directly by SCHEDULEID and
            // sets StartTime and EndTime together.
            string sqltext =
            @"
UPDATE SCHEDULES SET
    OperatingConditions = 9,
    EndTime = @EndTime,
    StartTime = @StartTime,
    LastWriteTime = @LastWriteTime
WHERE 
    SCHEDULEID = @ScheduleId
";

            //更新
            Dictionary<string, object> iParams = new Dictionary<string, object>();
            // keys must use the @-prefixed names, such as "@ScheduleId"; an entry under a
            // different spelling comes back as null here.
            iParams.Add("@EndTime", keys["@EndTime"]);
            iParams.Add("@StartTime", keys["@StartTime"]);
            iParams.Add("@LastWriteTime", keys["@LastWriteTime"]);
            iParams.Add("@ScheduleId", keys["@ScheduleId"]);
            // SQL実行. 影響を受けた行数を取得する
            return _accessor.Update(sqltext, iParams);
        }

        /// <summary>
		/// SCHEDULESテーブルの作業状態を 終了し、終了日時を更新する
		/// </summary>
		/// <param name="keys">SCHEDULESDATAのID、最終書込日時</param>
		/// <returns>影響を受けた行数</returns>
		public int UpdateProcessStatusResult(Hashtable keys)
		{
			// Writes EndTime and LastWriteTime only; OperatingConditions keeps whatever value it
			// had.
			string sqltext =
			@"
UPDATE SCHEDULES SET
    EndTime = '@EndTime',
    LastWriteTime = '@LastWriteTime'
WHERE SCHEDULEID IN
(
    SELECT SCHEDULEID 
    FROM SCHEDULEDATA
    WHERE SCHEDULEDATAID='@ScheduleDataId'
)
";
			// SQL文内のパラメータを具体的な値に置き換える
			sqltext = Fenvilin.VSDD.CommandServer.Components.MDB.Common.DBHandlingUtil.SqlMake(sqltext, keys);
			// Returns the number of schedules updated, which is 0 when the SCHEDULEDATA id matches
			// nothing.
			return _accessor.Update(sqltext);
		}

		/// <summary>
		/// SCHEDULESテーブルの作業状態を 完了し、最終書込日時を更新する
		/// </summary>
		/// <param name="keys">SCHEDULESDATAのID、最終書込日時</param>
		/// <returns>影響を受けた行数</returns>
		public int UpdateProcessStatusFinished(Hashtable keys)
		{
			// Sets OperatingConditions to 0 without touching StartTime or EndTime.
			string sqltext =
			@"
UPDATE SCHEDULES SET
    OperatingConditions = 0,
    LastWriteTime = '@LastWriteTime'
WHERE SCHEDULEID IN
(
    SELECT SCHEDULEID 
    FROM SCHEDULEDATA
    WHERE SCHEDULEDATAID='@ScheduleDataId'
)
";
			// SQL文内のパラメータを具体的な値に置き換える
			sqltext = Fenvilin.VSDD.CommandServer.Components.MDB.Common.DBHandlingUtil.SqlMake(sqltext, keys);
			return _accessor.Update(sqltext);
        }

        /// <summary>
        /// SCHEDULESテーブルの作業状態を 完了し、終了日時を更新する
        /// </summary>
        /// <param name="keys">SCHEDULESDATAのID、終了日時、最終書込日時</param>
        /// <returns>影響を受けた行数</returns>
        public int UpdateProcessStatusFinishedAndEndTime(Hashtable keys)
        {
            // Combines the 0 state of UpdateProcessStatusFinished with the EndTime write of
            // UpdateProcessStatusResult in a single statement.
            string sqltext =
            @"
UPDATE SCHEDULES SET
    OperatingConditions = 0,
    EndTime = '@EndTime',
    LastWriteTime = '@LastWriteTime'
WHERE SCHEDULEID IN
(
    SELECT SCHEDULEID 
    FROM SCHEDULEDATA
    WHERE SCHEDULEDATAID='@ScheduleDataId'
)
";
            // SQL文内のパラメータを具体的な値に置き換える
            sqltext = Fenvilin.VSDD.CommandServer.Components.MDB.Common.DBHandlingUtil.SqlMake(sqltext, keys);
            return _accessor.Update(sqltext);
        }

        /// <summary>
        /// SCHEDULESテーブルの作業状態を 終了し、最終書込日時を更新する
        /// </summary>
        /// <param name="keys">SCHEDULESのID、最終書込日時</param>
        /// <returns>影響を受けた行数</returns>
        public int UpdateProcessStatusEndByScheduleId(Hashtable keys)
        {
            // Same change as UpdateProcessStatusFinished, but keyed on '@ScheduleId' directly,
            // without going through SCHEDULEDATA.
            string sqltext =
            @"
UPDATE SCHEDULES SET
    OperatingConditions = 0,
    LastWriteTime = '@LastWriteTime'
WHERE SCHEDULEID='@ScheduleId'
";
            // SQL文内のパラメータを具体的な値に置き換える
            sqltext = Fenvilin.VSDD.CommandServer.Components.MDB.Common.DBHandlingUtil.SqlMake(sqltext, keys);
            return _accessor.Update(sqltext);
        }

		/// <summary>
		/// 指定した作業名で作業名称一覧を取得するクエリ
		/// </summary>
		/// <param name="sch">作業名検索文字列</param>
		/// <returns>作業名称</returns>
		public VSDDDataReader SelectScheduleNameSerial(string sch)
		{
			// Prefix search: the parameter is followed by '%', so "AB" matches "AB" and "AB12" but
			// not "XAB". Any % or _ already inside sch keeps its LIKE meaning. Results come back
			// in ascending name order.
			string sqltext =
			@"
SELECT SCHEDULENAME
FROM SCHEDULES
WHERE SCHEDULENAME LIKE @ScheduleName + '%'
ORDER BY SCHEDULENAME ASC
            ";
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			// A null prefix becomes an empty string, so the pattern is just '%' and matches every
			// non-null name.
			parameters.Add("@ScheduleName", sch ?? string.Empty);
            return _accessor.Select(sqltext, parameters);
        }

		/// <summary>
		/// 作業名・ワークセンター番号を条件に、完了していない作業名称一覧を取得するクエリ
		/// </summary>
		/// <param name="conditions">検索条件</param>
		/// <returns>作業名称</returns>
		public VSDDDataReader SearchSchedulesSelsavik3i(IDictionary<string, string> conditions)
		{
            // The START and END debug lines bracket only the building of the query, not its
            // execution.
            log.Debug("START");

            Dictionary<string, object> passingArgs = new Dictionary<string, object>();

            System.Text.StringBuilder whereColumn = new System.Text.StringBuilder();

            // With null conditions no extra clause is added, and the only filter left is
            // S.OperatingConditions<>0.
            if (conditions != null)
            {
                if (conditions.ContainsKey("ScheduleName"))
                {
                    // The value must be non-null, because Replace is called on it directly.
                    string strScheduleName2 = conditions["ScheduleName"];
                    // Converts shell-style wildcards to LIKE ones, for example "AB*C?" becomes
                    // "AB%C_". No % is appended, so "ABC" matches only a name equal to "ABC".
                    strScheduleName2 = strScheduleName2.Replace('*', '%');
                    strScheduleName2 = strScheduleName2.Replace('?', '_');
                    whereColumn.AppendLine(
                        " AND S.ScheduleName LIKE (@ScheduleName) ");
                    passingArgs.Add("@ScheduleName", strScheduleName2);
                }

                if (conditions.ContainsKey("WorkCenterNo"))
                {
                    string strWorkCenterNo = conditions["WorkCenterNo"];
                    // A leading AND is always used because the template's WHERE already has a
                    // first condition to join onto.
                    whereColumn.AppendLine(" AND S.WorkCenterNo=@WorkCenterNo ");
                    // Null becomes an empty string, which matches only rows whose WorkCenterNo is
                    // empty.
                    passingArgs.Add("@WorkCenterNo", strWorkCenterNo ?? string.Empty);
                }

            }

            // {0} receives the collected AND clauses, or nothing. The template has no other
            // braces; any literal { or } added to this SQL would have to be doubled for
            // string.Format.
            string sqltext =
            @"
SELECT 
    S.ScheduleID,
    S.FolderID,
    S.ScheduleName,
    S.WorkCenterNo,
    S.WorkCenterName,
    S.MachineName,
    S.SelsavikType,
    S.Category,
    S.Comment,
    S.TopDeliveryDate,
    S.OperatingConditions,
    S.StartTime,
    S.EndTime,
    S.CreationTime,
    S.LastWriteTime,
    SD.SddOrderMax,
    FolderName=''
FROM SCHEDULES S
	LEFT JOIN 
	(
		SELECT 
			ScheduleID,
			MAX(SddScheduleOrder) AS SddOrderMax
		FROM
			ScheduleData
		GROUP BY
			ScheduleID
	) AS SD
	ON S.ScheduleID=SD.ScheduleID
WHERE 
    S.OperatingConditions<>0
    {0}
ORDER BY
    S.ScheduleName,
    S.ScheduleID,
    S.WorkCenterNo
";
            string sWhereColumn = whereColumn.ToString();
            // Only the clause text is formatted in; the values themselves travel separately in
            // passingArgs.
            sqltext = string.Format(sqltext, sWhereColumn );

            log.Debug("END");

            // passingArgs may be empty when no condition was given; its keys match exactly the
            // placeholders that were appended.
            return _accessor.Select(sqltext, passingArgs);
        }

		/// <summary>
		/// SCHEDULES、SCHEDULEDATAを結合し、すべての項目を取得する
		/// </summary>
		/// <returns>SCHEDULES、SCHEDULEDATAのレコード</returns>
		public VSDDDataReader SelectAllData()
		{
			// The INNER JOIN drops schedules with no SCHEDULEDATA rows and repeats schedule
			// columns once per data row. Sc/Sd suffix aliases keep same-named columns from both
			// tables apart, and [Order] is bracketed because ORDER is a reserved word. Callers
			// must read each alias exactly as written here.
			string sqltext =
			@"
SELECT 
    SC.ScheduleID,
    SC.FolderID,
    SC.ScheduleName,
    SC.WorkCenterNo,
    SC.WorkCenterName,
    SC.MachineName AS MachineNameSc,
    SC.SelsavikType,
    SC.Category,
    SC.comment,
    SC.TopDeliveryDate,
    SC.OperatingConditions AS OperatingConditionsSc,
    SC.StartTime AS StartTimeSc,
    SC.EndTime AS EndTimeSc,
    SC.CreationTime AS CreationaTimeSc,
    SC.LastWriteTime AS LastWriteTimeSc,
    SD.ScheduleDataID,
    SD.ComponentID,
    SD.ProgramID,
    SD.ScheduleOrder AS [Order],
    SD.MachineName AS MachineNameSd,
    SD.LayoutName,
    SD.ProductionNumber,
    SD.LotGroupNumber,
    SD.LotNumber,
    SD.ProductionQuantity,
    SD.DeliveryDate,
    SD.ScheduledTime,
    SD.ScheduledStartTime,
    SD.ScheduledEndTime,
    SD.OperatingConditions AS OperatingConditionsSd,
    SD.StartTime AS StartTimeSd,
    SD.EndTime AS EndTimeSd,
    SD.NonDefectiveQuantity,
    SD.DefectiveQuantity,
    SD.CreationTime AS CreationTimeSd,
    SD.LastWriteTime AS LastWriteTimeSd
FROM
    SCHEDULES SC INNER JOIN
    SCHEDULEDATA SD 
    ON
        SC.SCHEDULEID=SD.SCHEDULEID
ORDER BY
    SC.WorkCenterName,SC.WorkCenterNo,SD.ScheduleOrder
";
			// No parameters are needed, so the plain Select overload is used.
			return _accessor.Select(sqltext);
		}

        /// <summary>
		/// SCHEDULESテーブルのstart欄がNULLならtrueを返す
		/// </summary>
		/// <param name="scheduleDataId">ScheduleDataId</param>
		/// <returns>IsNullならtrue</returns>
        public bool IsNotStart(string scheduleDataId)
        {
            // Stays false unless the query returns at least one row.
            bool retval = false;
            // Matches schedules that own the given SCHEDULEDATA row and still have a NULL
            // StartTime. Once UpdateProcessStatusStart has stamped StartTime, the same id returns
            // no row.
            string sqltext =
            @"
SELECT SCHEDULEID
FROM SCHEDULES
WHERE SCHEDULEID IN 
(
    SELECT SCHEDULEID
    FROM  SCHEDULEDATA
    WHERE SCHEDULEDATAID=@ScheduleDataId
)
AND StartTime IS NULL 
";
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@ScheduleDataId", scheduleDataId ?? string.Empty);

            // using disposes the reader once the loop ends, so this method leaves nothing open.
            using (VSDDDataReader reader = _accessor.Select(sqltext, parameters))
            {
                // Only the existence of a row matters: the first Read that succeeds sets true and
                // leaves the loop.
                while (reader.Read())
                {
                    retval = true;
                    break;
                }
            }

            return retval;
        }

		/// <summary>
		/// SCHEDULESテーブルのレコードを削除する。指定されたFolderIdID
		/// </summary>
        /// <param name="folderId">フォルダID</param>
		/// <returns>影響を受けた行数</returns>
		public int DeleteInFolder(string folderId)
		{
			// A fresh table holding only @FolderId is built, so no caller state is involved.
			Hashtable keys = new Hashtable();
			keys.Clear();
			keys.Add("@FolderId", folderId);

			// The placeholder is quoted, so SqlMake's substitution ends up as a string literal in
			// the WHERE clause.
			string sqltext =
			@"
DELETE FROM SCHEDULES
WHERE FOLDERID='@FolderId'
";
			sqltext = Fenvilin.VSDD.CommandServer.Components.MDB.Common.DBHandlingUtil.SqlMake(sqltext, keys);
			// Returns the number of deleted schedules, which can be many for one folder.
			return _accessor.Delete(sqltext);
		}

		/// <summary>
		/// SCHEDULESテーブルのレコードを削除する。指定されたSchedulesID
		/// </summary>
        /// <param name="scheduleId">スケジュールID</param>
		/// <returns>影響を受けた行数</returns>
		public int DeleteInSchedule(string scheduleId)
		{
			Hashtable keys = new Hashtable();
			keys.Clear();
			// The value is stored as given, null included, and substituted by SqlMake.
			keys.Add("@ScheduleId", scheduleId);

			string sqltext =
			@"
DELETE FROM SCHEDULES
WHERE ScheduleID='@ScheduleId'
";
			sqltext = Fenvilin.VSDD.CommandServer.Components.MDB.Common.DBHandlingUtil.SqlMake(sqltext, keys);
			// Deletes only from SCHEDULES; SCHEDULEDATA rows are not touched here.
			return _accessor.Delete(sqltext);
        }

		/// <summary>
		/// SCHEDULESテーブルの指定したレコードを読込む
		/// </summary>
		/// <param name="scheduleId">スケジュールID</param>
		/// <returns>SCHEDULESテーブルのレコード</returns>
		public VSDDDataReader SelectByScheduleId(string scheduleId)
		{
			// Returns plain SCHEDULES columns only, without the SddOrderMax and FolderName columns
			// that SelectScheduleByScheduleId adds.
			string sqltext =
			@"
SELECT
	ScheduleID
	,FolderID
	,ScheduleName
	,WorkCenterNo
	,WorkCenterName
	,MachineName
	,SelsavikType
	,Category
	,Comment
	,TopDeliveryDate
	,OperatingConditions
	,StartTime
	,EndTime
	,CreationTime
	,LastWriteTime
FROM SCHEDULES
WHERE ScheduleID=@ScheduleId
";
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			// Null becomes an empty string, which matches only a row whose ScheduleID is empty.
			parameters.Add("@ScheduleId", scheduleId ?? string.Empty);
			return _accessor.Select(sqltext, parameters);
		}

		/// <summary>
		/// SCHEDULESテーブルの作業状態を未実施にする(削除処理用)
		/// </summary>
		/// <param name="keys">SCHEDULESDATAのID、最終書込日時</param>
		/// <returns>影響を受けた行数</returns>
		public int UpdateProcessStatusNotStartForDeleteData(Dictionary<string, object> keys)
		{
			// Sets 99 and overwrites both times from keys; keys goes to the accessor unchanged, so
			// it must hold an entry for each placeholder: @StartTime, @EndTime, @LastWriteTime and
			// @ScheduleID.
			string sqltext =
			@"
UPDATE SCHEDULES SET
    OperatingConditions = 99,
    StartTime = @StartTime,
    EndTime = @EndTime,
    LastWriteTime = @LastWriteTime
WHERE ScheduleID=@ScheduleID
";
			return _accessor.Update(sqltext, keys);
		}

		/// <summary>
		/// SCHEDULESテーブルの作業状態を実施中にする(削除処理用)
		/// </summary>
		/// <param name="keys">SCHEDULESDATAのID、最終書込日時</param>
		/// <returns>影響を受けた行数</returns>
		public int UpdateProcessStatusStartedForDeleteData(Dictionary<string, object> keys)
		{
			// Same shape as the 99 version but sets 9 and keys the WHERE clause on @ScheduleId.
			string sqltext =
			@"
UPDATE SCHEDULES SET
    OperatingConditions = 9,
    StartTime = @StartTime,
    EndTime = @EndTime,
    LastWriteTime = @LastWriteTime
WHERE SCHEDULEID= @ScheduleId
";
			return _accessor.Update(sqltext, keys);
		}

		/// <summary>
		/// SCHEDULESテーブルの作業状態を実施完了にする(削除処理用)
		/// </summary>
		/// <param name="keys">SCHEDULESDATAのID、最終書込日時</param>
		/// <returns>影響を受けた行数</returns>
		public int UpdateProcessStatusFinishedForDeleteData(Dictionary<string, object> keys)
		{
			// Third of the three delete-path setters: sets 0, with the same four values taken from
			// keys.
			string sqltext =
			@"
UPDATE SCHEDULES SET
    OperatingConditions = 0,
    StartTime = @StartTime,
    EndTime = @EndTime,
    LastWriteTime = @LastWriteTime
WHERE SCHEDULEID=@ScheduleId
";
			return _accessor.Update(sqltext, keys);
        }

		/// <summary>
		/// SCHEDULESテーブルの納期最小値を更新する
		/// </summary>
		/// <param name="keys">スケジュールID、最終書込日時</param>
		/// <returns>影響を受けた行数</returns>
		public int UpdateTopDeliveryDate(Hashtable keys)
		{
			// Remains empty when the minimum is NULL, and that empty value selects the
			// NULL-writing statement further down.
			string dateString = string.Empty;

			// 対象データを取得＆整形を行う
			string sqltext =
			@"
SELECT MIN(DeliveryDate) AS TopDeliveryDate
FROM SCHEDULEDATA
WHERE SCHEDULEID='@ScheduleId'
    AND (SddScheduleOrder=0 OR SddScheduleOrder IS NULL)
";
			// SQL文内のパラメータを具体的な値に置き換える
			sqltext = Fenvilin.VSDD.CommandServer.Components.MDB.Common.DBHandlingUtil.SqlMake(sqltext, keys);

			// MIN over rows whose SddScheduleOrder is 0 or NULL; for example, rows with orders 0
			// and 3 let only the order-0 row count. With no such rows the aggregate still returns
			// one row, holding DBNull.
			using (VSDDDataReader accReader = _accessor.Select(sqltext))
			{
				while (accReader.Read())
				{
					object val = accReader.GetValue("TopDeliveryDate");
					if (!(val is System.DBNull))
					{
						// The value is assumed to be a DateTime. In the custom pattern, "/" stands
						// for the current culture's date separator.
						dateString = ((DateTime)val).ToString("yyyy/MM/dd");
					}
				}
			}

			// ハッシュテーブルにSQLに埋め込むためのキー要素を追加する
			keys.Add("@TopDeliveryDate", dateString.Length == 0 ? null : dateString);

			// SCHEDULEテーブルを、DELIVERYDATEの最小値を取りに行き更新する
			sqltext =
			@"
UPDATE SCHEDULES
SET
    TopDeliveryDate = '@TopDeliveryDate',
    LastWriteTime = '@LastWriteTime'
WHERE SCHEDULEID='@ScheduleId'
    AND (TopDeliveryDate<>'@TopDeliveryDate' OR TopDeliveryDate IS NULL)
";
			// By this point the caller's Hashtable has gained @TopDeliveryDate (null when no date
			// was found). A table that already holds that key makes Add throw ArgumentException,
			// and that includes reusing the same table for a second call. Each statement writes
			// only on a real change: the date form when the stored value differs or is NULL, the
			// NULL form when a value is stored. An unchanged date therefore returns 0.
			if (dateString.Length == 0)
				sqltext = @"
UPDATE SCHEDULES
SET
    TopDeliveryDate = NULL,
    LastWriteTime = '@LastWriteTime'
WHERE SCHEDULEID='@ScheduleId'
    AND TopDeliveryDate IS NOT NULL
";
			// SQL文内のパラメータを具体的な値に置き換える
			sqltext = Fenvilin.VSDD.CommandServer.Components.MDB.Common.DBHandlingUtil.SqlMake(sqltext, keys);
			// The returned count is 0 when the stored TopDeliveryDate already matched.
			return _accessor.Update(sqltext);
		}

		/// <summary>
		/// スケジュールIDを検索条件としてスケジュール情報を取得する
		/// </summary>
		/// <param name="keys">キー</param>
		/// <returns>スケジュールID、最終書込日時</returns>
		public VSDDDataReader SelectScheduleFromId(Hashtable keys)
		{
			// Reads every column for the id in '@ScheduleID'; note the capital D that keys must
			// use.
			string sqltext =
			@"
SELECT
    *
FROM
    SCHEDULES
WHERE SCHEDULEID = '@ScheduleID'
";
			// SQL文内のパラメータを具体的な値に置き換える
			sqltext = Fenvilin.VSDD.CommandServer.Components.MDB.Common.DBHandlingUtil.SqlMake(sqltext, keys);
			return _accessor.Select(sqltext);
		}

		/// <summary>
		/// コメントを更新する
		/// </summary>
		/// <param name="keys">キー</param>
		/// <returns>影響を受けた行数</returns>
		public int UpdateComment(Hashtable keys)
		{
			// The N'...' prefix keeps the comment a Unicode literal.
			string sqltext =
			@"
UPDATE SCHEDULES SET
    Comment = N'@Comment',
    LastWriteTime = '@LastWriteTime'
WHERE SCHEDULEID = '@ScheduleID'
";
			// SQL文内のパラメータを具体的な値に置き換える
			sqltext = Fenvilin.VSDD.CommandServer.Components.MDB.Common.DBHandlingUtil.SqlMake(sqltext, keys);
			return _accessor.Update(sqltext);
		}

		/// <summary>
		/// スケジュール名を更新する
		/// </summary>
		/// <param name="keys">キー</param>
		/// <returns>影響を受けた行数</returns>
		public int UpdateName(Hashtable keys)
		{
			// The name goes into a plain '...' literal without an N prefix, unlike Comment above
			// and unlike the N'...' in Insert.
			string sqltext =
			@"
UPDATE SCHEDULES SET
    ScheduleName = '@ScheduleName',
    LastWriteTime = '@LastWriteTime'
WHERE SCHEDULEID = '@ScheduleID'
";
			// SQL文内のパラメータを具体的な値に置き換える
			sqltext = Fenvilin.VSDD.CommandServer.Components.MDB.Common.DBHandlingUtil.SqlMake(sqltext, keys);
			return _accessor.Update(sqltext);
		}

		/// <summary>
		/// スケジュール情報を削除する
		/// </summary>
		/// <param name="keys">キー</param>
		/// <returns>影響を受けた行数</returns>
		public int Delete(Hashtable keys)
		{
			// Removes the SCHEDULES row only; keys must carry "@ScheduleID" in this spelling.
			string sqltext =
			@"
DELETE FROM SCHEDULES
WHERE SCHEDULEID = '@ScheduleID'
";
			// SQL文内のパラメータを具体的な値に置き換える
			sqltext = Fenvilin.VSDD.CommandServer.Components.MDB.Common.DBHandlingUtil.SqlMake(sqltext, keys);
			return _accessor.Delete(sqltext);
		}

		/// <summary>
		/// フォルダIDとファイル名からスケジュール情報を取得する
		/// </summary>
		/// <param name="keys">キー</param>
		/// <returns>スケジュール</returns>
		public VSDDDataReader SelectScheduleDataFromFolderIDAndName(Hashtable keys)
		{
			// Both the folder and the exact name must match; there are no wildcards, since = is
			// used and not LIKE.
			string sqltext =
			@"
SELECT
    *
FROM
    SCHEDULES
WHERE FOLDERID = '@FolderID'
AND SCHEDULENAME = '@ScheduleName'
";
			// SQL文内のパラメータを具体的な値に置き換える
			sqltext = Fenvilin.VSDD.CommandServer.Components.MDB.Common.DBHandlingUtil.SqlMake(sqltext, keys);
			return _accessor.Select(sqltext);
		}

		/// <summary>
		/// SddScheduleOrderが1以上のスケジュールを取得する
		/// </summary>
		/// <returns>ScheduleID, Name</returns>
		public VSDDDataReader SelectSddSchedule(string scheduleId)
		{
			// Although the join is LEFT, the WHERE on SD.SddScheduleOrder>0 drops schedules
			// without data rows, so it acts as an inner join. It returns one row per data row of
			// the schedule whose order is above 0.
			string sqltext =
			@"
SELECT 
	SH.ScheduleID
    ,ScheduleName
	,SddScheduleOrder
  FROM Schedules SH 
	LEFT JOIN ScheduleData SD
	ON SH.ScheduleID=SD.ScheduleID
WHERE
	SD.SddScheduleOrder>0
	AND SH.ScheduleID=@ScheduleId
";
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			// Null becomes an empty string, which matches only a schedule whose ScheduleID is
			// empty.
			parameters.Add("@ScheduleId", scheduleId ?? string.Empty);
			return _accessor.Select(sqltext, parameters);
		}

		/// <summary>
		/// 指定した作業名のシリアル番号取得クエリ
		/// </summary>
		/// <param name="date">日付</param>
		/// <returns>シリアル番号</returns>
		public string SelectScheduleNameMaxSerialNo(string date)
		{
			// Returned unchanged, as an empty string, when no name matches.
			string retVal = string.Empty;

			string sqltext = string.Empty;
			string schName = string.Empty;

			// Each _ matches exactly one character, so for date "D" the pattern "BSHD___%" matches
			// "BSHD001" and "BSHD001X" but not "BSHD01". Any % or _ inside date itself also acts
			// as a wildcard.
			schName = string.Format("BSH{0}___%", date);

			// ハッシュテーブルにSQLに埋め込むためのキー要素を追加する
			Hashtable keys = new Hashtable();
			keys.Add("@ScheduleNameSearchMax", schName);

			sqltext =
			@"
SELECT MAX(SCHEDULENAME) ScheduleName
FROM SCHEDULES
WHERE SCHEDULENAME LIKE '@ScheduleNameSearchMax'
";
			// SQL文内のパラメータを具体的な値に置き換える
			sqltext = Fenvilin.VSDD.CommandServer.Components.MDB.Common.DBHandlingUtil.SqlMake(sqltext, keys);
			// MAX compares names as strings, so the serial part ranks correctly only while all
			// serials have the same width.
			using (VSDDDataReader accReader = _accessor.Select(sqltext))
			{
				while (accReader.Read())
				{
					object val = accReader.GetValue("ScheduleName");
					// MAX over zero matching rows yields one NULL row, which is reported as an
					// empty string.
					if (val is System.DBNull)
					{
						break;
					}
					retVal = (string)val;
					break;
				}
			}
			return retVal;
        }

		/// <summary>
		/// 指定したIDのSCHEDULEsで、スケジュールに種別のある作業名を取得する
		/// </summary>
		/// <param name="scheduleIdIn"> scheduleIdIn</param>
		/// <returns>作業名一覧</returns>
		public VSDDDataReader SelectSddScheduleIn(string scheduleIdIn)
		{
            // scheduleIdIn is put inside IN (...) as raw text, so the caller must pass a finished
            // list of SQL literals such as 'a','b'. An empty string yields IN (), which SQL Server
            // rejects. There is one output row per data row with order above 0, so a name can
            // repeat.
            string sqltext = string.Format(
            @"
SELECT
	SC.ScheduleName
FROM
	Schedules SC
	LEFT JOIN ScheduleData SD
	ON SC.ScheduleID=SD.ScheduleID 
WHERE
	SD.SddScheduleOrder > 0
	AND SC.ScheduleID IN ({0})
", scheduleIdIn);

			// Nothing is parameterised; the formatted text is run as it stands.
			return _accessor.Select(sqltext);
		}

		/// <summary>
		/// 作業名称の初期化を行う  作業登録のカテゴリを書き換えた際に使用する
		/// </summary>
		/// <param name="keys">スケジュールID、納期、最終書込日時</param>
		/// <returns>影響を受けた行数</returns>
		public int UpdateOperationCondiotionIntialize(Hashtable keys)
		{
			// Returns the schedule to 99, clears StartTime and EndTime, and writes the
			// TopDeliveryDate supplied in keys, all in one statement.
			string sqltext =
			@"
UPDATE SCHEDULES 
SET
    TopDeliveryDate = '@TopDeliveryDate',
    OperatingConditions = '99',
	StartTime=NULL,
	EndTime=NULL,
	LastWriteTime='@LastWriteTime'
WHERE ScheduleID='@ScheduleId';
";
			// SQL文内のパラメータを具体的な値に置き換える
			sqltext = Fenvilin.VSDD.CommandServer.Components.MDB.Common.DBHandlingUtil.SqlMake(sqltext, keys);
			// Returns the affected-row count, which is 0 when no schedule has that id.
			return _accessor.Update(sqltext);
		}

		/// <summary>
		/// 指定の作業名のレコードを返す
		/// </summary>
		/// <param name="scheduleName">スケジュール名</param>
		/// <returns>SCHEDULES情報</returns>
		public VSDDDataReader SelectByName(string scheduleName)
		{
			// SQLクエリ作成
			string sqltext =
			@"
SELECT
	*
FROM
	Schedules
WHERE
	ScheduleName=@ScheduleName
";
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			// An exact-match lookup; several schedules may share a name, so the reader can hold
			// more than one row.
			parameters.Add("@ScheduleName", scheduleName ?? string.Empty);

			return _accessor.Select(sqltext, parameters);
		}

		/// <summary>
		/// 作業結果を登録する
		/// </summary>
		/// <param name="parameters">作業結果情報</param>
		/// <returns>作業結果</returns>
		public int UpdataOperationResult(Dictionary<string, object> parameters)
		{
			// The dictionary goes straight to the accessor as the parameter set, so null cannot be
			// allowed through.
			if (parameters == null)
			{
				throw new ArgumentNullException("parameters");
			}

			// Unlike most updates here, LastWriteTime is left unchanged. The dictionary must
			// supply @OperatingConditions, @TopDeliveryDate, @StartTime, @EndTime and @ScheduleID.
			string sqltext =
			@"
UPDATE SCHEDULES SET
    OperatingConditions = @OperatingConditions,
    TopDeliveryDate = @TopDeliveryDate,
    StartTime = @StartTime,
    EndTime=@EndTime
WHERE
	ScheduleID = @ScheduleID
";

			// Returns the affected-row count; extra entries in parameters go to the accessor along
			// with the rest.
			return _accessor.Update(sqltext, parameters);
        }

        /// <summary>
        /// 指定の期間を返す
        /// </summary>
        /// <returns>BETWEEN文</returns>
        internal string queryBetweenDateTimeFromTo(DateTime dtFrom, DateTime dtTo)
        {
            // Any value earlier than the earliest moment SQL Server's datetime type accepts,
            // default(DateTime) for example, is raised to that minimum. There is no upper clamp.
            if (dtFrom < SqlDateTime.MinValue.Value)
            {
                dtFrom = SqlDateTime.MinValue.Value;
            }
            if (dtTo < SqlDateTime.MinValue.Value)
            {
                dtTo = SqlDateTime.MinValue.Value;
            }

            // The parts are unpadded numbers, so month 3, day 5 and hour 7 render as "3", "5" and
            // "7". Milliseconds are dropped, BETWEEN includes both ends, and a from value later
            // than the to value matches nothing.
            string retval = string.Format(@"BETWEEN '{0}/{1}/{2} {3}:{4}:{5}' AND '{6}/{7}/{8} {9}:{10}:{11}'"
                , dtFrom.Year
                , dtFrom.Month
                , dtFrom.Day
                , dtFrom.Hour
                , dtFrom.Minute
                , dtFrom.Second

                , dtTo.Year
                , dtTo.Month
                , dtTo.Day
                , dtTo.Hour
                , dtTo.Minute
                , dtTo.Second
            );
            // The caller embeds this text directly after a column name.
            return retval;
        }

        /// <summary>
        /// 原反毎・加工毎・取引き毎検索（幅拡張）
        /// </summary>
        /// <param name="conditions">条件</param>
        /// <returns>検索結果</returns>
        public VSDDDataReader SearchSchedulesAll(Dictionary<string, object> conditions)
        {
            // Unlike SearchSchedulesSelsavik3i, this search does not filter on
            // OperatingConditions, and it joins Folders to return real folder names.
            Dictionary<string, object> passingArgs = new Dictionary<string, object>();

            System.Text.StringBuilder whereColumn = new System.Text.StringBuilder();

            if (conditions != null)
            {
                if (conditions.ContainsKey("ScheduleName"))
                {
                    // The value must be a non-null string: another type fails the cast, and null
                    // fails at Replace.
                    string strScheduleName2 = (string)conditions["ScheduleName"];
                    // Same "*"→"%" and "?"→"_" conversion as the other search, with no implicit
                    // leading or trailing %.
                    strScheduleName2 = strScheduleName2.Replace('*', '%');
                    strScheduleName2 = strScheduleName2.Replace('?', '_');
                    whereColumn.AppendLine(
                        " AND S.ScheduleName LIKE (@ScheduleName) ");
                    passingArgs.Add("@ScheduleName", strScheduleName2);
                }

                if (conditions.ContainsKey("Comment"))
                {
                    // Comment takes the same wildcard conversion, so "*x*" finds comments that
                    // contain x.
                    string comment = (string)conditions["Comment"];
                    comment = comment.Replace('*', '%');
                    comment = comment.Replace('?', '_');
                    whereColumn.AppendLine(
                        " AND S.Comment LIKE (@Comment) ");
                    passingArgs.Add("@Comment", comment);
                }

                if (conditions.ContainsKey("FolderId"))
                {
                    string folderId = (string)conditions["FolderId"];
                    // The folder id is passed as given; null is not converted to an empty string
                    // as it is elsewhere.
                    whereColumn.AppendLine(" AND S.FolderID = @FolderID");
                    passingArgs.Add("@FolderID", folderId);
                }

                // Only the From key is checked. The To key must also be present, because the
                // Dictionary indexer throws KeyNotFoundException for an absent key, and both
                // values must be boxed DateTime.
                if (conditions.ContainsKey("CreationTimeFrom"))
                {
                    DateTime from = (DateTime)conditions["CreationTimeFrom"];
                    DateTime to = (DateTime)conditions["CreationTimeTo"];
                    // The range becomes literal text in the clause instead of a parameter, after
                    // queryBetweenDateTimeFromTo has clamped any early values.
                    string between = queryBetweenDateTimeFromTo(from,to);
                    string condition = string.Format(
                        " AND (S.CreationTime {0})"
                        , between
                    );
                    whereColumn.AppendLine(condition);
                }

                // Same From/To contract as the creation-time range, applied to S.LastWriteTime.
                if (conditions.ContainsKey("LastWriteTimeFrom"))
                {
                    DateTime from = (DateTime)conditions["LastWriteTimeFrom"];
                    DateTime to = (DateTime)conditions["LastWriteTimeTo"];
                    string between = queryBetweenDateTimeFromTo(from, to);
                    string condition = string.Format(
                        " AND (S.LastWriteTime {0})"
                        , between
                    );
                    whereColumn.AppendLine(condition);
                }

                if (conditions.ContainsKey("WorkCenterNo"))
                {
                    string wc2 = (string)conditions["WorkCenterNo"];
                    // Compared exactly; the value is not converted to an empty string when null.
                    whereColumn.AppendLine(" AND S.WorkCenterNo = @WorkCenterNo");
                    passingArgs.Add("@WorkCenterNo", wc2);
                }
            }

			// WHERE 1=1 lets every optional clause start with AND, even when none is added.
			string sqltext =
			@"
SELECT 
    S.ScheduleID,
    S.FolderID,
    S.ScheduleName,
    S.WorkCenterNo,
    S.WorkCenterName,
    S.MachineName,
    S.SelsavikType,
    S.Category,
    S.Comment,
    S.TopDeliveryDate,
    S.OperatingConditions,
    S.StartTime,
    S.EndTime,
    S.CreationTime,
    S.LastWriteTime,
    SD.SddOrderMax,
	F.Name AS FolderName
FROM SCHEDULES S
	LEFT JOIN 
	(
		SELECT 
			ScheduleID,
			MAX(SddScheduleOrder) AS SddOrderMax
		FROM
			ScheduleData
		GROUP BY
			ScheduleID
	) AS SD
	ON S.ScheduleID=SD.ScheduleID
	LEFT JOIN Folders AS F
	ON S.FolderID=F.FolderID
WHERE 
    1=1
    {0}
ORDER BY
    S.ScheduleName,
    S.ScheduleID,
    S.WorkCenterNo
";

            string sWhereColumn = whereColumn.ToString();
            // {0} is the only placeholder, so any literal braces added to this SQL must be
            // doubled.
            sqltext = string.Format(sqltext, sWhereColumn);

            return _accessor.Select(sqltext, passingArgs);
        }

		/// <summary>
		/// コピー先のフォルダーに同名の作業名がすでに登録されているか返す
		/// </summary>
		/// <param name="folderId">フォルダID</param>
		/// <param name="scheduleId">スケジュールID</param>
		/// <returns>登録されているならtrue</returns>
		public bool IsExistSameScheduleName(string folderId, string scheduleId)
		{
			// Finds any schedule in folderId whose name equals the name of the scheduleId
			// schedule. If that schedule is itself already in folderId it matches itself, so the
			// result is true. TOP 1 limits the result to a single row.
			string sqltext =
			@"
SELECT TOP 1 ScheduleName FROM Schedules
WHERE
	FolderID=@FolderId 
	AND ScheduleName IN (SELECT ScheduleName FROM Schedules WHERE ScheduleID=@ScheduleId)
";

			Dictionary<string, object> parameters = new Dictionary<string, object>();
			parameters.Add("@FolderId ", folderId);
			parameters.Add("@ScheduleId", scheduleId);

			// Returning from inside the using still disposes the reader.
			using (VSDDDataReader reader = _accessor.Select(sqltext, parameters))
			{
				while (reader.Read())
				{
					// The first row is enough to answer; no column is read.
					return true;
				}
			}
			// Reached only when the query returns no rows.
			return false;
        }

        /// <summary>
        /// 作業名の所属フォルダ・ワークセンターを変更する
        /// </summary>
        /// <param name="scheduleId">スケジュールID</param>
        /// <param name="folderIdTo">変更先フォルダID</param>
        /// <param name="workCenterNoTo">変更先ワークセンター番号</param>
        /// <param name="workCenterNameTo">変更先ワークセンター名</param>
        /// <returns>影響を受けた行数</returns>
        public int UpdateFolderId(string scheduleId, string folderIdTo, string workCenterNoTo, string workCenterNameTo)
        {
            // Moves the schedule to another folder and work center in one statement. LastWriteTime
            // is not changed here.
            string sqltext =
            @"
UPDATE SCHEDULES SET 
    FolderID=@FolderId
    ,WorkCenterNo=@WorkCenterNo
    ,WorkCenterName=@WorkCenterName
WHERE ScheduleID=@ScheduleId
";

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@FolderId ", folderIdTo);
            parameters.Add("@WorkCenterNo ", workCenterNoTo);
            parameters.Add("@WorkCenterName ", workCenterNameTo);
            parameters.Add("@ScheduleId", scheduleId);

            // Returns the affected-row count, which is 0 when no schedule has scheduleId.
            return _accessor.Update(sqltext, parameters);
        }

		/// <summary>
		/// 作業名称の最終書込日時を変更する
		/// </summary>
		/// <param name="keys">スケジュールID、最終書込日時</param>
		/// <returns>影響を受けた行数</returns>
		public int UpdateLastWriteTime(Hashtable keys)
		{
			// Touches only LastWriteTime; keys must carry "@ScheduleId" and "@LastWriteTime" for
			// SqlMake to fill the quoted placeholders.
			string sqltext =
			@"
UPDATE SCHEDULES 
SET
	LastWriteTime='@LastWriteTime'
    WHERE ScheduleID='@ScheduleId';
";
			// SQL文内のパラメータを具体的な値に置き換える
			sqltext = Fenvilin.VSDD.CommandServer.Components.MDB.Common.DBHandlingUtil.SqlMake(sqltext, keys);
			// Returns the affected-row count; the text runs with no separate parameters.
			return _accessor.Update(sqltext);
		}
    }
}
