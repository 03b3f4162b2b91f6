/*
 * Builds SQL text for the SCHEDULEDATA table and runs it through the one SqlServerAccessor held in
 * _accessor, reading, inserting, updating and deleting rows, sometimes joined with SCHEDULES,
 * COMPONENTS, Attributes, TOOLSETUP and PROCESSINSTANCE. Values reach the SQL in one of three
 * ways: @tags filled by DBHandlingUtil.SqlMake from a Hashtable, string.Format slots (some passed
 * through EscapeQuote, some inserted as given), or a Dictionary handed to the accessor's parameter
 * overloads. Select-style methods return the accessor's open VSDDDataReader to the caller, while
 * the Is... checks read their reader inside using and return a bool. The accessor must be supplied
 * by the constructor or the Accessor property before any method runs.
 */
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Text;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling
{
    /// <summary>
    /// SQLServer スケジュールデータハンドリングクラス
    /// </summary>
    public class SqlServerScheduleData : IDbScheduleData, IDbHandling
    {
        /// <summary>
        /// amNC区分 3i
        /// </summary>
        private const int selsavikType3i=0;

        /// <summary>
        /// amnNC区分 VSDD
        /// </summary>
        private const int selsavikTypeV5=1;

        /// <summary>
        /// amnNC区分 3i,VSDD両方
        /// </summary>
        private const int selsavikTypeBoth=2;

        private const string type3i = "";
        /// <summary>
        /// Spliced into the first format slot of Search(conditions, selsavikType) when selsavikType
        /// is selsavikTypeV5, so it must start with AND; it keeps only rows whose component TYPE is
        /// one of the two listed values.
        /// </summary>
        private const string typeV5 = "AND C.TYPE IN ('SDD','SDD-B')";

        /// <summary>
        /// Shared by both LoadSddData overloads, whose text goes into the single {0} slot right
        /// after SD.SddScheduleOrder&lt;&gt;0, so a condition must begin with AND. A NULL
        /// SddScheduleOrder fails &lt;&gt;0 in SQL, so only rows with a non-zero order come back.
        /// Components in the recycle bin are dropped inside the C subquery, but because of the LEFT
        /// JOIN their data rows still appear with NULL component columns. PunchName and DieName
        /// come from the component attribute first and fall back to TOOLSETUP; the creation and
        /// write times do the reverse. Any literal brace added here would need doubling for
        /// string.Format.
        /// </summary>
        private const string QueryFormatSelectScheduleData = @"
SELECT
    S.ScheduleID
    ,S.FolderID
    ,S.ScheduleName
    ,S.WorkCenterNo
    ,S.WorkCenterName
    ,S.MachineName AS MachineNameSch
    ,S.SelsavikType
    ,S.Category
    ,S.Comment AS CommentSch
    ,S.TopDeliveryDate
    ,S.OperatingConditions AS OperatingConditionsSch
    ,S.StartTime AS StartTimeSch
    ,S.EndTime AS EndTimeSch
    ,S.CreationTime AS CreationTimeSch
    ,S.LastWriteTime AS LastWriteTimeSch
    ,SD.ScheduleDataID
    ,SD.ProgramID
    ,SD.ScheduleOrder
    ,SD.MachineName  AS MachineNameSchDt
    ,SD.LayoutName
    ,SD.ProductionNumber
    ,SD.LotGroupNumber
    ,SD.LotNumber
    ,SD.ProductionQuantity
    ,SD.DeliveryDate
    ,SD.ScheduledTime
    ,SD.ScheduledStartTime
    ,SD.ScheduledEndTime
    ,SD.OperatingConditions AS OperatingConditionsSchDt
    ,SD.StartTime AS StartTimeSchDt
    ,SD.EndTime AS EndTimeSchDt
    ,SD.NonDefectiveQuantity
    ,SD.DefectiveQuantity
    ,SD.CreationTime AS CreationTimeSchDt
    ,SD.LastWriteTime AS LastWriteTimeSchDt
    ,CASE WHEN(SD.SddScheduleOrder Is Null) THEN 0 ELSE SD.SddScheduleOrder END AS SddScheduleOrder
    ,CASE WHEN(SD.DataName Is Null) THEN '' ELSE SD.DataName END AS DataName
    ,C.ComponentID
    ,C.Name
    ,C.Type
    ,C.Comment AS CommentCmp
    ,C.Material
    ,C.Thickness
    ,C.MaterialName AS MaterialNameCmp
    ,TS.MaterialName AS MaterialNameTs
    ,CASE WHEN (C.PunchName Is Null) THEN TS.PunchName ELSE C.PunchName END AS PunchName
    ,CASE WHEN(C.DieName Is Null) THEN TS.DieName ELSE C.DieName END AS DieName
    ,C.OpenX
    ,C.OpenY
    ,C.CreationTime AS CreationTimeComponents
    ,TS.CreationTime AS CreationTimeToolSetup
    ,CASE WHEN(TS.CreationTime Is Null) THEN C.CreationTime ELSE TS.CreationTime END AS CreationTimeData
    ,C.LastWriteTime AS LastWriteTimeComponents
    ,TS.UpdateTime AS LastWriteTimeToolSetup
    ,CASE WHEN(TS.UpdateTime Is Null) THEN C.LastWriteTime ELSE TS.UpdateTime END AS LastWriteTimeData
    ,PI.ProcessID
    ,PI.InstanceName
    ,TS.ProgramName
FROM
    (
        (
            (
                SCHEDULEDATA SD LEFT JOIN
                (
                    SELECT
                        COMPONENTID
                        ,PARENTID
                        ,NAME
                        ,TYPE
                        ,COMMENT
                        ,(SELECT AttributeValue FROM Attributes WHERE ComponentID = OwnerID AND SchemaAttributeNo = 2 ) AS Material
                        ,(SELECT AttributeValue FROM Attributes WHERE ComponentID = OwnerID AND SchemaAttributeNo = 3 ) AS Thickness
                        ,(SELECT AttributeValue FROM Attributes WHERE ComponentID = OwnerID AND SchemaAttributeNo = 4 ) AS MaterialName
                        ,(SELECT AttributeValue FROM Attributes WHERE ComponentID = OwnerID AND SchemaAttributeNo = 5 ) AS OpenX
                        ,(SELECT AttributeValue FROM Attributes WHERE ComponentID = OwnerID AND SchemaAttributeNo = 6 ) AS OpenY
                        ,(SELECT AttributeValue FROM Attributes WHERE ComponentID = OwnerID AND SchemaAttributeNo = 17 ) AS PunchName
                        ,(SELECT AttributeValue FROM Attributes WHERE ComponentID = OwnerID AND SchemaAttributeNo = 18 ) AS DieName
                        ,CreationTime
                        ,LastWriteTime
                    FROM COMPONENTS 
					WHERE (RecycleBinFlg=0 OR RecycleBinFlg IS NULL)
                ) C
                ON
                (
                    SD.COMPONENTID=C.COMPONENTID
                )
            ) LEFT JOIN TOOLSETUP TS
            ON
            (
                SD.PROGRAMID=TS.PROGRAMID
            )        
        ) LEFT JOIN PROCESSINSTANCE PI
        ON
        (
        	TS.COMPONENTID=PI.COMPONENTID
        	AND TS.PROCESSID=PI.PROCESSID
        )
    ) LEFT JOIN SCHEDULES S
    ON
    (
        SD.SCHEDULEID=S.SCHEDULEID
    )
WHERE
	SD.SddScheduleOrder<>0
    {0}
ORDER BY
	S.ScheduleName
	,SD.ScheduleOrder
	,SD.SddScheduleOrder
";

        /// <summary>
        /// アクセサー（プロパティ）
        /// </summary>
        private Fenvilin.VSDD.CommandServer.MDB.Accessor.SqlServerAccessor _accessor=null;
        /// <summary>
        /// Exposes the accessor through the interface type, but the field stays typed as
        /// SqlServerAccessor.
        /// </summary>
        public Fenvilin.VSDD.CommandServer.MDB.Accessor.IDbAccessor Accessor
        {
            get { return _accessor; }
            // The explicit cast throws InvalidCastException for any IDbAccessor that is not a
            // SqlServerAccessor; null passes the cast and is stored.
            set { _accessor = (Fenvilin.VSDD.CommandServer.MDB.Accessor.SqlServerAccessor)value; }
        }

        /// <summary>
        /// 初期化。アクセスレイヤを指定する
        /// </summary>
        /// <param name="accessor">アクセスレイヤ</param>
        public SqlServerScheduleData(Fenvilin.VSDD.CommandServer.MDB.Accessor.SqlServerAccessor accessor)
        {
            // A null accessor is stored as is, and every later query then fails when it
            // dereferences _accessor.
            _accessor = accessor;
        }

        /// <summary>
        /// スケジュールデータの登録
        /// </summary>
        /// <param name="keys">A sequence of values, using @TAG as the parameter tags.</param>
        /// <returns>Number of inserted rows.</returns>
        public int Insert(Hashtable keys)
        {
            // Tags inside quotes become SQL string literals once filled; the unquoted ones
            // (ScheduleOrder, ProductionQuantity, OperatingConditions, both quantities,
            // SddScheduleOrder) must fill in as numeric SQL text. ScheduledStartTime,
            // ScheduledEndTime, StartTime and EndTime are not listed, so they take the table's
            // defaults; InsertToAllColumns is the variant that sets them.
            string sql = @"
INSERT INTO SCHEDULEDATA
(
ScheduleDataID, 
ScheduleID,
ComponentID,
ProgramID,
ScheduleOrder,
MachineName,
LayoutName,
ProductionNumber,
LotGroupNumber,
LotNumber,
ProductionQuantity,
DeliveryDate,
ScheduledTime,
OperatingConditions,
NonDefectiveQuantity,
DefectiveQuantity,
CreationTime,
LastWriteTime,
DataName,
SddScheduleOrder
)
VALUES
(
'@ScheduleDataID', 
'@ScheduleID',
'@ComponentID',
'@ProgramID',
@ScheduleOrder,
'@MachineName',
'@LayoutName',
'@ProductionNumber',
'@LotGroupNumber',
'@LotNumber',
@ProductionQuantity,
'@DeliveryDate',
'@ScheduledTime',
@OperatingConditions,
@NonDefectiveQuantity,
@DefectiveQuantity,
'@CreationTime',
'@LastWriteTime',
'@DataName',
@SddScheduleOrder
)
";
            // The keys are taken by DBHandlingUtil.SqlMake, and its returned text is what gets
            // executed, so each key must match a tag in the template, including the leading @.
            sql = Common.DBHandlingUtil.SqlMake(sql, keys);
            return _accessor.Insert(sql);
        }

        /// <summary>
        /// スケジュールデータの稼動状況のみ更新（SS1F)
        /// </summary>
        /// <param name="keys">A sequence of values, using @TAG as the parameter tags.</param>
        /// <returns></returns>
        public int UpdateProcessStatusStart(Hashtable keys)
        {
            // Checked first because the keys indexer is read below, and this method, unlike the
            // SqlMake-based ones, reads the keys itself.
            if (keys == null)
            {
                throw new ArgumentNullException("keys");
            }
            // Real parameters are used here, so the tags are left unquoted; this sets
            // OperatingConditions to 9 and writes StartTime, EndTime and LastWriteTime in one
            // statement.
            string sql = @"
UPDATE SCHEDULEDATA SET
    OperatingConditions = 9,
    StartTime = @StartTime,
    LastWriteTime = @LastWriteTime,
    EndTime = @EndTime
WHERE ScheduleDataID = @ScheduleDataID";

            // The dictionary keys must match the statement's tags exactly, @ included.
            var sqlParams = new Dictionary<string, object>();
            // A missing Hashtable key returns null instead of throwing, so an absent entry reaches
            // the accessor as a null value.
            sqlParams.Add("@StartTime", keys["@StartTime"]);
            sqlParams.Add("@LastWriteTime", keys["@LastWriteTime"]);
            sqlParams.Add("@EndTime", keys["@EndTime"]);
            sqlParams.Add("@ScheduleDataID", keys["@ScheduleDataID"]);

            // Goes through the accessor's parameterized Update overload rather than the text-only
            // one the sibling updates use.
            return _accessor.Update(sql, sqlParams);
        }

        /// <summary>
        /// スケジュールデータの稼動状況のみ更新（SS1Fの良品数・スクラップ数）
        /// </summary>
        /// <param name="keys">A sequence of values, using @TAG as the parameter tags.</param>
        /// <returns></returns>
        public int UpdateProcessStatusResult(Hashtable keys)
        {
            // Writes only the result counts and the end and write times; OperatingConditions is
            // left as it is. There is no null check, so keys goes straight to SqlMake.
            string sql = @"
UPDATE SCHEDULEDATA SET
    NonDefectiveQuantity=@NonDefectiveQuantity,
    DefectiveQuantity=@DefectiveQuantity,
    EndTime='@EndTime',
    LastWriteTime='@LastWriteTime'
WHERE ScheduleDataID = '@ScheduleDataID'";

            sql = Common.DBHandlingUtil.SqlMake(sql, keys);
            return _accessor.Update(sql);
        }

        
        /// <summary>
        /// スケジュールデータの稼動状況のみ更新（SS1L / SS2F)
        /// </summary>
        /// <param name="keys">A sequence of values, using @TAG as the parameter tags.</param>
        /// <returns></returns>
        public int UpdateProcessStatusEnd(Hashtable keys)
        {
            // Sets OperatingConditions to 0 and leaves EndTime untouched;
            // UpdateProcessStatusEndWithEndTime also writes EndTime.
            string sql = @"
UPDATE SCHEDULEDATA SET
    OperatingConditions = 0,
    LastWriteTime = '@LastWriteTime'
WHERE ScheduleDataID = '@ScheduleDataID'";

            sql = Common.DBHandlingUtil.SqlMake(sql, keys);
            return _accessor.Update(sql);
        }
        /// <summary>
        /// スケジュールデータの稼動状況のみ更新（SS1L / SS2F)
        /// EndTimeが未設定だったスケジュールデータの稼動状況を更新する場合、EndTimeの更新が必要
        /// </summary>
        /// <param name="keys">A sequence of values, using @TAG as the parameter tags.</param>
        /// <returns></returns>
        public int UpdateProcessStatusEndWithEndTime(Hashtable keys)
        {
            // Same as UpdateProcessStatusEnd but also stores EndTime; IsUpdateTargetEndTime
            // reports whether the row's EndTime is still NULL, the case this variant is for.
            string sql = @"
UPDATE SCHEDULEDATA SET
    OperatingConditions = 0,
    EndTime = '@EndTime',
    LastWriteTime = '@LastWriteTime'
WHERE ScheduleDataID = '@ScheduleDataID'";

            sql = Common.DBHandlingUtil.SqlMake(sql, keys);
            return _accessor.Update(sql);
        }

        
        /// <summary>
        /// 指定されたスケジュールの所属するスケジュールすべてが処理実績状態になり、
        /// DELETE可能であるかを返す。
        /// 見つからなかった場合はスケジュールIDがなんであっても、trueを返す。
        /// </summary>
        /// <param name="scheduleDataId">確認したいスケジュールに所属するスケジュールの１レコードのスケジュールID</param>
        /// <returns>スケジュールが見つかって、かつ未処理のものが見つかった場合はfalse、それ以外はtrue</returns>
        public bool IsFinishedScheduleDataOperation(string scheduleDataId)
        {
            // Starts at true, so when no row matches scheduleDataId the subquery yields no
            // schedule, COUNT is 0 and the method answers true.
            bool ret = true;

            // Counts every row in the same schedule as the given data row, the row itself
            // included, whose OperatingConditions is not 0, considering only rows with
            // SddScheduleOrder 0 or NULL. Example: sibling rows with conditions 0, 0 and 9, all
            // with SddScheduleOrder 0, give a count of 1, so the result is false. Rows whose
            // OperatingConditions is NULL are not counted, because NULL<>0 is not true.
            string sql = @"
SELECT COUNT(SCHEDULEDATAID)
FROM SCHEDULEDATA
WHERE SCHEDULEID IN 
(
    SELECT SCHEDULEID
    FROM  SCHEDULEDATA
    WHERE SCHEDULEDATAID='{0}'
)
AND OperatingConditions<>0
AND (SddScheduleOrder=0 OR SddScheduleOrder IS NULL)
";
            sql = String.Format(sql, EscapeQuote(scheduleDataId));
          
            // COUNT without GROUP BY always returns exactly one row, so the loop body runs once.
            using( VSDDDataReader reader = _accessor.Select(sql) )
            {
                while (reader.Read())
                {
                    object obj = reader.GetValue(0);
                    // COUNT yields an SQL int, which comes back boxed as Int32, so the unboxing
                    // cast matches the value's type.
                    if (0 < (Int32)obj)
                    {
                        ret = false;
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// 指定されたスケジュールの所属するスケジュールはを、
        /// 処理実績状態にして良い状態なのかを返す
        /// 指定されたスケジュールがなかった場合はスケジュールIDがなんであっても、trueを返す。
        /// </summary>
        /// <param name="scheduleId">指定されたスケジュールの所属するスケジュールはを、</param>
        /// <returns>処理実績状態にして良い状態なならtrue
        /// それ以外ならfalse
        /// 指定されたスケジュールがなかった場合はスケジュールIDがなんであっても、trueを返す。
        /// </returns>
        public bool IsChangeTargetScheduleConditionToFinish(string scheduleId)
        {
            // Returns the schedule row only when the schedule's own OperatingConditions is not 0
            // and none of its data rows has a non-zero OperatingConditions. Unlike the Is... count
            // checks, rows are not filtered by SddScheduleOrder here. An unknown scheduleId gives
            // no row, so the result is false.
            string sql = @"
SELECT
    SCHEDULEID
FROM
    SCHEDULES S
WHERE
    (
	    SELECT COUNT(SCHEDULEDATAID)
	    FROM SCHEDULEDATA SD
	    WHERE SD.SCHEDULEID=S.SCHEDULEID
		    AND SD.OPERATINGCONDITIONS<>0
    )=0
    AND S.OPERATINGCONDITIONS<>0
    AND S.SCHEDULEID='{0}'
";
            // scheduleId goes into the quotes as given; it is not passed through EscapeQuote.
            sql = String.Format(sql, scheduleId);

            using (VSDDDataReader reader = _accessor.Select(sql))
            {
                while (reader.Read())
                {
                    // Any row at all means the condition holds; returning from inside using still
                    // disposes the reader.
                    return true;
                }
            }
            return false;
        }

        
        /// <summary>
        /// schedule_idを指定して、スケジュールデータを取得
        /// </summary>
        /// <param name="scheduleId">schedule_id</param>
        /// <returns>an instance of data reader.</returns>
        public VSDDDataReader SelectInSchedule(string scheduleId)
        {
            // Both joins are LEFT, so a data row whose component or schedule row is missing still
            // comes back with NULLs in those columns. COMPONENTS is not filtered by RecycleBinFlg
            // here, unlike QueryFormatSelectScheduleData. Rows are ordered by ScheduleOrder.
            string sql = @"
SELECT
    C.COMPONENTID,
    C.NAME,
    C.TYPE,
    C.COMMENT,
    S.ScheduleDataID,
    S.ScheduleID,
    S.ProgramID,
    S.ScheduleOrder,
    S.MachineName,
    S.LayoutName,
    S.ProductionNumber,
    S.LotGroupNumber,
    S.LotNumber,
    S.ProductionQuantity,
    S.DeliveryDate,
    S.ScheduledTime,
    S.ScheduledStartTime,
    S.ScheduledEndTime,
    S.OperatingConditions,
    S.StartTime,
    S.EndTime,  
    S.NonDefectiveQuantity,
    S.DefectiveQuantity,
    S.CreationTime,
    S.LastWriteTime,
    S.DataName,
    S.SddScheduleOrder,
	SC.ScheduleName
FROM
	(
		SCHEDULEDATA S LEFT JOIN
		COMPONENTS C
		ON(
			S.COMPONENTID=C.COMPONENTID
		)
	) LEFT JOIN Schedules SC
	ON SC.ScheduleID=S.ScheduleID
WHERE
    S.SCHEDULEID='{0}'
ORDER BY
    S.ScheduleOrder ASC
";
            sql= string.Format(sql, EscapeQuote(scheduleId));
            // The reader is returned open; disposing it is left to the caller.
            return _accessor.Select(sql);
        }

        /// <summary>
        /// SSJ1F:SearchRequest要求の検索条件でスケジュール情報、スケジュールデータ情報、部品情報、工程情報を検索する。
        /// </summary>
        /// <param name="conditions">検索条件</param>
        /// <param name="selsavikType">amNC区分（0:3i,1:VSDD,2:両方(値として有効になることはない。））</param>
        /// <returns>部品情報</returns>
        public VSDDDataReader Search(IDictionary<string, string> conditions, int selsavikType)
        {
            // Thrown before any key lookups, since each block below reads conditions directly.
            if (conditions == null)
            {
                throw new ArgumentNullException("conditions");
            }

            // Gathers one AND clause per recognised key; the result fills the second slot {1} of
            // the query below. Keys that are not recognised are ignored.
            var sb = new StringBuilder();

            if (conditions.ContainsKey("ScheduleName"))
            {
                string condition = string.Empty;
                string val = conditions["ScheduleName"];
                // ワイルドカード変換
                val = val.Replace('*', '%');
                // Converts user wildcards to LIKE wildcards, so "AB*C?" becomes "AB%C_". A literal
                // % or _ in the input stays a wildcard, and quotes are doubled only after the
                // conversion.
                val = val.Replace('?', '_');
                condition = string.Format(" AND S.ScheduleName LIKE ('{0}') ", val.Replace("'", "''"));
                sb.AppendLine(condition);
            }

            if (conditions.ContainsKey("WorkCenterNo"))
            {
                string condition = string.Empty;
                string val = conditions["WorkCenterNo"];
                // Exact match, with the value quoted and escaped through EscapeQuote.
                condition = string.Format(" AND S.WorkCenterNo='{0}' ", EscapeQuote(val));
                sb.AppendLine(condition);
            }

            if (conditions.ContainsKey("OperatingConditions"))
            {
                string condition = string.Empty;
                string val = conditions["OperatingConditions"];
                // The value is compared as a quoted string against S.OperatingConditions, the
                // schedule's state and not the data row's.
                condition = string.Format(" AND S.OperatingConditions='{0}' ", EscapeQuote(val));
                sb.AppendLine(condition);
            }

            if (conditions.ContainsKey("PartsName"))
            {
                string condition = string.Empty;
                string val = conditions["PartsName"];
                // ワイルドカード変換
                val = val.Replace('*', '%');
                val = val.Replace('?', '_');
                // The only pattern sent as an N'' Unicode literal; the other LIKE clauses use
                // plain literals.
                condition = string.Format(" AND C.Name LIKE (N'{0}') ", val.Replace("'", "''"));
                sb.AppendLine(condition);
            }

            if (conditions.ContainsKey("LayoutName"))
            {
                string condition = string.Empty;
                string val = conditions["LayoutName"];
                // ワイルドカード変換
                val = val.Replace('*', '%');
                val = val.Replace('?', '_');
                condition = string.Format(" AND SD.LayoutName LIKE ('{0}') ", val.Replace("'", "''"));
                sb.AppendLine(condition);
            }

            if (conditions.ContainsKey("ProductionNumber"))
            {
                string condition = string.Empty;
                string val = conditions["ProductionNumber"];
                // ワイルドカード変換
                val = val.Replace('*', '%');
                val = val.Replace('?', '_');
                condition = string.Format(" AND SD.ProductionNumber LIKE ('{0}') ", val.Replace("'", "''"));
                sb.AppendLine(condition);
            }

            string conditionDeliveryDate = string.Empty;
            DateTime deliveryDate;
            // When the value does not parse as yyyy/MM/dd under the invariant culture, the
            // condition is dropped silently, with no error and no filter.
            if (conditions.ContainsKey("DeliveryDate") &&
                DateTime.TryParseExact(conditions["DeliveryDate"], "yyyy/MM/dd",
                    DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out deliveryDate))
            {
                // Covers the whole parsed day D as the half-open range D <= DeliveryDate < D+1
                // day. Each DateTime is written with the current culture's default format between
                // the quotes.
                conditionDeliveryDate = string.Format(" AND SD.DeliveryDate>='{0}' AND SD.DeliveryDate<'{1}' ", deliveryDate, deliveryDate.AddDays(1));
                sb.AppendLine(conditionDeliveryDate);
            }

            if (conditions.ContainsKey("DeliveryDateFrom"))
            {
                string condition = string.Empty;
                DateTime delDate;
                if (DateTime.TryParseExact(conditions["DeliveryDateFrom"], "yyyy/MM/dd",
                    DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out delDate))
                {
                    // From is inclusive and starts at midnight of the parsed day; an unparseable
                    // value adds no clause.
                    condition = string.Format(" AND SD.DeliveryDate>='{0}' ", delDate);
                    sb.AppendLine(condition);
                }
            }

            if (conditions.ContainsKey("DeliveryDateTo"))
            {
                string condition = string.Empty;
                DateTime delDate;
                if (DateTime.TryParseExact(conditions["DeliveryDateTo"], "yyyy/MM/dd",
                    DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out delDate))
                {
                    // Adding a day and using < makes the To date inclusive for every time on that
                    // day. All three date clauses can be present together, and they are ANDed.
                    condition = string.Format(" AND SD.DeliveryDate<'{0}' ", delDate.AddDays(1));
                    sb.AppendLine(condition);
                }
            }


            // Slot {0} takes the component-type filter and slot {1} takes the AND clauses from sb.
            // The NOT IN drops rows whose component's PARENTID is one of the FOLDERS listed in
            // FOLDERPATHS under NODEID '1f', other than '1f' itself. When that subquery returns
            // any rows, data rows with no component (PARENTID NULL) are dropped too, since NULL
            // NOT IN a non-empty list is not true. COMPONENTS is not filtered by RecycleBinFlg
            // here, and only rows whose OperatingConditions is not 0 are kept.
            string sql = @"
SELECT
    S.ScheduleID
    ,S.FolderID
    ,S.ScheduleName
    ,S.WorkCenterNo
    ,S.WorkCenterName
    ,S.MachineName AS MachineNameSch
    ,S.SelsavikType
    ,S.Category
    ,S.Comment AS CommentSch
    ,S.TopDeliveryDate
    ,S.OperatingConditions AS OperatingConditionsSch
    ,S.StartTime AS StartTimeSch
    ,S.EndTime AS EndTimeSch
    ,S.CreationTime AS CreationTimeSch
    ,S.LastWriteTime AS LastWriteTimeSch
    ,SD.ScheduleDataID
    ,SD.ProgramID
    ,SD.ScheduleOrder
    ,SD.MachineName  AS MachineNameSchDt
    ,SD.LayoutName
    ,SD.ProductionNumber
    ,SD.LotGroupNumber
    ,SD.LotNumber
    ,SD.ProductionQuantity
    ,SD.DeliveryDate
    ,SD.ScheduledTime
    ,SD.ScheduledStartTime
    ,SD.ScheduledEndTime
    ,SD.OperatingConditions AS OperatingConditionsSchDt
    ,SD.StartTime AS StartTimeSchDt
    ,SD.EndTime AS EndTimeSchDt
    ,SD.NonDefectiveQuantity
    ,SD.DefectiveQuantity
    ,SD.CreationTime AS CreationTimeSchDt
    ,SD.LastWriteTime AS LastWriteTimeSchDt
    ,CASE WHEN(SD.SddScheduleOrder Is Null) THEN 0 ELSE SD.SddScheduleOrder END AS SddScheduleOrder
    ,CASE WHEN(SD.DataName Is Null) THEN '' ELSE SD.DataName END AS DataName
    ,C.ComponentID
    ,C.Name
    ,C.Type
    ,C.Comment AS CommentCmp
    ,C.Material
    ,C.Thickness
    ,C.MaterialName AS MaterialNameCmp
    ,TS.MaterialName AS MaterialNameTs
    ,CASE WHEN (C.PunchName Is Null) THEN TS.PunchName ELSE C.PunchName END AS PunchName
    ,CASE WHEN(C.DieName Is Null) THEN TS.DieName ELSE C.DieName END AS DieName
    ,C.OpenX
    ,C.OpenY
    ,C.CreationTime AS CreationTimeComponents
    ,TS.CreationTime AS CreationTimeToolSetup
    ,CASE WHEN(TS.CreationTime Is Null) THEN C.CreationTime ELSE TS.CreationTime END AS CreationTimeData
    ,C.LastWriteTime AS LastWriteTimeComponents
    ,TS.UpdateTime AS LastWriteTimeToolSetup
    ,CASE WHEN(TS.UpdateTime Is Null) THEN C.LastWriteTime ELSE TS.UpdateTime END AS LastWriteTimeData
    ,PI.ProcessID
    ,PI.InstanceName
    ,TS.ProgramName
FROM
    (
        (
            (
                SCHEDULEDATA SD LEFT JOIN
                (
                    SELECT
                        COMPONENTID
                        ,PARENTID
                        ,NAME
                        ,TYPE
                        ,COMMENT
                        ,(SELECT AttributeValue FROM Attributes WHERE ComponentID = OwnerID AND SchemaAttributeNo = 2 ) AS Material
                        ,(SELECT AttributeValue FROM Attributes WHERE ComponentID = OwnerID AND SchemaAttributeNo = 3 ) AS Thickness
                        ,(SELECT AttributeValue FROM Attributes WHERE ComponentID = OwnerID AND SchemaAttributeNo = 4 ) AS MaterialName
                        ,(SELECT AttributeValue FROM Attributes WHERE ComponentID = OwnerID AND SchemaAttributeNo = 5 ) AS OpenX
                        ,(SELECT AttributeValue FROM Attributes WHERE ComponentID = OwnerID AND SchemaAttributeNo = 6 ) AS OpenY
                        ,(SELECT AttributeValue FROM Attributes WHERE ComponentID = OwnerID AND SchemaAttributeNo = 17 ) AS PunchName
                        ,(SELECT AttributeValue FROM Attributes WHERE ComponentID = OwnerID AND SchemaAttributeNo = 18 ) AS DieName
                        ,CreationTime
                        ,LastWriteTime
                    FROM COMPONENTS 
                ) C
                ON
                (
                    SD.COMPONENTID=C.COMPONENTID
                )
            ) LEFT JOIN TOOLSETUP TS
            ON
            (
                SD.PROGRAMID=TS.PROGRAMID
            )        
        ) LEFT JOIN PROCESSINSTANCE PI
        ON
        (
        	TS.COMPONENTID=PI.COMPONENTID
        	AND TS.PROCESSID=PI.PROCESSID
        )
    ) LEFT JOIN SCHEDULES S
    ON
    (
        SD.SCHEDULEID=S.SCHEDULEID
    )
WHERE
    C.PARENTID NOT IN
    (
        SELECT LEAFID
        FROM
            FOLDERPATHS FP,
            FOLDERS F
        WHERE FP.NODEID='1f'
            AND FP.LEAFID<>'1f'
            AND FP.LEAFID=F.FOLDERID
    )
    AND SD.OperatingConditions<>0
    {0}
    {1}
ORDER BY
    C.Name,
    C.ComponentID
";

            string where = sb.ToString();
            // selsavikType 0 adds type3i, 1 adds the C.TYPE filter, and any other value,
            // selsavikTypeBoth included, adds nothing and so matches every type.
            if (selsavikType == selsavikType3i)
            {
                sql = string.Format(sql,type3i, where);
            }
            else if (selsavikTypeV5 == selsavikType)
            {
                sql = string.Format(sql, typeV5, where);
            }
            else
            {
                sql = string.Format(sql, string.Empty, where);
            }

            return _accessor.Select(sql);
        }

        /// <summary>
        /// Removes the data rows of every schedule whose FOLDERID matches; the SCHEDULES rows
        /// themselves are left in place.
        /// </summary>
        public int DeleteInFolder(string folderId)
        {
            Hashtable keys = new Hashtable();
            keys.Clear();
            keys.Add("@FolderId", folderId);

            string sql = @"
DELETE FROM SCHEDULEDATA
WHERE SCHEDULEID IN (
	SELECT SCHEDULEID FROM SCHEDULES
	WHERE FOLDERID='@FolderId' 
)
";
            // SqlMake fills the quoted @FolderId tag from the one-entry table built above.
            sql = Common.DBHandlingUtil.SqlMake(sql, keys);
            return _accessor.Delete(sql);
        }

        /// <summary>
        /// ScheduleIdに該当するスケジュールデータをすべて削除する。
        /// </summary>
        /// <param name="scheduleId"></param>
        /// <returns></returns>
        public int DeleteInSchedule(string scheduleId)
        {
            // Deletes every data row of one schedule; the return value is whatever count the
            // accessor reports for the statement.
            Hashtable keys = new Hashtable();
            keys.Clear();
            keys.Add("@ScheduleId", scheduleId);

            string sql = @"
DELETE FROM SCHEDULEDATA
WHERE ScheduleID='@ScheduleId'
";
            sql = Common.DBHandlingUtil.SqlMake(sql, keys);
            return _accessor.Delete(sql);
        }

        /// <summary>
        /// Deletes a single data row by its ID through the same SqlMake path as the two methods
        /// above.
        /// </summary>
        public int Delete(string scheduleDataId)
        {
            Hashtable keys = new Hashtable();
            keys.Clear();
            keys.Add("@ScheduleDataId", scheduleDataId);

            string sql = @"
DELETE FROM SCHEDULEDATA
WHERE ScheduleDataID='@ScheduleDataId'
";
            sql = Common.DBHandlingUtil.SqlMake(sql, keys);
            return _accessor.Delete(sql);
        }


        /// <summary>
        /// ScheduleData_IDを指定して、スケジュールデータを取得
        /// </summary>
        /// <param name="scheduleDataId">ScheduleData_ID</param>
        /// <returns>an instance of data reader.</returns>
        public VSDDDataReader Select(string scheduleDataId)
        {
            // Returns the base columns only; DataName and SddScheduleOrder are not selected,
            // unlike SelectByScheduleId. An unknown ID gives an empty reader.
            string sql = @"
SELECT
	ScheduleDataID
	,ScheduleID
	,ComponentID
	,ProgramID
	,ScheduleOrder
	,MachineName
	,LayoutName
	,ProductionNumber
	,LotGroupNumber
	,LotNumber
	,ProductionQuantity
	,DeliveryDate
	,ScheduledTime
	,ScheduledStartTime
	,ScheduledEndTime
	,OperatingConditions
	,StartTime
	,EndTime
	,NonDefectiveQuantity
	,DefectiveQuantity
	,CreationTime
	,LastWriteTime
FROM SCHEDULEDATA
WHERE ScheduleDataID='{0}'
";
            sql = string.Format(sql, EscapeQuote(scheduleDataId));
            return _accessor.Select(sql);
        }

        /// <summary>
        /// SS2F時のEndTime更新一覧を取得する。
        /// </summary>
        /// <param name="scheduleDataId">スケジュールデータID</param>
        /// <returns>trueならEndTimeを更新すべき条件である。</returns>
        public bool IsUpdateTargetEndTime(string scheduleDataId)
        {
            // Matches only when the row exists and its EndTime is NULL, so both an unknown ID and
            // a row that already has an EndTime give false.
            string sql = @"
SELECT
	ScheduleDataID
FROM SCHEDULEDATA
WHERE ScheduleDataID='{0}'
    AND EndTime is NULL
";
            sql = string.Format(sql, EscapeQuote(scheduleDataId));
            using (VSDDDataReader reader = _accessor.Select(sql))
            {
                while (reader.Read())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// スケジュールにスケジュールデータが存在するかを確認
        /// </summary>
        /// <param name="scheduleId">スケジュールID</param>
        /// <returns>trueならスケジュールデータが存在する。</returns>
        public bool IsExistScheduleDataInSchedule(string scheduleId)
        {
            // Any single matching row is enough; the rows are not counted.
            string sql = @"
SELECT
	ScheduleDataID
FROM SCHEDULEDATA
WHERE ScheduleID='{0}'
";
            sql = string.Format(sql, EscapeQuote(scheduleId));
            using (VSDDDataReader reader = _accessor.Select(sql))
            {
                while (reader.Read())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// スケジュールデータが存在するかを確認
        /// </summary>
        /// <param name="scheduleDataId">スケジュールデータID</param>
        /// <returns>trueならスケジュールデータが存在する。</returns>
        public bool IsExistScheduleData(string scheduleDataId)
        {
            // Any matching row means the data row exists.
            string sql = @"
SELECT
	ScheduleDataID
FROM SCHEDULEDATA
WHERE ScheduleDataID='{0}'
";
            sql = string.Format(sql, EscapeQuote(scheduleDataId));
            using (VSDDDataReader reader = _accessor.Select(sql))
            {
                while (reader.Read())
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// 部品IDに該当するスケジュールの一覧を取得する
        /// </summary>
        /// <param name="componentIdIn"></param>
        /// <returns></returns>
        public VSDDDataReader SearchPartAssigned(string componentIdIn)
        {
            // componentIdIn is placed between the parentheses as is, so the caller must supply a
            // complete comma-separated list of quoted IDs, such as 'A','B'. An empty string
            // produces IN (), which SQL Server rejects as a syntax error.
            string sql = @"
SELECT
	ScheduleDataID
	,ScheduleID
	,ComponentID
	,ProgramID
	,ScheduleOrder
	,MachineName
	,LayoutName
	,ProductionNumber
	,LotGroupNumber
	,LotNumber
	,ProductionQuantity
	,DeliveryDate
	,ScheduledTime
	,ScheduledStartTime
	,ScheduledEndTime
	,OperatingConditions
	,StartTime
	,EndTime
	,NonDefectiveQuantity
	,DefectiveQuantity
	,CreationTime
	,LastWriteTime
FROM SCHEDULEDATA
WHERE ComponentID IN ({0})
";
            sql = string.Format(sql, componentIdIn);
            return _accessor.Select(sql);
        }

        /// <summary>
        /// SQL030:Select要求の検索条件でスケジュールを検索します。
        /// </summary>
        /// <param name="scheduleId">検索条件</param>
        /// <returns>部品情報のDataReader</returns>
        public VSDDDataReader SelectByScheduleId(string scheduleId)
        {
            // NULL DataName comes back as '' and NULL SddScheduleOrder as 0, so readers of these
            // two columns never see NULL.
            string sql = @"
SELECT
	ScheduleDataID
	,ScheduleID
	,ComponentID
	,ProgramID
	,ScheduleOrder
	,MachineName
	,LayoutName
	,ProductionNumber
	,LotGroupNumber
	,LotNumber
	,ProductionQuantity
	,DeliveryDate
	,ScheduledTime
	,ScheduledStartTime
	,ScheduledEndTime
	,OperatingConditions
	,StartTime
	,EndTime
	,NonDefectiveQuantity
	,DefectiveQuantity
	,CreationTime
	,LastWriteTime
    ,CASE WHEN DataName Is Null THEN '' ELSE DataName END AS DataName 
    ,CASE WHEN SddScheduleOrder Is Null THEN 0 ELSE SddScheduleOrder END AS SddScheduleOrder
FROM SCHEDULEDATA
WHERE ScheduleID='{0}'
ORDER BY ScheduleOrder ASC
";
            // scheduleId is formatted in without EscapeQuote.
            sql = string.Format(sql, scheduleId);
            return _accessor.Select(sql);
        }

        /// <summary>
        /// SQL034:スケジュール表示順更新要求によるスケジュールデータ情報のスケジュール表示順序を更新する情報をDBに登録する。
        /// </summary>
        /// <param name="keys">A sequence of values, using @TAG as the parameter tags.</param>
        /// <returns></returns>
        public int UpdateScheduleOrder(Hashtable keys)
        {
            // Writes only ScheduleOrder and LastWriteTime; @ScheduleOrder is unquoted, so it must
            // fill in as a number.
            string sql = @"
UPDATE SCHEDULEDATA SET
    ScheduleOrder = @ScheduleOrder,
    LastWriteTime = '@LastWriteTime'
WHERE ScheduleDataID = '@ScheduleDataID'";

            sql = Common.DBHandlingUtil.SqlMake(sql, keys);
            return _accessor.Update(sql);
        }

        /// <summary>
        /// Takes the same raw, pre-quoted IN list as SearchPartAssigned and fails in the same way
        /// when the list is empty.
        /// </summary>
        public int DeleteByComponentIds(string componentIdIn)
        {
            string sql = @"
DELETE FROM SCHEDULEDATA
WHERE ComponentID IN ({0})
";
            sql = string.Format(sql, componentIdIn);
            return _accessor.Delete(sql);
        }

        /// <summary>
        /// 指定されたスケジュールの所属するスケジュールすべてが未処理スケジュール状態になり、
        /// DELETE可能であるかを返す。
        /// 見つからなかった場合はスケジュールIDがなんであっても、trueを返す。
        /// </summary>
        /// <param name="scheduleDataId">確認したいスケジュールに所属するスケジュールの１レコードのスケジュールID</param>
        /// <returns>スケジュールが見つかって、かつ処理実績状態のものが見つかった場合はfalse、それ以外はtrue</returns>
        public bool IsNotStarScheduleDataOperation(string scheduleDataId)
        {
            // Starts at true, so an unknown scheduleDataId yields COUNT 0 and true.
            bool ret = true;

            // Counts rows in the same schedule whose OperatingConditions is not 99, without any
            // SddScheduleOrder filter. Example: conditions 99 and 99 give 0, so the result is
            // true; 99 and 0 give 1, so the result is false.
            string sql = @"
SELECT COUNT(SCHEDULEDATAID)
FROM SCHEDULEDATA
WHERE SCHEDULEID IN 
(
    SELECT SCHEDULEID
    FROM  SCHEDULEDATA
    WHERE SCHEDULEDATAID='{0}'
)
AND OperatingConditions<>99
";
            sql = String.Format(sql, EscapeQuote(scheduleDataId));

            using (VSDDDataReader reader = _accessor.Select(sql))
            {
                while (reader.Read())
                {
                    object obj = reader.GetValue(0);
                    if (0 < (Int32)obj)
                    {
                        ret = false;
                        break;
                    }
                }
            }
            return ret;
        }
        
        /// <summary>
        /// 指定したスケジュールの所属するスケジュールデータはすべて、
        /// 処理実績状態でない場合trueを返すメソッド
        /// 指定したスケジュールに１つもスケジュールデータがない場合はtrue
        /// </summary>
        /// <param name="scheduleId">スケジュールID</param>
        /// <returns></returns>
        public bool IsNotStarScheduleDataOperationByScheduleId(string scheduleId)
        {
            bool ret = true;

            // Same test as IsNotStarScheduleDataOperation, but keyed by schedule ID and limited to
            // rows with SddScheduleOrder 0 or NULL, so rows with a non-zero SddScheduleOrder never
            // make it false. A schedule with no rows gives true.
            string sql = @"
SELECT COUNT(SCHEDULEDATAID)
FROM SCHEDULEDATA
WHERE SCHEDULEID='{0}'
AND OperatingConditions<>99
AND (SddScheduleOrder=0 OR SddScheduleOrder IS NULL)
";
            sql = String.Format(sql, scheduleId);

            using (VSDDDataReader reader = _accessor.Select(sql))
            {
                while (reader.Read())
                {
                    object obj = reader.GetValue(0);
                    if (0 < (Int32)obj)
                    {
                        ret = false;
                        break;
                    }
                }
            }
            return ret;
        }
         
        /// <summary>
        /// 指定したスケジュールデータIDを持つスケジュールデータの所属するスケジュールはすべて、
        /// 処理実績状態でない場合trueを返すメソッド
        /// 指定したスケジュールデータIDがない場合はtrue
        /// </summary>
        /// <param name="scheduleId">スケジュールデータID</param>
        /// <returns>SCHEDULEIDに関わらず、スケジュールIDのSCHEDULEDATAの処理状態がすべて処理実績状態ではない場合true</returns>
        public bool IsFinishedScheduleDataOperationByScheduleId(string scheduleId)
        {
            bool ret = true;

            // Works like IsFinishedScheduleDataOperation, but takes the schedule ID directly
            // instead of looking it up from one of the schedule's data rows.
            string sql = @"
SELECT COUNT(SCHEDULEDATAID)
FROM SCHEDULEDATA
WHERE SCHEDULEID='{0}'
AND OperatingConditions<>0
AND (SddScheduleOrder=0 OR SddScheduleOrder IS NULL)
";
            sql = String.Format(sql, scheduleId);

            using (VSDDDataReader reader = _accessor.Select(sql))
            {
                while (reader.Read())
                {
                    object obj = reader.GetValue(0);
                    if (0 < (Int32)obj)
                    {
                        ret = false;
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// 指定されたスケジュールIDを検索し、それに関連づけられるスケジュールデータの処理開始日時と、最後の処理終了時刻を返す。
        /// 指定されたスケジュールデータIDが見つからない場合は、戻り値がなしのDataReaderとなる。
        /// </summary>
        /// <param name="scheduleId"></param>
        /// <returns>処理開始日時と、最後の処理終了時刻</returns>
        public VSDDDataReader SelectFinishedTime(string scheduleId)
        {
            // Without GROUP BY, the aggregate returns one row even when nothing matches, and then
            // both STime and ETime are NULL. MIN and MAX skip NULLs, so a row without an EndTime
            // does not affect ETime unless every row lacks one.
            string sql = @"
SELECT
	MIN(STARTTIME) AS STime ,
	MAX(ENDTIME) AS ETime
FROM
	SCHEDULEDATA
WHERE
	SCHEDULEID='{0}'
";
            sql = string.Format(sql, scheduleId);
            return _accessor.Select(sql);
        }

        /// <summary>
        /// ScheduleData 情報のすべての行を登録する。
        /// </summary>
        /// <param name="keys">A sequence of values, using @TAG as the parameter tags.</param>
        /// <returns>Number of inserted rows.</returns>
        public int InsertToAllColumns(Dictionary<string, object> keys)
        {
            // Every column is a real parameter, so keys must carry a value for each @ name, with
            // the @ included.
            string sql = @"
INSERT INTO SCHEDULEDATA
(
ScheduleDataID, 
ScheduleID,
ComponentID,
ProgramID,
ScheduleOrder,
MachineName,
LayoutName,
ProductionNumber,
LotGroupNumber,
LotNumber,
ProductionQuantity,
DeliveryDate,
ScheduledTime,
ScheduledStartTime,
ScheduledEndTime,
OperatingConditions,
StartTime,
EndTime,
NonDefectiveQuantity,
DefectiveQuantity,
CreationTime,
LastWriteTime,
DataName,
SddScheduleOrder
)
VALUES
(
@ScheduleDataID, 
@ScheduleID,
@ComponentID,
@ProgramID,
@ScheduleOrder,
@MachineName,
@LayoutName,
@ProductionNumber,
@LotGroupNumber,
@LotNumber,
@ProductionQuantity,
@DeliveryDate,
@ScheduledTime,
@ScheduledStartTime,
@ScheduledEndTime,
@OperatingConditions,
@StartTime,
@EndTime,
@NonDefectiveQuantity,
@DefectiveQuantity,
@CreationTime,
@LastWriteTime,
@DataName,
@SddScheduleOrder
)
";
            // Uses the accessor's Dictionary overload, so no SqlMake substitution takes place
            // here.
            return _accessor.Insert(sql, keys);
        }

        /// <summary>
        /// スケジュールデータの生産数・納期のみ更新（SSJ3F）
        /// </summary>
        /// <param name="keys">更新に使うパラメータ。ProductionQuantityまたはDeliveryDateの指定がなければそのテーブルカラムの更新はされない。</param>
        /// <returns></returns>
        public int UpdateQuantityAndDeliveryDate(Hashtable keys)
        {
            // Checked first because keys.Contains is called before SqlMake ever sees the table.
            if (keys == null)
            {
                throw new ArgumentNullException("keys");
            }

            // Each optional assignment ends with a comma, and LastWriteTime is always appended
            // last, so the SET list stays valid whether zero, one or both optional columns are
            // present.
            StringBuilder sb = new StringBuilder();
            sb.Append(@"
UPDATE SCHEDULEDATA SET");

            // Contains checks only that the key is present, so a key holding null still adds the
            // column to the SET list.
            if (keys.Contains("@ProductionQuantity"))
            {
                sb.Append(@"
    ProductionQuantity = @ProductionQuantity,");
            }

            if (keys.Contains("@DeliveryDate"))
            {
                sb.Append(@"
    DeliveryDate = '@DeliveryDate',");
            }

            sb.Append(@"
    LastWriteTime = '@LastWriteTime'
WHERE ScheduleDataID = '@ScheduleDataID'");

            string sql = sb.ToString();

            sql = Fenvilin.VSDD.CommandServer.Components.MDB.Common.DBHandlingUtil.SqlMake(sql, keys);
            return _accessor.Update(sql);
        }

        /// <summary>
        /// セクションレイアウト名称から関連スケジュール名称を取得（SDJ1L時にメインフレームに送信するため）
        /// DataNameがNULLだった場合は、DataNameは空文字
        /// </summary>
        /// <param name="scheduleDataId"></param>
        /// <returns></returns>
        public VSDDDataReader SelectSchedule(string scheduleDataId)
        {
            // The LEFT JOIN keeps the data row even when its schedule is missing, and ScheduleID
            // and ScheduleName then come back NULL. An unknown scheduleDataId gives no rows. NULL
            // SddScheduleOrder is returned as 0.
            string sql = @"
SELECT
	SH.ScheduleID
    ,ScheduleName
    , CASE WHEN DataName Is Null THEN '' ELSE DataName END DataName 
    , CASE WHEN SddScheduleOrder Is Null THEN 0 ELSE SddScheduleOrder END SddScheduleOrder 
FROM ScheduleData SHD 
    LEFT JOIN Schedules SH
	ON SHD.ScheduleID=SH.ScheduleID
WHERE
    SHD.ScheduleDataID='{0}'
";
            sql = string.Format(sql, EscapeQuote(scheduleDataId));
            return _accessor.Select(sql);
        }

        /// <summary>
        /// SearchWorkingScheduleData要求の検索条件でスケジュール
        /// </summary>
        /// <param name="scheduleName">検索条件</param>
        /// <param name="sddOrder">SDD図番順</param>
        /// <returns>部品情報のDataReader</returns>
        public VSDDDataReader Search(string scheduleName, string sddOrder)
        {
            // Uses the same joins and columns as QueryFormatSelectScheduleData, but requires an
            // exact ScheduleName, a matching SddScheduleOrder compared as quoted text, and an
            // OperatingConditions that is not 0. Rows are ordered by component name and ID.
            string sql = @"
SELECT
    S.ScheduleID
    ,S.FolderID
    ,S.ScheduleName
    ,S.WorkCenterNo
    ,S.WorkCenterName
    ,S.MachineName AS MachineNameSch
    ,S.SelsavikType
    ,S.Category
    ,S.Comment AS CommentSch
    ,S.TopDeliveryDate
    ,S.OperatingConditions AS OperatingConditionsSch
    ,S.StartTime AS StartTimeSch
    ,S.EndTime AS EndTimeSch
    ,S.CreationTime AS CreationTimeSch
    ,S.LastWriteTime AS LastWriteTimeSch
    ,SD.ScheduleDataID
    ,SD.ProgramID
    ,SD.ScheduleOrder
    ,SD.MachineName  AS MachineNameSchDt
    ,SD.LayoutName
    ,SD.ProductionNumber
    ,SD.LotGroupNumber
    ,SD.LotNumber
    ,SD.ProductionQuantity
    ,SD.DeliveryDate
    ,SD.ScheduledTime
    ,SD.ScheduledStartTime
    ,SD.ScheduledEndTime
    ,SD.OperatingConditions AS OperatingConditionsSchDt
    ,SD.StartTime AS StartTimeSchDt
    ,SD.EndTime AS EndTimeSchDt
    ,SD.NonDefectiveQuantity
    ,SD.DefectiveQuantity
    ,SD.CreationTime AS CreationTimeSchDt
    ,SD.LastWriteTime AS LastWriteTimeSchDt
    ,CASE WHEN(SD.SddScheduleOrder Is Null) THEN 0 ELSE SD.SddScheduleOrder END AS SddScheduleOrder
    ,CASE WHEN(SD.DataName Is Null) THEN '' ELSE SD.DataName END AS DataName
    ,C.ComponentID
    ,C.Name
    ,C.Type
    ,C.Comment AS CommentCmp
    ,C.Material
    ,C.Thickness
    ,C.MaterialName AS MaterialNameCmp
    ,TS.MaterialName AS MaterialNameTs
    ,CASE WHEN (C.PunchName Is Null) THEN TS.PunchName ELSE C.PunchName END AS PunchName
    ,CASE WHEN(C.DieName Is Null) THEN TS.DieName ELSE C.DieName END AS DieName
    ,C.OpenX
    ,C.OpenY
    ,C.CreationTime AS CreationTimeComponents
    ,TS.CreationTime AS CreationTimeToolSetup
    ,CASE WHEN(TS.CreationTime Is Null) THEN C.CreationTime ELSE TS.CreationTime END AS CreationTimeData
    ,C.LastWriteTime AS LastWriteTimeComponents
    ,TS.UpdateTime AS LastWriteTimeToolSetup
    ,CASE WHEN(TS.UpdateTime Is Null) THEN C.LastWriteTime ELSE TS.UpdateTime END AS LastWriteTimeData
    ,PI.ProcessID
    ,PI.InstanceName
    ,TS.ProgramName
FROM
    (
        (
            (
                SCHEDULEDATA SD LEFT JOIN
                (
                    SELECT
                        COMPONENTID
                        ,PARENTID
                        ,NAME
                        ,TYPE
                        ,COMMENT
                        ,(SELECT AttributeValue FROM Attributes WHERE ComponentID = OwnerID AND SchemaAttributeNo = 2 ) AS Material
                        ,(SELECT AttributeValue FROM Attributes WHERE ComponentID = OwnerID AND SchemaAttributeNo = 3 ) AS Thickness
                        ,(SELECT AttributeValue FROM Attributes WHERE ComponentID = OwnerID AND SchemaAttributeNo = 4 ) AS MaterialName
                        ,(SELECT AttributeValue FROM Attributes WHERE ComponentID = OwnerID AND SchemaAttributeNo = 5 ) AS OpenX
                        ,(SELECT AttributeValue FROM Attributes WHERE ComponentID = OwnerID AND SchemaAttributeNo = 6 ) AS OpenY
                        ,(SELECT AttributeValue FROM Attributes WHERE ComponentID = OwnerID AND SchemaAttributeNo = 17 ) AS PunchName
                        ,(SELECT AttributeValue FROM Attributes WHERE ComponentID = OwnerID AND SchemaAttributeNo = 18 ) AS DieName
                        ,CreationTime
                        ,LastWriteTime
                    FROM COMPONENTS 
					WHERE (RecycleBinFlg=0 OR RecycleBinFlg IS NULL)
                ) C
                ON
                (
                    SD.COMPONENTID=C.COMPONENTID
                )
            ) LEFT JOIN TOOLSETUP TS
            ON
            (
                SD.PROGRAMID=TS.PROGRAMID
            )        
        ) LEFT JOIN PROCESSINSTANCE PI
        ON
        (
        	TS.COMPONENTID=PI.COMPONENTID
        	AND TS.PROCESSID=PI.PROCESSID
        )
    ) LEFT JOIN SCHEDULES S
    ON
    (
        SD.SCHEDULEID=S.SCHEDULEID
    )
WHERE
	SD.OperatingConditions<>0
     AND S.ScheduleName='{0}' 
	 AND SD.SddScheduleOrder='{1}'
ORDER BY
    C.Name,
    C.ComponentID
";
            // The quotes in scheduleName are doubled inline, which does the same as EscapeQuote. A
            // null name or order is rendered as an empty string by string.Format, so the query
            // then compares with ''.
            sql = string.Format(sql, scheduleName == null ? null : scheduleName.Replace("'", "''"), EscapeQuote(sddOrder));
            return _accessor.Select(sql);
        }

        /// <summary>
        /// スケジュールデータの実行順序を更新（SDJ2F）
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public int UpdateSddScheduleOrder(Hashtable keys)
        {
            // Only the SDD order and LastWriteTime change; @SddScheduleOrder is unquoted and must
            // fill in as a number.
            string sql = @"
UPDATE SCHEDULEDATA SET
    SddScheduleOrder = @SddScheduleOrder,
    LastWriteTime = '@LastWriteTime'
WHERE ScheduleDataID = '@ScheduleDataID'";

            sql = Common.DBHandlingUtil.SqlMake(sql, keys);
            return _accessor.Update(sql);
        }

        /// <summary>
        /// スケジュール内に、vsdd対応部品が一つ以上格納されているスケジュールを抽出
        /// </summary>
        /// <param name="scheduleIdIn">スケジュールID(AND一致)※これを空にするとすべてのスケジュールが対象になる。</param>
        /// <returns></returns>
        public VSDDDataReader SelectExistVsddData(string scheduleIdIn)
        {
            // Returns one row per listed schedule that has at least one data row with
            // SddScheduleOrder 0 or NULL, together with that count; schedules with none are
            // missing from the result. scheduleIdIn goes in raw and must be a non-empty list of
            // quoted IDs, because an empty string yields IN ().
            string sql = string.Format(@"
SELECT 
	ScheduleID, COUNT(ScheduleID) Cnt
FROM
	ScheduleData SD
WHERE
	(SD.SddScheduleOrder IS NULL OR SD.SddScheduleOrder=0)
	AND ScheduleID IN ({0})
GROUP BY ScheduleID
", scheduleIdIn);
            return _accessor.Select(sql);
        }

        public VSDDDataReader LoadSddData()
        {
            // The empty string leaves the WHERE clause at SD.SddScheduleOrder<>0 alone.
            string sql = string.Format(QueryFormatSelectScheduleData, string.Empty);
            return _accessor.Select(sql);
        }

        public VSDDDataReader LoadSddData(string conditions)
        {
            // conditions is placed in the query unchanged and must start with AND to follow the
            // fixed clause; its own braces are safe because it is a format argument, not the
            // format string.
            string sql = string.Format(QueryFormatSelectScheduleData, conditions);
            return _accessor.Select(sql);
        }

        /// <summary>
        /// Checked before the call because the accessor receives the dictionary directly.
        /// </summary>
        public int UpdataSddResult(Dictionary<string, object> parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }
            // Writes the result fields and resets SddScheduleOrder to 0. That removes the row from
            // LoadSddData's result, which needs a non-zero order, and puts it among the rows the
            // Is... checks and SelectScheduleResult count. LastWriteTime is not touched.
            string sql = @"
UPDATE SCHEDULEDATA SET
    OperatingConditions = @OperatingConditions,
    StartTime = @StartTime,
    EndTime=@EndTime,
    NonDefectiveQuantity=@NonDefectiveQuantity,
    DefectiveQuantity=@DefectiveQuantity,
    SddScheduleOrder=0,
    ProductionQuantity = @ProductionQuantity,
    DeliveryDate = @DeliveryDate
WHERE
	ScheduleDataID = @ScheduleDataID
";
            return _accessor.Update(sql, parameters);
        }

        public VSDDDataReader SelectScheduleResult(string scheduleIdIn)
        {
            // Thrown for null only; an empty string still produces IN (), which SQL Server
            // rejects.
            if (scheduleIdIn == null)
            {
                throw new ArgumentNullException("scheduleIdIn");
            }

            // Aggregates each listed schedule over its rows with SddScheduleOrder 0 or NULL:
            // earliest delivery and start, latest end, and the lowest and highest
            // OperatingConditions. Equal min and max mean every counted row shares one state; for
            // conditions 0 and 9, min is 0 and max is 9.
            string sql = string.Format(@"
SELECT
    ScheduleID,
    MIN(sd.DeliveryDate) as DeliveryDate,
    MIN(sd.StartTime) as StartTime,
    MAX(sd.EndTime) as EndTime,
    MIN(SD.OperatingConditions) as OperatingConditionsMin,
    MAX(SD.OperatingConditions) as OperatingConditionsMax
FROM ScheduleData SD
WHERE
	(SD.SddScheduleOrder IS NULL OR SD.SddScheduleOrder=0)
	AND ScheduleID IN ({0})
GROUP BY ScheduleID
", scheduleIdIn);
            return _accessor.Select(sql);
        }

        public VSDDDataReader SelectScheduleDataOnlySddPart()
        {
            // Picks rows with no component, where ComponentID is NULL or an empty string, ordered
            // so that each schedule's rows are grouped by ScheduleOrder.
            string sql = @"
SELECT
    *
FROM
    ScheduleData
WHERE
	ComponentID IS NULL OR ComponentID=''
ORDER BY
	 ScheduleID, ScheduleOrder    
";


            return _accessor.Select(sql);
        }

        /// <summary>
        /// 指定したScheduleDataIDを一致で削除
        /// </summary>
        /// <param name="scheduleDataIdIn">削除条件</param>
        /// <returns></returns>
        public int DeleteIn(string scheduleDataIdIn)
        {
            // scheduleDataIdIn is a raw, pre-quoted comma list, as with the other IN-list methods.
            string sql = string.Format(@"
DELETE FROM SCHEDULEDATA
WHERE ScheduleDataID IN ({0})
", scheduleDataIdIn);
            return _accessor.Delete(sql);
        }

        /// <summary>
        /// すべてのスケジュールデータのSddScheduleOrderを0にクリアする。
        /// </summary>
        /// <returns></returns>
        public int UpdateUnlinkSdd()
        {
            // With no WHERE clause this touches every row in the table, and LastWriteTime is left
            // unchanged.
            string sql = @"
UPDATE SCHEDULEDATA 
SET SddScheduleOrder=0 
";
            return _accessor.Update(sql);
        }

        public int UpdateOrderNo(string scheduleDataId, int orderNoVsddAft, int orderNoSddAft)
        {
            string sql = @"
UPDATE ScheduleData
SET ScheduleOrder=@OrderNoVsddAft,  SddScheduleOrder=@OrderNoSddAft
WHERE ScheduleDataID=@ScheduleDataID
";
            // Both orders are written in one statement, so the ScheduleOrder and SddScheduleOrder
            // values can never be stored apart from each other.
            var sqlParams = new Dictionary<string, object>{
                {"@OrderNoVsddAft",orderNoVsddAft},
                {"@OrderNoSddAft",orderNoSddAft},
                {"@ScheduleDataID",scheduleDataId}
            };

            return _accessor.Update(sql,sqlParams);
        }

        /// <summary>
        /// Doubles single quotes so a value stays inside its SQL literal, turning ab'c into ab''c.
        /// Null is returned as null, which string.Format then renders as an empty string.
        /// </summary>
        private static string EscapeQuote(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

    }
}
