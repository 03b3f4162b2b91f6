/*
 * Reads and writes rows of the SCHEDULEDATA table in an Access database, often joined with
 * schedules, components, tool setups and process instances. Every method builds one SQL string and
 * passes it to the shared MdbAccessor, which is set by the constructor or the Accessor property
 * and must be set before any call. Insert and update methods fill @-named tokens through
 * DBHandlingUtil.SqlMake, declare PARAMETERS and pass a dictionary, or format values straight into
 * the text. The Is... checks read only the first row of a count or lookup. Rows with a nonzero
 * SddScheduleOrder are the ones LoadSddData returns, and UpdataSddResult and UpdateUnlinkSdd set
 * that column back to 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Text;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.MdbHandling
{
    /// <summary>
    /// MDBから予定データ(ScheduleData)のデータ取得、更新を行うクラス
    /// </summary>
    public class MdbScheduleData : IDbScheduleData, IDbHandling
    {
        /// <summary>
        /// Values that Search compares its selsavikType argument with: 0 selects the type3i
        /// fragment, 1 selects the typeV5 fragment, and any other value adds no type fragment.
        /// </summary>
        private const int selsavikType3i = 0;
        private const int selsavikTypeV5 = 1;
        private const int selsavikTypeBoth = 2;

        // マシン稼動実績情報の検索条件用
        private const string type3i = "";
        /// <summary>
        /// Limits Search to components whose TYPE is one of the two listed values; because it tests
        /// C.TYPE, schedule data rows with no joined component are dropped as well, since a NULL
        /// TYPE never satisfies IN.
        /// </summary>
        private const string typeV5 = "AND C.TYPE IN ('SDD','SDD-B')";

        /// <summary>
        /// 予定データ検索クエリ文字列。
        /// {0}は抽出条件。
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
	,IIF((SD.SddScheduleOrder Is Null), 0, SD.SddScheduleOrder) AS SddScheduleOrder
	,IIF((SD.DataName Is Null), '', SD.DataName) AS DataName
    ,C.ComponentID
    ,C.Name
    ,C.Type
    ,C.Comment AS CommentCmp
    ,C.Material
    ,C.Thickness
    ,C.MaterialName AS MaterialNameCmp
    ,TS.MaterialName AS MaterialNameTs
    ,IIF((C.PunchName Is Null), TS.PunchName, C.PunchName) AS PunchName
    ,IIF((C.DieName Is Null), TS.DieName, C.DieName) AS DieName
    ,C.OpenX
    ,C.OpenY
    ,C.CreationTime AS CreationTimeComponents
    ,TS.CreationTime AS CreationTimeToolSetup
    ,IIF((TS.CreationTime Is Null), C.CreationTime, TS.CreationTime) AS CreationTimeData
    ,C.LastWriteTime AS LastWriteTimeComponents
    ,TS.UpdateTime AS LastWriteTimeToolSetup
    ,IIF((TS.UpdateTime Is Null), C.LastWriteTime, TS.UpdateTime) AS LastWriteTimeData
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
        /// データベースアクセスクラス
        /// </summary>
        private MdbAccessor _accessor;

        /// <summary>
        /// データベースアクセスクラスのプロパティ
        /// </summary>
        public IDbAccessor Accessor
        {
            // The setter casts to MdbAccessor, so assigning any other IDbAccessor implementation
            // throws InvalidCastException here rather than at the first query.
            set { this._accessor = (MdbAccessor)value; }
            get { return this._accessor; }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="accessor">データベースアクセスクラス</param>
        public MdbScheduleData(MdbAccessor accessor)
        {
            // Every method in the class runs its SQL through this one accessor, so all of them
            // share its connection handling.
            this._accessor = accessor;
        }

        /// <summary>
        /// レコードを挿入する
        /// </summary>
        /// <param name="keys">挿入する列名と値のコレクション</param>
        /// <returns>影響を受けたレコード数を返す</returns>
        public int Insert(Hashtable keys)
        {

            // Sets 20 columns; ScheduledStartTime, ScheduledEndTime, StartTime and EndTime are
            // left out and get whatever the table gives omitted columns. Tokens for text and date
            // columns are wrapped in single quotes in the template, while the numeric ones
            // (ScheduleOrder, ProductionQuantity, OperatingConditions, the quantities,
            // SddScheduleOrder) are bare, so their values go into the statement as written.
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

            // keys must hold an entry for each @-named token; the statement returned by SqlMake is
            // the one that runs.
            sql = DBHandlingUtil.SqlMake(sql, keys);

            // Returns the accessor's count of affected rows, so 1 for a successful insert of this
            // single row.
            return this._accessor.Insert(sql);
        }

        /// <summary>
        /// 予定稼動実績テーブルの更新（工程の開始時）
        /// </summary>
        /// <param name="Keys">挿入する列名と値のコレクション</param>
        /// <returns>影響を受けたレコード数を返す</returns>
        public int UpdateProcessStatusStart(Hashtable keys)
        {
            if (keys == null)
            {
                // The dictionary below reads keys directly, so a null table is rejected before any
                // SQL is built.
                throw new ArgumentNullException("keys");
            }

            // Uses declared Access parameters instead of text substitution; OperatingConditions is
            // set to the fixed value 9, and p1 to p4 are typed DateTime, DateTime, DateTime and
            // Text.
            string sql = @"
PARAMETERS p1 DateTime,p2 DateTime,p3 DateTime,p4 Text;
UPDATE SCHEDULEDATA SET
    OperatingConditions = 9,
    StartTime = p1,
    LastWriteTime = p2,
    EndTime = p3
WHERE ScheduleDataID = p4";

            // Entries are listed in the order p1 to p4 so that each value lines up with its
            // declared type. A key missing from the Hashtable yields null, since the Hashtable
            // indexer returns null for absent keys.
            var parameters = new Dictionary<string, object>()
            {
                { "@StartTime", keys["@StartTime"] },
                { "@LastWriteTime", keys["@LastWriteTime"] },
                { "@EndTime", keys["@EndTime"] },
                { "@ScheduleDataID", keys["@ScheduleDataID"] },
            };

            // Returns the number of rows updated; 0 means no row has this ScheduleDataID.
            return this._accessor.Update(sql, parameters);
        }

        /// <summary>
        /// 予定稼動実績テーブルの更新（工程の結果）
        /// </summary>
        /// <param name="keys">挿入する列名と値のコレクション</param>
        /// <returns>影響を受けたレコード数を返す</returns>
        public int UpdateProcessStatusResult(Hashtable keys)
        {

            // Records good and defective counts and the end time without changing
            // OperatingConditions; the two quantity tokens are unquoted and therefore have to be
            // numbers.
            string sql = @"
UPDATE SCHEDULEDATA SET
    NonDefectiveQuantity=@NonDefectiveQuantity,
    DefectiveQuantity=@DefectiveQuantity,
    EndTime='@EndTime',
    LastWriteTime='@LastWriteTime'
WHERE ScheduleDataID = '@ScheduleDataID'";

            sql = DBHandlingUtil.SqlMake(sql, keys);

            return this._accessor.Update(sql);
        }

        /// <summary>
        /// 予定稼動実績テーブルの更新（工程の終了時）
        /// </summary>
        /// <param name="keys">挿入する列名と値のコレクション</param>
        /// <returns>影響を受けたレコード数を返す</returns>
        public int UpdateProcessStatusEnd(Hashtable keys)
        {
            // Sets OperatingConditions to 0 and leaves EndTime as it is;
            // UpdateProcessStatusEndWithEndTime is the variant that also writes EndTime.
            string sql = @"
UPDATE SCHEDULEDATA SET
    OperatingConditions = 0,
    LastWriteTime = '@LastWriteTime'
WHERE ScheduleDataID = '@ScheduleDataID'";

            sql = DBHandlingUtil.SqlMake(sql, keys);

            return this._accessor.Update(sql);
        }

        /// <summary>
        /// Endtimeも更新を行う
        /// </summary>
        /// <param name="keys"></param>
        /// <returns>影響を受けたレコード数を返す</returns>
        public int UpdateProcessStatusEndWithEndTime(Hashtable keys)
        {
            // Same as UpdateProcessStatusEnd but also writes EndTime, so keys needs @EndTime in
            // addition to @LastWriteTime and @ScheduleDataID.
            string sql = @"
UPDATE SCHEDULEDATA SET
    OperatingConditions = 0,
    EndTime = '@EndTime',
    LastWriteTime = '@LastWriteTime'
WHERE ScheduleDataID = '@ScheduleDataID'";

            sql = DBHandlingUtil.SqlMake(sql, keys);

            return this._accessor.Update(sql);
        }

        /// <summary>
        /// 作業指示形態に従って、加工ステータスを表す引数のScheduleDataのOperatin
        /// gConditionsが引数.Finishedの中身かチェックする。
        /// </summary>
        /// <param name="scheduleDataId">チェック対象予定データリスト</param>
        /// <returns>全て終了編集中の場合：true
        /// そうでない場合：false</returns>
        public bool IsFinishedScheduleDataOperation(string scheduleDataId)
        {
            // Starts as true, so a query that yields no row, or a count of 0, reports finished.
            bool isFinishedOperation = true;

            // 予定稼動実績リストから、同一の予定内の予定稼動実績で、加工ステータスが編集
            //中のものを抜き出し、それが存在していたらisFinished = falseする。
            // 引数．ScheduleDataIdでIDを指定しているが、このクエリでは代表の予定稼動実績を
            // 取るために使われているだけで、内部で値は変更していない。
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
            // EscapeQuote doubles single quotes, so an ID like ab'c becomes ab''c and stays inside
            // the quoted literal. If the ID matches no row, the subquery is empty, the count is 0
            // and the method returns true.
            sql = string.Format(sql, EscapeQuote(scheduleDataId));

            using (VSDDDataReader dataReader = this._accessor.Select(sql))
            {
                while (dataReader.Read())
                {
                    // COUNT yields one row with a single value, which is unboxed as int; for
                    // example a count of 2 sets the result to false.
                    object value = dataReader.GetValue(0);
                    if (0 < (int)value)
                    {
                        isFinishedOperation = false;
                        break;
                    }
                }
            }

            return isFinishedOperation;
        }

        /// <summary>
        /// 終了した作業指示形態の待機中の計画が存在するかどうかをチェックする。
        /// </summary>
        /// <param name="scheduleId">作業指示ID（計画ID）</param>
        /// <returns></returns>
        public bool IsChangeTargetScheduleConditionToFinish(string scheduleId)
        {
            // False unless the query below returns at least one row.
            var result = false;

            // 待機中の予定稼動実績を抽出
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
            // The scheduleId text is placed between the quotes as given, with no EscapeQuote call.
            sql = string.Format(sql, scheduleId);

            using (VSDDDataReader reader = this._accessor.Select(sql))
            {
                // Only the existence of a first row matters; the loop stops after it.
                while (reader.Read())
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// 指定した作業指示に紐づく予定稼動実績を取得する。
        /// 予定稼動実績が所属する部品の情報も取得する。
        /// </summary>
        /// <param name="scheduleId">作業指示ID</param>
        /// <returns>取得結果を含む読み取り専用DBReaderオブジェクト</returns>
        public VSDDDataReader SelectInSchedule(string scheduleId)
        {

            // Schedule data rows left-joined to their component and schedule, so rows without a
            // matching component or schedule still come back with NULLs in those columns.
            // ScheduleOrder ascending gives the order within the schedule.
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
            // EscapeQuote keeps a quote in scheduleId inside the SQL literal.
            sql = string.Format(sql, EscapeQuote(scheduleId));

            // The caller receives the open reader and is responsible for disposing it.
            return this._accessor.Select(sql);
        }

        /// <summary>
        /// 指定条件でのマシン稼動実績を検索する。
        /// 部品、予定の情報もあわせて取得する。
        /// 該当のレコードが存在しない場合、0件のデータを返す。
        /// </summary>
        /// <param name="conditions">検索条件</param>
        /// <returns>取得結果を含む読み取り専用DBReaderオブジェクト</returns>
        public VSDDDataReader Search(IDictionary<string, string> conditions, int selsavikType)
        {
            // 引数の確認
            if (conditions == null)
            {
                // Thrown before any SQL is built; an empty dictionary is allowed and adds no extra
                // filters.
                throw new ArgumentNullException("conditions");
            }

            // Collects one AND clause per recognised key; the finished text fills the {1} slot of
            // the query below.
            var sbCondition = new StringBuilder();
            string appendStr = string.Empty;

            // 各条件により、SQLを作成する

            if (conditions.ContainsKey("ScheduleName"))
            {
                appendStr = string.Empty;
                string value = conditions["ScheduleName"];
                // Turns user wildcards into SQL LIKE wildcards, * to % and ? to _, and doubles
                // quotes; for example AB*C?'x becomes AB%C_''x. The same three replacements are
                // repeated for PartsName, LayoutName and ProductionNumber.
                value = value.Replace('*', '%');
                value = value.Replace('?', '_');
                value = value.Replace("'", "''");

                appendStr = string.Format(" AND S.ScheduleName LIKE ('{0}') ", value);
                sbCondition.AppendLine(appendStr);
            }

            if (conditions.ContainsKey("WorkCenterNo"))
            {
                appendStr = string.Empty;
                string value = conditions["WorkCenterNo"];

                // int.Parse with the invariant culture means a non-numeric WorkCenterNo throws
                // FormatException instead of being skipped.
                appendStr = string.Format(" AND S.WorkCenterNo={0} ",
                    int.Parse(value, System.Globalization.CultureInfo.InvariantCulture));
                sbCondition.AppendLine(appendStr);
            }

            if (conditions.ContainsKey("OperatingConditions"))
            {
                appendStr = string.Empty;
                string value = conditions["OperatingConditions"];

                // Matches the schedule's own OperatingConditions, not the schedule data row's; a
                // non-numeric value throws FormatException.
                appendStr = string.Format(" AND S.OperatingConditions={0} ",
                    int.Parse(value, System.Globalization.CultureInfo.InvariantCulture));
                sbCondition.AppendLine(appendStr);
            }

            if (conditions.ContainsKey("PartsName"))
            {
                appendStr = string.Empty;
                string value = conditions["PartsName"];
                value = value.Replace('*', '%');
                value = value.Replace('?', '_');
                value = value.Replace("'", "''");
                // Filters on the component name from the joined subquery, so rows with no matching
                // component cannot pass.
                appendStr = string.Format(" AND C.Name LIKE ('{0}') ", value);
                sbCondition.AppendLine(appendStr);
            }

            if (conditions.ContainsKey("LayoutName"))
            {
                appendStr = string.Empty;
                string value = conditions["LayoutName"];
                value = value.Replace('*', '%');
                value = value.Replace('?', '_');
                value = value.Replace("'", "''");
                appendStr = string.Format(" AND SD.LayoutName LIKE ('{0}') ", value);
                sbCondition.AppendLine(appendStr);
            }

            if (conditions.ContainsKey("ProductionNumber"))
            {
                appendStr = string.Empty;
                string value = conditions["ProductionNumber"];
                value = value.Replace('*', '%');
                value = value.Replace('?', '_');
                value = value.Replace("'", "''");
                appendStr = string.Format(" AND SD.ProductionNumber LIKE ('{0}') ", value);
                sbCondition.AppendLine(appendStr);
            }

            // 指示日_から、_までの検索
            appendStr = string.Empty;
            DateTime deliveryDate;
            // The date has to be in yyyy/MM/dd form; a value that does not parse is silently
            // ignored and adds no filter.
            if (conditions.ContainsKey("DeliveryDate")
                && DateTime.TryParseExact(conditions["DeliveryDate"], "yyyy/MM/dd",
                System.Globalization.DateTimeFormatInfo.InvariantInfo,
                System.Globalization.DateTimeStyles.None, out deliveryDate))
            {
                // Covers the whole day as a half-open range: for day D the clause is DeliveryDate
                // >= D and < D+1, so times later in day D still match. The dates are written
                // inside Access # delimiters.
                appendStr = string.Format(" AND SD.DeliveryDate>=#{0}# AND SD.DeliveryDate<#{1}# ",
                                         deliveryDate, deliveryDate.AddDays(1));
                sbCondition.AppendLine(appendStr);
            }

            if (conditions.ContainsKey("DeliveryDateFrom"))
            {
                var deliveryDateCondition = string.Empty;
                DateTime deliveryDateFrom;
                if (DateTime.TryParseExact(conditions["DeliveryDateFrom"], "yyyy/MM/dd",
                    System.Globalization.DateTimeFormatInfo.InvariantInfo,
                    System.Globalization.DateTimeStyles.None, out deliveryDateFrom))
                {
                    // Lower bound is inclusive from the start of the given day.
                    deliveryDateCondition = string.Format(" AND SD.DeliveryDate>=#{0}# ",
                                                         deliveryDateFrom);
                    sbCondition.AppendLine(deliveryDateCondition);
                }
            }

            if (conditions.ContainsKey("DeliveryDateTo"))
            {
                var deliveryDateCondition = string.Empty;
                DateTime deliveryDateTo;
                if (DateTime.TryParseExact(conditions["DeliveryDateTo"], "yyyy/MM/dd",
                    System.Globalization.DateTimeFormatInfo.InvariantInfo,
                    System.Globalization.DateTimeStyles.None, out deliveryDateTo))
                {
                    // Upper bound uses the next day with <, so the whole To day is included; with
                    // From D and To D+2, rows from D through the end of D+2 match.
                    deliveryDateCondition = string.Format(" AND SD.DeliveryDate<#{0}# ",
                                                         deliveryDateTo.AddDays(1));
                    sbCondition.AppendLine(deliveryDateCondition);
                }
            }

            // Unlike QueryFormatSelectScheduleData, this component subquery has no RecycleBinFlg
            // filter. The WHERE clause drops rows whose component's PARENTID is one of the folders
            // listed under node '1f' in FOLDERPATHS, other than '1f' itself; rows with no joined
            // component have a NULL PARENTID and are dropped too, since NULL NOT IN yields no
            // match. Only schedule data with OperatingConditions other than 0 is returned, ordered
            // by component name and ID.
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
	,IIF((SD.SddScheduleOrder Is Null), 0, SD.SddScheduleOrder) AS SddScheduleOrder
	,IIF((SD.DataName Is Null), '', SD.DataName) AS DataName
    ,C.ComponentID
    ,C.Name
    ,C.Type
    ,C.Comment AS CommentCmp
    ,C.Material
    ,C.Thickness
    ,C.MaterialName AS MaterialNameCmp
    ,TS.MaterialName AS MaterialNameTs
    ,IIF((C.PunchName Is Null), TS.PunchName, C.PunchName) AS PunchName
    ,IIF((C.DieName Is Null), TS.DieName, C.DieName) AS DieName
    ,C.OpenX
    ,C.OpenY
    ,C.CreationTime AS CreationTimeComponents
    ,TS.CreationTime AS CreationTimeToolSetup
    ,IIF((TS.CreationTime Is Null), C.CreationTime, TS.CreationTime) AS CreationTimeData
    ,C.LastWriteTime AS LastWriteTimeComponents
    ,TS.UpdateTime AS LastWriteTimeToolSetup
    ,IIF((TS.UpdateTime Is Null), C.LastWriteTime, TS.UpdateTime) AS LastWriteTimeData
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

            // All accumulated AND clauses, or an empty string when no condition matched.
            string wk = sbCondition.ToString();

            // Chooses the type fragment for {0}: 0 uses type3i, 1 uses typeV5, and any other value
            // leaves {0} empty.
            if (selsavikType == selsavikType3i)
            {
                //3i側
                sql = string.Format(sql, type3i, wk);
            }
            else if (selsavikType == selsavikTypeV5)
            {
                //V5側
                sql = string.Format(sql, typeV5, wk);
            }
            else
            {
                //両方
                sql = string.Format(sql, string.Empty, wk);
            }

            // The caller owns and must dispose the returned reader.
            return this._accessor.Select(sql);
        }

        /// <summary>
        /// 指定したフォルダ内の予定に紐づく予定稼動実績を削除する。
        /// </summary>
        /// <param name="folderId">フォルダID</param>
        /// <returns>削除したレコード数を返す</returns>
        public int DeleteInFolder(string folderId)
        {

            Hashtable keys = new Hashtable();
            keys.Clear();
            // The key name matches the quoted '@FolderId' token in the statement below.
            keys.Add("@FolderId", folderId);


            // Removes every schedule data row whose schedule belongs to the folder; the SCHEDULES
            // rows themselves are not touched.
            string sql = @"
DELETE FROM SCHEDULEDATA
WHERE SCHEDULEID IN (
	SELECT SCHEDULEID FROM SCHEDULES
	WHERE FOLDERID='@FolderId' 
)
";
            sql = DBHandlingUtil.SqlMake(sql, keys);
            // Returns the number of deleted rows, 0 if the folder has no schedules or they have no
            // data.
            return this._accessor.Delete(sql);
        }

        /// <summary>
        /// 指定した予定に紐づく予定稼動実績を削除する。
        /// </summary>
        /// <param name="scheduleId">予定ID</param>
        /// <returns>削除したレコード数を返す</returns>
        public int DeleteInSchedule(string scheduleId)
        {

            Hashtable keys = new Hashtable();
            keys.Clear();
            // The key name matches the quoted '@ScheduleId' token in the statement below.
            keys.Add("@ScheduleId", scheduleId);


            string sql = @"
DELETE FROM SCHEDULEDATA
WHERE ScheduleID='@ScheduleId'
";
            sql = DBHandlingUtil.SqlMake(sql, keys);

            // Returns the count of deleted rows; the schedule row itself is left in place.
            return this._accessor.Delete(sql);
        }

        /// <summary>
        /// 指定した予定稼動実績を削除する。
        /// </summary>
        /// <param name="scheduleDataId">予定稼動実績ID</param>
        /// <returns>削除したレコード数を返す</returns>
        public int Delete(string scheduleDataId)
        {

            Hashtable keys = new Hashtable();
            keys.Clear();
            // The key name matches the quoted '@ScheduleDataId' token in the statement below.
            keys.Add("@ScheduleDataId", scheduleDataId);


            string sql = @"
DELETE FROM SCHEDULEDATA
WHERE ScheduleDataID='@ScheduleDataId'
";
            sql = DBHandlingUtil.SqlMake(sql, keys);

            return this._accessor.Delete(sql);
        }

        /// <summary>
        /// 指定した予定稼動実績を取得する。。
        /// 該当のレコードが存在しない場合、0件のデータを返す。
        /// </summary>
        /// <param name="scheduleDataId">予定稼動実績ID</param>
        /// <returns>取得結果を含む読み取り専用DBReaderオブジェクト</returns>
        public VSDDDataReader Select(string scheduleDataId)
        {

            // Returns the base columns only; DataName and SddScheduleOrder are not in this list,
            // unlike SelectByScheduleId.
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
            // Quotes in the ID are doubled by EscapeQuote; an unknown ID gives a reader with no
            // rows.
            sql = string.Format(sql, EscapeQuote(scheduleDataId));

            return this._accessor.Select(sql);
        }

        /// <summary>
        /// 目標終了時刻を更新する必要があるかをチェックする
        /// </summary>
        /// <param name="scheduleDataId">スケジュールデータID</param>
        /// <returns>True:更新対象 False:非対象</returns>
        public bool IsUpdateTargetEndTime(string scheduleDataId)
        {
            var result = false;

            // Matches only when the row exists and its EndTime is still NULL, so an existing row
            // that already has an end time returns false, just like a missing row.
            string sql = @"
SELECT
	ScheduleDataID
FROM SCHEDULEDATA
WHERE ScheduleDataID='{0}'
    AND EndTime is NULL
";
            // scheduleDataId is placed inside the quotes as given.
            sql = string.Format(sql, scheduleDataId);

            using (VSDDDataReader reader = this._accessor.Select(sql))
            {
                while (reader.Read())
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// 指定した予定に紐づく予定稼動実績が存在するかどうかをチェックする。
        /// </summary>
        /// <param name="scheduleId">予定ID</param>
        /// <returns>True:存在する False:存在しない</returns>
        public bool IsExistScheduleDataInSchedule(string scheduleId)
        {
            var result = false;

            // Any single row for the schedule is enough; the loop below reads at most one.
            string sql = @"
SELECT
	ScheduleDataID
FROM SCHEDULEDATA
WHERE ScheduleID='{0}'
";
            sql = string.Format(sql, scheduleId);

            using (VSDDDataReader reader = this._accessor.Select(sql))
            {
                while (reader.Read())
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// 指定した予定稼動実績が存在するかどうかをチェックする。
        /// </summary>
        /// <param name="scheduleDataId">予定稼動実績ID</param>
        /// <returns>True:存在する False:存在しない</returns>
        public bool IsExistScheduleData(string scheduleDataId)
        {
            bool result = false;

            string sql = @"
SELECT
	ScheduleDataID
FROM SCHEDULEDATA
WHERE ScheduleDataID='{0}'
";
            // scheduleDataId is placed inside the quotes as given.
            sql = string.Format(sql, scheduleDataId);

            using (VSDDDataReader reader = this._accessor.Select(sql))
            {
                // Returns true on the first row found; an absent ID leaves the result false.
                while (reader.Read())
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// 指定した部品に紐づく予定稼動実績を検索する。
        /// 該当のレコードが存在しない場合、0件のデータを返す。
        /// </summary>
        /// <param name="componentIdIn">部品ID</param>
        /// <returns>取得結果を含む読み取り専用DBReaderオブジェクト</returns>
        public VSDDDataReader SearchPartAssigned(string componentIdIn)
        {
            // componentIdIn is inserted as the whole IN list, so the caller supplies already
            // quoted, comma-separated values, for example 'a','b' gives WHERE ComponentID IN
            // ('a','b'). An empty list produces IN () and invalid SQL.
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

            return this._accessor.Select(sql);
        }

        /// <summary>
        /// 指定した予定に紐づく予定稼動実績を検索する。
        /// 該当のレコードが存在しない場合、0件のデータを返す。
        /// </summary>
        /// <param name="scheduleId">予定ID</param>
        /// <returns>取得結果を含む読み取り専用DBReaderオブジェクト</returns>
        public VSDDDataReader SelectByScheduleId(string scheduleId)
        {
            // Like Select but filtered by schedule and ordered by ScheduleOrder. DataName and
            // SddScheduleOrder are replaced by '' and 0 when NULL, so readers never see DBNull in
            // those two columns.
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
	,IIF((DataName Is Null), '', DataName) AS DataName
	,IIF((SddScheduleOrder Is Null), 0, SddScheduleOrder) AS SddScheduleOrder
FROM SCHEDULEDATA
WHERE ScheduleID='{0}'
ORDER BY ScheduleOrder ASC
";
            // scheduleId is placed inside the quotes as given.
            sql = string.Format(sql, scheduleId);

            return this._accessor.Select(sql);
        }

        /// <summary>
        /// 予定稼動実績内の現在の表示順序を更新する
        /// </summary>
        /// <param name="Keys">挿入する列名と値のコレクション</param>
        /// <returns>影響を受けたレコード数を返す</returns>
        public int UpdateScheduleOrder(Hashtable keys)
        {

            // ScheduleOrder is a bare token, so @ScheduleOrder has to be a number; @LastWriteTime
            // and @ScheduleDataID are quoted.
            string sql = @"
UPDATE SCHEDULEDATA SET
    ScheduleOrder = @ScheduleOrder,
    LastWriteTime = '@LastWriteTime'
WHERE ScheduleDataID = '@ScheduleDataID'";

            sql = DBHandlingUtil.SqlMake(sql, keys);

            return this._accessor.Update(sql);
        }

        /// <summary>
        /// 指定した部品に紐づく予定稼動実績を削除する
        /// </summary>
        /// <param name="componentIdIn">部品ID</param>
        /// <returns>削除したレコード数を返す</returns>
        public int DeleteByComponentIds(string componentIdIn)
        {
            // Same list convention as SearchPartAssigned: componentIdIn must already be a quoted,
            // comma-separated list.
            string sql = @"
DELETE FROM SCHEDULEDATA
WHERE ComponentID IN ({0})
";
            sql = string.Format(sql, componentIdIn);

            return this._accessor.Delete(sql);
        }

        /// <summary>
        /// 加工ステータスが「未開始」の予定稼動実績が、存在するか判定する
        /// </summary>
        /// <param name="scheduleDataId">予定実績ID</param>
        /// <returns>
        /// True:一つ以上「未開始」の予定稼動実績が存在する
        /// False:「未開始」の予定稼動実績が存在しない
        /// </returns>
        public bool IsNotStarScheduleDataOperation(string scheduleDataId)
        {
            // Starts as true and stays true only if the count below is 0.
            bool isNotStarOperarion = true;

            // Counts rows of the same schedule as the given row whose OperatingConditions is not
            // 99; NULL statuses are not counted. Unlike the ByScheduleId variant, SddScheduleOrder
            // is not filtered here. The result is true only when every counted row has status 99,
            // or when the ID matches nothing.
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
            sql = string.Format(sql, scheduleDataId);

            using (VSDDDataReader dataReader = this._accessor.Select(sql))
            {
                while (dataReader.Read())
                {
                    object value = dataReader.GetValue(0);
                    // One row with a count; for example a count of 3 rows not at 99 turns the
                    // result false.
                    if (0 < (int)value)
                    {
                        // ステータスが99以外のものが存在するとき、falseを
                        // セットする
                        isNotStarOperarion = false;
                        break;
                    }
                }
            }

            return isNotStarOperarion;
        }

        /// <summary>
        /// 加工ステータスが「未開始」の予定稼動実績が、存在するか判定する
        /// </summary>
        /// <param name="scheduleId">作業指示</param>
        /// <returns>
        /// True:一つ以上「未開始」の予定稼動実績が存在する
        /// False:「未開始」の予定稼動実績が存在しない
        /// </returns>
        public bool IsNotStarScheduleDataOperationByScheduleId(string scheduleId)
        {
            bool isNotStarOperarion = true;

            // Same test as IsNotStarScheduleDataOperation but keyed directly by schedule ID and
            // limited to rows with SddScheduleOrder 0 or NULL; an unknown schedule gives a count
            // of 0 and true.
            string sql = @"
SELECT COUNT(SCHEDULEDATAID)
FROM SCHEDULEDATA
WHERE SCHEDULEID='{0}'
AND OperatingConditions<>99
AND (SddScheduleOrder=0 OR SddScheduleOrder IS NULL)
";
            sql = string.Format(sql, scheduleId);

            using (VSDDDataReader dataReader = this._accessor.Select(sql))
            {
                while (dataReader.Read())
                {
                    object value = dataReader.GetValue(0);
                    if (0 < (int)value)
                    {
                        // ステータスが99以外のものが存在するとき、falseを
                        // セットする
                        isNotStarOperarion = false;
                        break;
                    }
                }
            }

            return isNotStarOperarion;
        }


        /// <summary>
        /// 加工ステータスが「編集中」の予定稼動実績が存在するかどうかをチェックする。  
        /// </summary>
        /// <param name="scheduleId">作業指示</param>
        /// <returns></returns>
        public bool IsFinishedScheduleDataOperationByScheduleId(string scheduleId)
        {
            // True unless a row with status other than 0 is counted below; a schedule with no rows
            // returns true.
            bool isFinishedOperation = true;
            
            // The schedule-ID form of IsFinishedScheduleDataOperation, with the same
            // SddScheduleOrder 0 or NULL restriction.
            string sql = @"
SELECT COUNT(SCHEDULEDATAID)
FROM SCHEDULEDATA
WHERE SCHEDULEID='{0}'
AND OperatingConditions<>0
AND (SddScheduleOrder=0 OR SddScheduleOrder IS NULL)
";
            sql = string.Format(sql, scheduleId);

            using (VSDDDataReader dataReader = this._accessor.Select(sql))
            {
                while (dataReader.Read())
                {
                    object value = dataReader.GetValue(0);
                    if (0 < (int)value)
                    {
                        isFinishedOperation = false;
                        break;
                    }
                }
            }
            return isFinishedOperation;
        }

        /// <summary>
        /// 指定した予定に紐づく予定稼動実績の開始時刻の最小値、終了時刻の最大値を取得する。
        /// </summary>
        /// <param name="scheduleId">予定ID</param>
        /// <returns>取得結果を含む読み取り専用DBReaderオブジェクト</returns>
        public VSDDDataReader SelectFinishedTime(string scheduleId)
        {

            // One row, earliest StartTime and latest EndTime across the schedule's rows; rows with
            // NULL times are ignored by MIN and MAX, and if all are NULL or no rows exist both
            // columns are NULL.
            string sql = @"
SELECT
	MIN(STARTTIME) AS STime ,
	MAX(ENDTIME) AS ETime
FROM
	SCHEDULEDATA
WHERE
	SCHEDULEID='{0}'
";
            // scheduleId is placed inside the quotes as given.
            sql = string.Format(sql, scheduleId);

            return this._accessor.Select(sql);
        }

        /// <summary>
        /// レコードを挿入する
        /// すべての列が対象。通し番号列は引数にも指定が必要
        /// </summary>
        /// <param name="keys">挿入する列名と値のコレクション</param>
        /// <returns>影響を受けたレコード数を返す</returns>
        public int InsertToAllColumns(Dictionary<string, object> keys)
        {
            // keys is passed straight to the accessor as the parameter values, so a null
            // dictionary is rejected first.
            if (keys == null)
            {
                throw new ArgumentNullException("keys");
            }

            // Declares p1 to p24 in the same order as the 24 columns, including the four that
            // Insert leaves out. keys must supply 24 values in this order with types matching the
            // declarations, for example the fifth value is ScheduleOrder as int.
            string sql = @"
PARAMETERS p1 Text,p2 Text,p3 Text,p4 Text,p5 int,p6 Text,p7 Text,p8 Text,p9 Text,p10 Text,p11 int,p12 DateTime,p13 int,p14 DateTime,p15 DateTime,p16 int,p17 DateTime,p18 DateTime,p19 int,p20 int,p21 DateTime,p22 DateTime,p23 Text,p24 int;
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
p1,
p2,
p3,
p4,
p5,
p6,
p7,
p8,
p9,
p10,
p11,
p12,
p13,
p14,
p15,
p16,
p17,
p18,
p19,
p20,
p21,
p22,
p23,
p24
)
";
            // Returns the accessor's count of inserted rows.
            return this._accessor.Insert(sql, keys);

        }

        /// <summary>
        /// 個数、出荷日をアップデートする SchedulePostPartsInfoUpdate.asmxから利用される
        /// </summary>
        /// <param name="keys">変更する列名、値と、条件の列名と値のコレクション</param>
        /// <returns>SQLの実行結果</returns>
        public int UpdateQuantityAndDeliveryDate(Hashtable keys)
        {
            if (keys == null)
            {
                // keys.Contains is called below, which would throw on null, so the check comes
                // first.
                throw new ArgumentNullException("keys");
            }

            // Builds the SET list piece by piece: each optional clause ends with a comma, and
            // LastWriteTime is always appended last, so the list never ends with a dangling comma.
            var sb = new StringBuilder();

            sb.Append(@"
UPDATE SCHEDULEDATA SET");

            // With only @ProductionQuantity present, the statement becomes SET ProductionQuantity
            // = @ProductionQuantity, LastWriteTime = '@LastWriteTime'; with neither key, only
            // LastWriteTime is written.
            if (keys.Contains("@ProductionQuantity"))
            {
                sb.Append(@"
    ProductionQuantity = @ProductionQuantity,");
            }

            if (keys.Contains("@DeliveryDate"))
            {
                // DeliveryDate is wrapped in quotes while ProductionQuantity is not, so the
                // quantity value has to be numeric.
                sb.Append(@"
    DeliveryDate = '@DeliveryDate',");
            }

            sb.Append(@"
    LastWriteTime = '@LastWriteTime'
WHERE ScheduleDataID = '@ScheduleDataID'");

            string sql = sb.ToString();
            // keys must hold @LastWriteTime and @ScheduleDataID in every case, plus whichever
            // optional keys triggered the clauses above.
            sql = DBHandlingUtil.SqlMake(sql, keys);

            return this._accessor.Update(sql);
        }

        /// <summary>
        /// スケジュールデータから、スケジュール情報を読み出す SchedulePostPartsInfoUpdate.asmxから利用される
        /// </summary>
        /// <param name="scheduleDataId">スケジュールデータID</param>
        /// <returns>スケジュール</returns>
        public VSDDDataReader SelectSchedule(string scheduleDataId)
        {
            // Left join from the schedule data row to its schedule, so a row whose schedule is
            // missing still returns with NULL ScheduleID and ScheduleName; DataName and
            // SddScheduleOrder get '' and 0 when NULL.
            string sql = @"
SELECT
	SH.ScheduleID
    ,ScheduleName
	,IIF((DataName Is Null), '', DataName) AS DataName
	,IIF((SddScheduleOrder Is Null), 0, SddScheduleOrder) AS SddScheduleOrder
FROM ScheduleData SHD 
    LEFT JOIN Schedules SH
	ON SHD.ScheduleID=SH.ScheduleID
WHERE
    SHD.ScheduleDataID='{0}'
";
            // EscapeQuote keeps quotes inside the ID from ending the literal.
            sql = string.Format(sql, EscapeQuote(scheduleDataId));

            return this._accessor.Select(sql);
        }

        /// <summary>
        /// スケジュール名からVSD稼働状況を検索するために使用する
        /// </summary>
        /// <param name="scheduleName">スケジュール名</param>
        /// <param name="sddOrder">SDD 表示順序</param>
        /// <returns></returns>
        public VSDDDataReader Search(string scheduleName, string sddOrder)
        {
            // Same column set and joins as QueryFormatSelectScheduleData, but filtered by exact
            // schedule name and SDD order, restricted to OperatingConditions other than 0, and
            // ordered by component name and ID.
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
	,IIF((SD.SddScheduleOrder Is Null), 0, SD.SddScheduleOrder) AS SddScheduleOrder
	,IIF((SD.DataName Is Null), '', SD.DataName) AS DataName
    ,C.ComponentID
    ,C.Name
    ,C.Type
    ,C.Comment AS CommentCmp
    ,C.Material
    ,C.Thickness
    ,C.MaterialName AS MaterialNameCmp
    ,TS.MaterialName AS MaterialNameTs
    ,IIF((C.PunchName Is Null), TS.PunchName, C.PunchName) AS PunchName
    ,IIF((C.DieName Is Null), TS.DieName, C.DieName) AS DieName
    ,C.OpenX
    ,C.OpenY
    ,C.CreationTime AS CreationTimeComponents
    ,TS.CreationTime AS CreationTimeToolSetup
    ,IIF((TS.CreationTime Is Null), C.CreationTime, TS.CreationTime) AS CreationTimeData
    ,C.LastWriteTime AS LastWriteTimeComponents
    ,TS.UpdateTime AS LastWriteTimeToolSetup
    ,IIF((TS.UpdateTime Is Null), C.LastWriteTime, TS.UpdateTime) AS LastWriteTimeData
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
	 AND SD.SddScheduleOrder={1}
ORDER BY
    C.Name,
    C.ComponentID
";
            // Quotes in the name are doubled so they stay part of the literal for the exact match.
            string escapedScheduleName = EscapeQuote(scheduleName);
            // sddOrder has to parse as an integer with the invariant culture, otherwise
            // FormatException is thrown; for example "3" yields SddScheduleOrder=3.
            sql = string.Format(sql, escapedScheduleName,
                int.Parse(sddOrder, System.Globalization.CultureInfo.InvariantCulture));

            return this._accessor.Select(sql);
        }

        /// <summary>
        /// VSD予定稼動実績内の現在の表示順序（SDD現在順序）を更新する
        /// </summary>
        /// <param name="Keys">挿入する列名と値のコレクション</param>
        /// <returns>影響を受けたレコード数を返す</returns>
        public int UpdateSddScheduleOrder(Hashtable keys)
        {

            // SddScheduleOrder is a bare token and must be numeric; @LastWriteTime and
            // @ScheduleDataID are quoted.
            string sql = @"
UPDATE SCHEDULEDATA SET
    SddScheduleOrder = @SddScheduleOrder,
    LastWriteTime = '@LastWriteTime'
WHERE ScheduleDataID = '@ScheduleDataID'";

            sql = DBHandlingUtil.SqlMake(sql, keys);

            return this._accessor.Update(sql);
        }

        /// <summary>
        /// VSD予定稼動実績取得
        /// すでに、VSDとして使用されているスケジュールのVSD予定稼動実績を取得する
        /// </summary>
        /// <returns></returns>
        public VSDDDataReader SelectExistVsddData(string scheduleIdIn)
        {
            // Counts, per schedule in the list, the rows with SddScheduleOrder NULL or 0;
            // schedules in the list with no such rows produce no output row. scheduleIdIn must
            // already be a quoted, comma-separated list, for example 'a','b'.
            string sql = string.Format(@"
SELECT 
	ScheduleID, COUNT(ScheduleID) AS Cnt
FROM
	ScheduleData SD
WHERE
	(SD.SddScheduleOrder IS NULL OR SD.SddScheduleOrder=0)
	AND ScheduleID IN ({0})
GROUP BY ScheduleID
"
                , scheduleIdIn);

            return this._accessor.Select(sql);
        }

        /// <summary>
        /// SDD予定稼動実績取得
        /// SDD対象の予定稼動実績を取得する
        /// </summary>
        /// <returns></returns>
        public VSDDDataReader LoadSddData()
        {
            // Passing an empty string leaves the {0} slot empty, so only the SddScheduleOrder<>0
            // filter applies; rows with NULL SddScheduleOrder are excluded too, since NULL<>0 is
            // not true.
            string sql = string.Format(
                QueryFormatSelectScheduleData,
                string.Empty);

            return this._accessor.Select(sql);
        }

        /// <summary>
        /// SDD予定稼動実績取得
        /// SDD対象の予定稼動実績を取得する
        /// </summary>
        /// <param name="conditions">抽出条件</param>
        /// <returns></returns>
        public VSDDDataReader LoadSddData(string conditions)
        {
            // conditions goes verbatim after SddScheduleOrder<>0, so it must begin with AND, for
            // example " AND S.ScheduleID='x'". A null string formats as empty, the same as the
            // parameterless overload.
            string sql = string.Format(
                QueryFormatSelectScheduleData,
                conditions);

            return this._accessor.Select(sql);
        }

        /// <summary>
        /// SDDで実績を更新する
        /// </summary>
        /// <param name="parameters">SDD結果収集で取得したパラメータ</param>
        /// <returns>更新クエリの結果</returns>
        public int UpdataSddResult(Dictionary<string, object> parameters)
        {
            if (parameters == null)
            {
                // parameters is handed straight to the accessor as the p1 to p8 values.
                throw new ArgumentNullException("parameters");
            }

            // Besides writing the collected results, this sets SddScheduleOrder to 0, so the row
            // no longer appears in LoadSddData and is counted again by the checks that require
            // SddScheduleOrder 0 or NULL. parameters must follow p1 to p8 in order, with the
            // ScheduleDataID last.
            string sql = @"
PARAMETERS p1 int,p2 DateTime,p3 DateTime,p4 int,p5 int,p6 int,p7 DateTime,p8 Text;
UPDATE SCHEDULEDATA SET
    OperatingConditions = p1,
    StartTime = p2,
    EndTime = p3,
    NonDefectiveQuantity= p4,
    DefectiveQuantity= p5,
    SddScheduleOrder=0,
    ProductionQuantity = p6,
    DeliveryDate = p7
WHERE
	ScheduleDataID = p8
";
            return this._accessor.Update(sql, parameters);
        }

        /// <summary>
        /// SDD予定稼動実績を読み取り
        /// VSDに登録されている予定稼動実績から、SDD用のデータを作成するために取得する
        /// </summary>
        /// <returns></returns>
        public VSDDDataReader SelectScheduleResult(string scheduleIdIn)
        {
            if (scheduleIdIn == null)
            {
                // Rejects null only; an empty string would still yield IN () and invalid SQL.
                throw new ArgumentNullException("scheduleIdIn");
            }

            // One row per listed schedule over its rows with SddScheduleOrder NULL or 0: earliest
            // delivery date and start, latest end, and the lowest and highest OperatingConditions.
            // If min equals max, all counted rows share one status, for example min 0 and max 0.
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
" , scheduleIdIn);

            return this._accessor.Select(sql);
        }

        /// <summary>
        /// SDD作業手配書画面、手配書印刷で使用するデータを取得する
        /// SDDとして使用されている予定稼動実績固有の部品情報を取得する
        /// </summary>
        /// <returns></returns>
        public VSDDDataReader SelectScheduleDataOnlySddPart()
        {
            // Returns every column of the rows that have no component, where ComponentID is NULL
            // or an empty string, grouped by schedule and ordered within it.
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
            return this._accessor.Select(sql);
        }

        /// <summary>
        /// 指定した予定稼動実績を削除する。
        /// </summary>
        /// <param name="scheduleDataIdIn">予定稼動実績ID</param>
        /// <returns>削除したレコード数を返す</returns>
        public int DeleteIn(string scheduleDataIdIn)
        {

            // scheduleDataIdIn is the whole IN list and must already be quoted and
            // comma-separated.
            string sql = string.Format(@"
DELETE FROM SCHEDULEDATA
WHERE ScheduleDataID IN ({0})
", scheduleDataIdIn);


            // Returns the number of rows removed; IDs in the list that do not exist are simply not
            // counted.
            return this._accessor.Delete(sql);
        }

        /// <summary>
        /// SDDリンク解除
        /// SDDからリンク解除された予定稼動実績を更新する
        /// </summary>
        /// <returns></returns>
        public int UpdateUnlinkSdd()
        {

            // No WHERE clause, so every row in SCHEDULEDATA gets SddScheduleOrder 0; after this
            // call LoadSddData returns no rows until orders are set again.
            string sql = @"
UPDATE SCHEDULEDATA 
SET   SddScheduleOrder=0 
";
            return this._accessor.Update(sql);
        }

        /// <summary>
        /// VSDDへ予定を取り込む　再収集する
        /// 個々の予定稼動実績の取り込み作業時に使用する
        /// 予定稼動実績の順序を更新する
        /// </summary>
        /// <returns></returns>
        public int UpdateOrderNo(string scheduleDataId, int orderNoVsddAft, int orderNoSddAft)
        {
            // The tokens are bare rather than quoted and are supplied as parameter values, not
            // substituted with SqlMake.
            string sql = @"
UPDATE ScheduleData
SET ScheduleOrder=@OrderNoVsddAft, SddScheduleOrder=@OrderNoSddAft
WHERE ScheduleDataID=@ScheduleDataID
";
            // Entries follow the order the tokens appear in the statement: ScheduleOrder,
            // SddScheduleOrder, then the row ID.
            var parameters = new Dictionary<string, object>()
            {
                { "@OrderNoVsddAft", orderNoVsddAft },
                { "@OrderNoSddAft", orderNoSddAft },
                { "@ScheduleDataID", scheduleDataId }
            };

            return this._accessor.Update(sql, parameters);
        }

        /// <summary>
        /// Used by the methods that embed a caller's string inside a single-quoted SQL literal.
        /// </summary>
        private static string EscapeQuote(string value)
        {
            // Doubles each single quote, for example a'b becomes a''b. Null is passed through, and
            // string.Format then renders it as an empty string, giving ''.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
