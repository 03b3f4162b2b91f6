/*
 * Reads and writes the SCHEDULES table of an mdb database, joining ScheduleData and Folders for
 * lookups. Apart from the date-range helper, each method builds one SQL statement and passes it to
 * the MdbAccessor held in _accessor. It then returns the accessor's VSDDDataReader or int result,
 * or reads the reader itself to return a bool or string. Statements are built in three ways:
 * quoted '@Name' tokens passed through DBHandlingUtil.SqlMake with a Hashtable, @Name markers with
 * a dictionary of values, or Jet PARAMETERS slots p1, p2… with values supplied in order. The
 * update methods write OperatingConditions as 99, 9 or 0, and several of them find their schedules
 * through a ScheduleDataID subquery.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Text;

using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.MdbHandling
{
    /// <summary>
    /// データべース格納・取出クラス(mdb形式)
    /// </summary>
    public class MdbSchedules : IDbSchedules, IDbHandling
    {
        /// <summary>
        /// Accessor that every query in this class runs through; set by the constructor and
        /// replaceable through Accessor.
        /// </summary>
        private MdbAccessor _accessor;
        public IDbAccessor Accessor
        {
            get { return _accessor; }
            // The setter casts to MdbAccessor, so assigning an IDbAccessor of any other type
            // throws InvalidCastException, while null passes the cast and is stored.
            set { _accessor = (MdbAccessor)value; }
        }

        public MdbSchedules(MdbAccessor accessor)
        {
            // No null check is made here; a null accessor fails only when a query method later
            // calls it.
            this._accessor = accessor;
        }
        #region IDbSchedules メンバー

        /// <summary>
        /// 挿入
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public int Insert(Hashtable keys)
        {
            string strSql = string.Empty;

            // After the null check, only the presence of @TopDeliveryDate picks the statement, so
            // a key present with a null value still takes the first branch.
            if (keys == null)
                throw new ArgumentNullException("keys");


            if (keys.ContainsKey("@TopDeliveryDate"))
            {
                // Quoted tokens are text or date values, while @WorkCenterNo, @SelsavikType and
                // @OperatingConditions stand without quotes, so the values given for them must
                // already be valid numeric SQL.
                strSql = @"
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
    '@WorkCenterName',
    '@MachineName',
    @SelsavikType,
    '@Category',
    '@Comment',
    '@TopDeliveryDate',
    @OperatingConditions,
    '@CreationTime',
    '@LastWriteTime'
)
";
            }
            else
            {
                // Same insert without the TopDeliveryDate column, so that column gets whatever the
                // table gives it when no value is named.
                strSql = @"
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
    '@WorkCenterName',
    '@MachineName',
    @SelsavikType,
    '@Category',
    '@Comment',
    @OperatingConditions,
    '@CreationTime',
    '@LastWriteTime'
)
";
            }

            // The placeholder text goes through DBHandlingUtil.SqlMake with the caller's keys, and
            // the accessor's Insert result is returned as is.
            strSql = DBHandlingUtil.SqlMake(strSql, keys);
            return this._accessor.Insert(strSql);
        }

        /// <summary>
        /// スケジュールデータIDからスケジュール情報を取得する
        /// </summary>
        /// <param name="scheduleDataId"></param>
        /// <returns></returns>
        public VSDDDataReader SelectScheduleDataId(string scheduleDataId)
        {
            // Inner join: an unknown ScheduleData ID, or one with no matching schedule, yields an
            // empty reader; SELECT * returns the columns of both tables.
            string strSql = @"
SELECT * 
FROM
    SCHEDULES S INNER JOIN SCHEDULEDATA D ON
    (
        S.SCHEDULEID=D.SCHEDULEID
    ) 
WHERE
    D.SCHEDULEDATAID=@ScheduleDataId 
";
            Dictionary<string, object> dicParms = new Dictionary<string, object>();
            // A null ID is sent as an empty string rather than as null.
            dicParms.Add("@ScheduleDataId", scheduleDataId ?? string.Empty);
            return _accessor.Select(strSql, dicParms);
        }

        /// <summary>
        /// スケジュールの取得
        /// </summary>
        /// <param name="folderId"></param>
        /// <returns></returns>
        public VSDDDataReader SelectSchedulesInFolder(string folderId)
        {
            // The derived table SD gives each schedule's highest SddScheduleOrder; the left join
            // keeps schedules with no ScheduleData rows, whose SddOrderMax is NULL. FolderName is
            // always an empty string here, while SearchSchedulesAll fills it from Folders.
            string strSql = @"
SELECT
S.*
,SD.SddOrderMax
,'' AS FolderName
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
            Dictionary<string, object> dicParms = new Dictionary<string, object>();
            dicParms.Add("@FolderId", folderId ?? string.Empty);
            return _accessor.Select(strSql, dicParms);
        }

        /// <summary>
        /// スケジュールの取得
        /// </summary>
        /// <param name="scheduleId"></param>
        /// <returns></returns>
        public VSDDDataReader SelectScheduleByScheduleId(string scheduleId)
        {
            // Same columns and join as SelectSchedulesInFolder, filtered by ScheduleID instead of
            // FolderID.
            string strSql = @"
SELECT
S.*
,SD.SddOrderMax
,'' AS FolderName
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
            Dictionary<string, object> dicParms = new Dictionary<string, object>();
            dicParms.Add("@ScheduleId", scheduleId ?? string.Empty);
            return _accessor.Select(strSql, dicParms);
        }

        /// <summary>
        /// 運転状態の更新(開始時)
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public int UpdateProcessStatusStart(Hashtable keys)
        {
            // Sets OperatingConditions to 9 and StartTime on every schedule owning the given
            // ScheduleDataID, whatever its current state.
            string strSql = @"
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
            strSql = DBHandlingUtil.SqlMake(strSql, keys);
            return this._accessor.Update(strSql);
        }

        /// <summary>
        /// 運転状態の更新(開始時、スケジュール開始時刻を除く)
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public int UpdateProcessStatusStartExceptStartDate(Hashtable keys)
        {
            // Unlike UpdateProcessStatusStart, this leaves StartTime alone and only changes a
            // schedule still at OperatingConditions 99, the value
            // UpdateProcessStatusNotStartForDeleteData and UpdateOperationCondiotionIntialize
            // write; schedules at 9 or 0 stay as they are.
            if (keys == null)
                throw new ArgumentNullException("keys");

            // Jet PARAMETERS declares typed slots p1 and p2; nothing in the SQL names
            // @LastWriteTime or @ScheduleDataId.
            string strSql = @"
PARAMETERS p1 DateTime,p2 Text;
UPDATE SCHEDULES SET
    OperatingConditions = 9,
    LastWriteTime = p1
WHERE SCHEDULEID IN
(
    SELECT SCHEDULEID 
    FROM SCHEDULEDATA
    WHERE SCHEDULEDATAID=p2
)
AND OperatingConditions=99
";
            // Values are added in the order p1 then p2, since the dictionary keys do not match the
            // declared names; a key missing from the Hashtable comes back as null rather than
            // throwing.
            Dictionary<string, object> conditions = new Dictionary<string, object>();
            conditions.Add("@LastWriteTime", keys["@LastWriteTime"]);
            conditions.Add("@ScheduleDataId", keys["@ScheduleDataId"]);

            return this._accessor.Update(strSql, conditions);
        }

        /// <summary>
        /// 運転状態の更新(開始時、スケジュール終了時刻、スケジュール開始時刻を除く)
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public int UpdateProcessStatusStartExceptStartDateAndEndTime(Hashtable keys)
        {
            if (keys == null)
                throw new ArgumentNullException("keys");

            // Writes EndTime along with status 9, with no check on the current
            // OperatingConditions, and leaves StartTime untouched.
            string strSql = @"
PARAMETERS p1 DateTime,p2 DateTime,p3 Text;
UPDATE SCHEDULES SET
    OperatingConditions = 9,
    EndTime = p1,
    LastWriteTime = p2
WHERE SCHEDULEID IN
(
    SELECT SCHEDULEID 
    FROM SCHEDULEDATA
    WHERE SCHEDULEDATAID = p3
)
";
            // The order must match p1 EndTime, p2 LastWriteTime, p3 ScheduleDataID.
            Dictionary<string, object> conditions = new Dictionary<string, object>();
            conditions.Add("@EndTime", keys["@EndTime"]);
            conditions.Add("@LastWriteTime", keys["@LastWriteTime"]);
            conditions.Add("@ScheduleDataId", keys["@ScheduleDataId"]);

            return this._accessor.Update(strSql, conditions);
        }

        /// <summary>
        /// 運転状態の更新(開始時、スケジュール終了時刻、スケジュール開始時刻、スケジュールID)
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public int UpdateProcessStatusStartAndStartDateAndEndTime(Hashtable keys)
        {
            if (keys == null)
                throw new ArgumentNullException("keys");

            // Targets the schedule by its own ScheduleID, not through ScheduleData, and writes
            // EndTime, StartTime and LastWriteTime together.
            string strSql = @"
PARAMETERS p1 DateTime,p2 DateTime,p3 DateTime,p4 Text;
UPDATE SCHEDULES SET
    OperatingConditions = 9,
    EndTime = p1,
    StartTime = p2,
    LastWriteTime = p3
WHERE 
    SCHEDULEID = p4
";
            // Added as p1 EndTime, p2 StartTime, p3 LastWriteTime, p4 ScheduleId; swapping two
            // lines would swap the stored times.
            Dictionary<string, object> conditions = new Dictionary<string, object>();
            conditions.Add("@EndTime", keys["@EndTime"]);
            conditions.Add("@StartTime", keys["@StartTime"]);
            conditions.Add("@LastWriteTime", keys["@LastWriteTime"]);
            conditions.Add("@ScheduleId", keys["@ScheduleId"]);

            return this._accessor.Update(strSql, conditions);
        }

        /// <summary>
        /// 運転状態の更新(完了時)
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public int UpdateProcessStatusResult(Hashtable keys)
        {
            // Records EndTime and LastWriteTime only; OperatingConditions keeps its value, unlike
            // UpdateProcessStatusFinishedAndEndTime which also sets 0.
            string strSql = @"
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
            strSql = DBHandlingUtil.SqlMake(strSql, keys);
            return this._accessor.Update(strSql);
        }

        /// <summary>
        /// 運転状態の更新(終了時)
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public int UpdateProcessStatusFinished(Hashtable keys)
        {
            // Sets status 0 without touching EndTime; the schedule is found through the
            // ScheduleDataID subquery.
            string strSql = @"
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
            strSql = DBHandlingUtil.SqlMake(strSql, keys);
            return this._accessor.Update(strSql);
        }

        /// <summary>
        /// 運転状態の更新(終了時と終了時間)
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public int UpdateProcessStatusFinishedAndEndTime(Hashtable keys)
        {
            string strSql = @"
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
            strSql = DBHandlingUtil.SqlMake(strSql, keys);
            return this._accessor.Update(strSql);
        }

        /// <summary>
        /// 運転状態の更新(終了時)
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public int UpdateProcessStatusEndByScheduleId(Hashtable keys)
        {
            // Same as UpdateProcessStatusFinished but keyed directly on '@ScheduleId' instead of a
            // ScheduleData row.
            string strSql = @"
UPDATE SCHEDULES SET
    OperatingConditions = 0,
    LastWriteTime = '@LastWriteTime'
WHERE SCHEDULEID='@ScheduleId'
";
            strSql = DBHandlingUtil.SqlMake(strSql, keys);
            return this._accessor.Update(strSql);
        }

        /// <summary>
        /// 登録されているスケジュールのスケジュール名のシリアル番号の抽出
        /// </summary>
        /// <param name="sch"></param>
        /// <returns></returns>
        public VSDDDataReader SelectScheduleNameSerial(string sch)
        {
            // Prefix search sorted ascending, so the last row read holds the greatest name with
            // that prefix.
            string strSql = @"
SELECT SCHEDULENAME
FROM SCHEDULES
WHERE SCHEDULENAME LIKE @ScheduleName
ORDER BY SCHEDULENAME ASC
            ";
            Dictionary<string, object> dicParms = new Dictionary<string, object>();
            // A trailing % turns the argument into a prefix pattern, e.g. "Line" becomes "Line%";
            // a null argument becomes "%" and matches every name, and any % or _ inside the
            // argument keeps its wildcard meaning.
            dicParms.Add("@ScheduleName", sch + "%");
            return _accessor.Select(strSql, dicParms);
        }

        /// <summary>
        /// 運転状況に応じたスケジュール情報を取得する(運転状況が0以外⇒SELSAVIK3i専用処理)
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        public VSDDDataReader SearchSchedulesSelsavik3i(IDictionary<string, string> conditions)
        {
            // sb collects the optional AND clauses, and dicParms holds their values under the same
            // names the clauses use.
            StringBuilder sb = new StringBuilder();
            Dictionary<string, object> dicParms = new Dictionary<string, object>();

            //条件を設定する
            if (conditions != null)
            {
                //スケジュール名
                if (conditions.ContainsKey("ScheduleName"))
                {
                    string tmpCondition = string.Empty;
                    string tmpSchedule = conditions["ScheduleName"];

                    // User wildcards * and ? become SQL % and _, so "A*B?" is sent as "A%B_"; a
                    // null value under ScheduleName throws NullReferenceException here.
                    tmpSchedule = tmpSchedule.Replace('*', '%');
                    tmpSchedule = tmpSchedule.Replace('?', '_');

                    tmpCondition = " AND S.ScheduleName LIKE (@ScheduleName) ";
                    sb.AppendLine(tmpCondition);
                    dicParms.Add("@ScheduleName", tmpSchedule);
                }

                //作業ｾﾝﾀｰNo
                if (conditions.ContainsKey("WorkCenterNo"))
                {
                    string tmpCondition = string.Empty;
                    string tmpWorkCenterNo = conditions["WorkCenterNo"];

                    // WorkCenterNo is passed as the string taken from conditions, not converted to
                    // a number.
                    tmpCondition = " AND S.WorkCenterNo=@WorkCenterNo ";
                    sb.AppendLine(tmpCondition);
                    dicParms.Add("@WorkCenterNo", tmpWorkCenterNo);
                }
            }
            // The WHERE keeps only schedules whose OperatingConditions is not 0, and {0} receives
            // the collected AND clauses; with no conditions it becomes an empty string.
            string strSql =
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
    '' AS FolderName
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
            string strCondition = sb.ToString();
            // string.Format only places the clause text; the values themselves stay in dicParms.
            strSql = string.Format(strSql, strCondition);

            return _accessor.Select(strSql, dicParms);
        }

        /// <summary>
        /// 全スケジュールデータを取得する
        /// </summary>
        /// <returns></returns>
        public VSDDDataReader SelectAllData()
        {
            // Inner join, so schedules with no ScheduleData rows are absent; columns present in
            // both tables get Sc or Sd suffixes to keep the names apart, and Order is bracketed
            // because it is a reserved word.
            string strSql = @"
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

            return this._accessor.Select(strSql);
        }

        /// <summary>
        /// 対象のスケジュールが運転状態が開始していないかチェック
        /// </summary>
        /// <param name="scheduleDataId"></param>
        /// <returns></returns>
        public bool IsNotStart(string scheduleDataId)
        {
            // True when at least one schedule linked to the given ScheduleData ID still has a NULL
            // StartTime; an unknown ID or an already started schedule gives false.
            bool result = false;
            string strSql = string.Empty;

            strSql =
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
            Dictionary<string, object> dicParms = new Dictionary<string, object>();
            dicParms.Add("@ScheduleDataId", scheduleDataId ?? string.Empty);

            using (VSDDDataReader dr = _accessor.Select(strSql, dicParms))
            {
                // Only the existence of a row matters, so the loop stops at the first one.
                while (dr.Read())
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// スケジュール削除
        /// </summary>
        /// <param name="folderId"></param>
        /// <returns></returns>
        public int DeleteInFolder(string folderId)
        {
            // Removes every schedule in the folder; ScheduleData rows are not touched by this
            // statement.
            Hashtable keys = new Hashtable();
            keys.Clear();
            keys.Add("@FolderId", folderId);

            string strSql = @"
DELETE FROM SCHEDULES
WHERE FOLDERID='@FolderId'
";
            strSql = DBHandlingUtil.SqlMake(strSql, keys);

            return this._accessor.Delete(strSql);
        }

        /// <summary>
        /// スケジュール削除
        /// </summary>
        /// <param name="scheduleId"></param>
        /// <returns></returns>
        public int DeleteInSchedule(string scheduleId)
        {
            // Deletes one schedule by ID through SqlMake, in the same way as DeleteInFolder.
            Hashtable keys = new Hashtable();
            keys.Clear();
            keys.Add("@ScheduleId", scheduleId);

            string strSql = @"
DELETE FROM SCHEDULES
WHERE ScheduleID='@ScheduleId'
";
            strSql = DBHandlingUtil.SqlMake(strSql, keys);

            return this._accessor.Delete(strSql);
        }

        /// <summary>
        /// スケジュールの取得
        /// </summary>
        /// <param name="scheduleId"></param>
        /// <returns></returns>
        public VSDDDataReader SelectByScheduleId(string scheduleId)
        {
            // Reads only the schedule's own columns without the ScheduleData join, so no
            // SddOrderMax or FolderName column is returned.
            string strSql = @"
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
            Dictionary<string, object> dicParms = new Dictionary<string, object>();
            dicParms.Add("@ScheduleId", scheduleId ?? string.Empty);
            return _accessor.Select(strSql, dicParms);
        }

        /// <summary>
        /// 運転状態の更新(開始していない時の時刻更新処理)
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public int UpdateProcessStatusNotStartForDeleteData(Dictionary<string, object> keys)
        {
            // Writes status 99 and all three times for one schedule; the caller's dictionary must
            // hold the values in the order p1 StartTime, p2 EndTime, p3 LastWriteTime, p4
            // ScheduleID.
            string strSql = @"
PARAMETERS p1 DateTime,p2 DateTime,p3 DateTime,p4 Text;
UPDATE SCHEDULES SET
    OperatingConditions = 99,
    StartTime = p1,
    EndTime = p2,
    LastWriteTime = p3
WHERE ScheduleID=p4
";
            return _accessor.Update(strSql, keys);
        }

        /// <summary>
        /// 運転状態の更新(開始中の時の時刻更新処理)
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public int UpdateProcessStatusStartedForDeleteData(Dictionary<string, object> keys)
        {
            // Same slot order as the 99 variant, but writes status 9.
            string strSql = @"
PARAMETERS p1 DateTime,p2 DateTime,p3 DateTime,p4 Text;
UPDATE SCHEDULES SET
    OperatingConditions = 9,
    StartTime = p1,
    EndTime = p2,
    LastWriteTime = p3
WHERE SCHEDULEID= p4
";
            return _accessor.Update(strSql, keys);
        }

        /// <summary>
        /// 運転状態の更新(完了途中の時の時刻更新処理)
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public int UpdateProcessStatusFinishedForDeleteData(Dictionary<string, object> keys)
        {
            // Same slot order again, writing status 0.
            string strSql = @"
PARAMETERS p1 DateTime,p2 DateTime,p3 DateTime,p4 Text;
UPDATE SCHEDULES SET
    OperatingConditions = 0,
    StartTime = p1,
    EndTime = p2,
    LastWriteTime = p3
WHERE SCHEDULEID=p4
";
            return _accessor.Update(strSql, keys);
        }

        public int UpdateTopDeliveryDate(Hashtable keys)
        {
            string strTopDeliveryDate = String.Empty;
            #region SELECT MIN(DeliveryDate) AS TopDeliveryDate

            // Earliest DeliveryDate among rows whose SddScheduleOrder is 0 or NULL; rows with
            // other order values are ignored. MIN gives one row, NULL when nothing matches.
            string strSqlSelect = @"
SELECT MIN(DeliveryDate) AS TopDeliveryDate
FROM SCHEDULEDATA
WHERE SCHEDULEID='@ScheduleId'
    AND (SddScheduleOrder=0 OR SddScheduleOrder IS NULL)
";
            strSqlSelect = DBHandlingUtil.SqlMake(strSqlSelect, keys);
            using (VSDDDataReader result = this._accessor.Select(strSqlSelect))
            {
                while (result.Read())
                {
                    object objTopDeliveryDate = result.GetValue("TopDeliveryDate");

                    // A NULL minimum leaves strTopDeliveryDate empty; otherwise it becomes the
                    // date in yyyy/MM/dd form with the time dropped.
                    if (!(objTopDeliveryDate is DBNull))
                        strTopDeliveryDate = ((DateTime)objTopDeliveryDate).ToString("yyyy/MM/dd");
                }
            }

            // An empty result is stored as null in keys, and the same emptiness picks the second
            // UPDATE below.
            keys.Add("@TopDeliveryDate", strTopDeliveryDate.Length == 0 ? null : strTopDeliveryDate);

            #endregion

            // The extra condition skips the write, and the LastWriteTime change with it, when the
            // stored date already equals the new one; #@TopDeliveryDate# makes the comparison a
            // Jet date literal.
            string strSql = @"
UPDATE SCHEDULES
SET
    TopDeliveryDate = '@TopDeliveryDate',
    LastWriteTime = '@LastWriteTime'
WHERE SCHEDULEID='@ScheduleId'
    AND (TopDeliveryDate<>#@TopDeliveryDate# OR TopDeliveryDate IS NULL)
";
            // With no qualifying delivery date the column is cleared, again only when it is not
            // already NULL, so repeating the call changes no row.
            if (strTopDeliveryDate.Length == 0)
                strSql = @"
UPDATE SCHEDULES
SET
    TopDeliveryDate = NULL,
    LastWriteTime = '@LastWriteTime'
WHERE SCHEDULEID='@ScheduleId'
    AND TopDeliveryDate IS NOT NULL
";
            strSql = DBHandlingUtil.SqlMake(strSql, keys);

            return this._accessor.Update(strSql);
        }

        /// <summary>
        /// スケジュール情報を取得する
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public VSDDDataReader SelectScheduleFromId(Hashtable keys)
        {
            // Keyed by '@ScheduleID' with a capital ID, unlike the '@ScheduleId' spelling used by
            // other statements in this class.
            string strSql = @"
SELECT
    *
FROM
    SCHEDULES
WHERE SCHEDULEID = '@ScheduleID'
";
            strSql = DBHandlingUtil.SqlMake(strSql, keys);

            return this._accessor.Select(strSql);
        }

        /// <summary>
        /// コメント更新
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public int UpdateComment(Hashtable keys)
        {
            // Only Comment and LastWriteTime change.
            string strSql = @"
UPDATE SCHEDULES SET
    Comment = '@Comment',
    LastWriteTime = '@LastWriteTime'
WHERE SCHEDULEID = '@ScheduleID'
";
            strSql = DBHandlingUtil.SqlMake(strSql, keys);
            return this._accessor.Update(strSql);
        }

        /// <summary>
        /// 名称更新
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public int UpdateName(Hashtable keys)
        {
            // Renames the schedule without checking for duplicate names; IsExistSameScheduleName
            // is a separate call.
            string strSql = @"
UPDATE SCHEDULES SET
    ScheduleName = '@ScheduleName',
    LastWriteTime = '@LastWriteTime'
WHERE SCHEDULEID = '@ScheduleID'
";
            strSql = DBHandlingUtil.SqlMake(strSql, keys);
            return this._accessor.Update(strSql);
        }

        /// <summary>
        /// 削除(明細を除く)
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public int Delete(Hashtable keys)
        {
            // Removes only the SCHEDULES row; ScheduleData rows for the same ID are not deleted
            // here.
            string strSql = @"
DELETE FROM SCHEDULES
WHERE SCHEDULEID = '@ScheduleID'
";
            strSql = DBHandlingUtil.SqlMake(strSql, keys);
            return this._accessor.Delete(strSql);
        }

        /// <summary>
        /// 編集対象検索
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public VSDDDataReader SelectScheduleDataFromFolderIDAndName(Hashtable keys)
        {
            // Exact name match within one folder, returning all columns.
            string strSql = @"
SELECT
    *
FROM
    SCHEDULES
WHERE FOLDERID = '@FolderID'
AND SCHEDULENAME = '@ScheduleName'
";
            strSql = DBHandlingUtil.SqlMake(strSql, keys);
            return this._accessor.Select(strSql);
        }

        /// <summary>
        /// 指定スケジュールのスケジュール名とSDDスケジュール順を取得する
        /// </summary>
        /// <param name="scheduleId"></param>
        /// <returns></returns>
        public VSDDDataReader SelectSddSchedule(string scheduleId)
        {
            // The condition on SD.SddScheduleOrder drops rows where the left join found nothing,
            // so this acts as an inner join and returns one row per ScheduleData row with an order
            // above 0.
            string strSql = @"
SELECT 
	SH.ScheduleID
    ,ScheduleName
	,SddScheduleOrder
FROM
    Schedules SH 
	LEFT JOIN ScheduleData SD
	ON SH.ScheduleID=SD.ScheduleID
WHERE
	SD.SddScheduleOrder>0
	AND SH.ScheduleID=@ScheduleId
";
            Dictionary<string, object> dicParms = new Dictionary<string, object>();
            dicParms.Add("@ScheduleId", scheduleId ?? string.Empty);

            return _accessor.Select(strSql, dicParms);
        }

        /// <summary>
        /// スケジュールテーブルのスケジュール名の最大値を取得する
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public string SelectScheduleNameMaxSerialNo(string date)
        {
            // Returns the greatest ScheduleName matching the pattern, or an empty string when none
            // match.
            string strMaxSerialNo = String.Empty;

            string strScheduleNameSearchMax = string.Empty;
            // The pattern is BSH, the date text, exactly three single-character wildcards, then
            // any tail: with date "X" it is "BSHX___%", which matches "BSHX001" but not "BSHX01".
            strScheduleNameSearchMax = string.Format("BSH{0}___%", date);

            #region SELECT MAX(S.SCHEDULENAME) AS ScheduleName FROM SCHEDULES S WHERE S.SCHEDULENAME LIKE '@ScheduleNameSearchMax'

            string strSqlSelect = @"
SELECT MAX(S.SCHEDULENAME) AS ScheduleName
FROM SCHEDULES S
WHERE SCHEDULENAME LIKE '@ScheduleNameSearchMax'
";
            Hashtable htKey = new Hashtable();
            htKey.Add("@ScheduleNameSearchMax", strScheduleNameSearchMax);
            strSqlSelect = DBHandlingUtil.SqlMake(strSqlSelect, htKey);
            using (VSDDDataReader result = this._accessor.Select(strSqlSelect))
            {
                while (result.Read())
                {
                    object objMaxScheduleName = result.GetValue("ScheduleName");

                    // MAX yields NULL when no name matches, which leaves the empty string to be
                    // returned.
                    if (objMaxScheduleName is DBNull)
                        break;

                    strMaxSerialNo = (string)objMaxScheduleName;
                    break;
                }
            }

            #endregion

            return strMaxSerialNo;
        }

        /// <summary>
        /// スケジュール情報を取得する
        /// </summary>
        /// <param name="scheduleIdIn"></param>
        /// <returns></returns>
        public VSDDDataReader SelectSddScheduleIn(string scheduleIdIn)
        {
            // scheduleIdIn is placed as raw SQL text inside IN ( ), so the caller supplies the
            // list in SQL form, such as quoted IDs separated by commas. The WHERE on SD makes the
            // left join act as an inner join, and a name repeats once per ScheduleData row with
            // SddScheduleOrder above 0.
            string strSql = String.Format(@"
SELECT
	SC.ScheduleName
FROM
	Schedules SC
	LEFT JOIN ScheduleData SD
	ON SC.ScheduleID=SD.ScheduleID 
WHERE
	SD.SddScheduleOrder > 0
	AND SC.ScheduleID IN ({0})
",scheduleIdIn);

            return _accessor.Select(strSql);
        }

        /// <summary>
        /// Resets one schedule to OperatingConditions 99, clears StartTime and EndTime, and writes
        /// TopDeliveryDate and LastWriteTime from the keys.
        /// </summary>
        public int UpdateOperationCondiotionIntialize(Hashtable keys)
        {
            string strSql = @"
UPDATE SCHEDULES 
SET
    TopDeliveryDate = '@TopDeliveryDate',
    OperatingConditions = '99',
	StartTime=NULL,
	EndTime=NULL,
	LastWriteTime='@LastWriteTime'
WHERE ScheduleID='@ScheduleId';
";

            strSql = DBHandlingUtil.SqlMake(strSql, keys);

            return this._accessor.Update(strSql);
        }

        /// <summary>
        /// スケジュール情報を取得する
        /// </summary>
        /// <param name="scheduleName"></param>
        /// <returns></returns>
        public VSDDDataReader SelectByName(string scheduleName)
        {
            // Exact name match across all folders, unlike SelectScheduleDataFromFolderIDAndName
            // which also needs the folder.
            string strSql = @"
SELECT
	*
FROM
	Schedules
WHERE
	ScheduleName=@ScheduleName
";
            Dictionary<string, object> dicParms = new Dictionary<string, object>();
            dicParms.Add("@ScheduleName", scheduleName ?? string.Empty);

            return _accessor.Select(strSql, dicParms);
        }

        /// <summary>
        /// Writes status, TopDeliveryDate, StartTime and EndTime for one schedule in one statement,
        /// leaving LastWriteTime as it was. The dictionary must be ordered p1 status (int), p2
        /// TopDeliveryDate, p3 StartTime, p4 EndTime, p5 ScheduleID; null throws
        /// ArgumentNullException.
        /// </summary>
        public int UpdataOperationResult(Dictionary<string, object> parameters)
        {
            if (parameters == null)
                throw new ArgumentNullException("parameters");

            string strSql = @"
PARAMETERS p1 int,p2 DateTime,p3 DateTime,p4 DateTime,p5 Text;
UPDATE SCHEDULES SET
    OperatingConditions = p1,
    TopDeliveryDate = p2,
    StartTime = p3,
    EndTime = p4
WHERE
	ScheduleID = p5
";

            return this._accessor.Update(strSql, parameters);
        }
        #endregion
        #region IDbSchedules メンバー検索用メソッド


        /// <summary>
        /// BETWEEN '日付と時間'' AND '日付と時間'生成
        /// </summary>
        /// <param name="dtFrom">BETWEENの後</param>
        /// <param name="dtTo">AND の後</param>
        /// <returns></returns>
        internal string queryBetweenDateTimeFromTo(DateTime dtFrom, DateTime dtTo)
        {
            // Builds a Jet date range with # delimiters and no zero padding, so hour 9, minute 5,
            // second 0 prints as 9:5:0. BETWEEN includes both ends, and the times are written into
            // the SQL text rather than passed as parameters.
            return String.Format("BETWEEN #{0}/{1}/{2} {3}:{4}:{5}# AND #{6}/{7}/{8} {9}:{10}:{11}#",
                dtFrom.Year, dtFrom.Month, dtFrom.Day, dtFrom.Hour, dtFrom.Minute, dtFrom.Second,
                dtTo.Year, dtTo.Month, dtTo.Day, dtTo.Hour, dtTo.Minute, dtTo.Second);
        }

        /// <summary>
        /// 運転状況に応じたスケジュール情報を取得する(運転状況 がすべて)
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        public VSDDDataReader SearchSchedulesAll(Dictionary<string, object> conditions)
        {
            // Each key found in conditions adds one AND clause; named values go into dicParms,
            // while the date ranges are written into the text by queryBetweenDateTimeFromTo.
            Dictionary<string, object> dicParms = new Dictionary<string, object>();

            StringBuilder sbUseWhereSql = new StringBuilder();

            //条件を設定する
            if (conditions != null)
            {

                //スケジュール名
                if (conditions.ContainsKey("ScheduleName"))
                {
                    // Values are cast to string or DateTime, so a value of another type throws
                    // InvalidCastException.
                    string strRepSchedule = (string)conditions["ScheduleName"];
                    strRepSchedule = strRepSchedule.Replace('*', '%');
                    strRepSchedule = strRepSchedule.Replace('?', '_');
                    sbUseWhereSql.AppendLine(" AND S.ScheduleName LIKE (@ScheduleName) ");
                    dicParms.Add("@ScheduleName", strRepSchedule);
                }

                //Ｃｏｍｍｅｎｔ
                if (conditions.ContainsKey("Comment"))
                {
                    string strRepSchedule = (string)conditions["Comment"];
                    strRepSchedule = strRepSchedule.Replace('*', '%');
                    strRepSchedule = strRepSchedule.Replace('?', '_');
                    sbUseWhereSql.AppendLine(" AND S.Comment LIKE (@Comment) ");
                    dicParms.Add("@Comment", strRepSchedule);
                }

                //フォルダＩＤ
                if (conditions.ContainsKey("FolderId"))
                {
                    string strRepFolderId = (string)conditions["FolderId"];
                    sbUseWhereSql.AppendLine(" AND S.FolderID = @FolderID");
                    dicParms.Add("@FolderID", strRepFolderId);
                }

                //登録日
                if (conditions.ContainsKey("CreationTimeFrom"))
                {
                    // Giving CreationTimeFrom requires CreationTimeTo as well; a missing To key
                    // makes the Dictionary indexer throw KeyNotFoundException.
                    DateTime dtCreationTimeFrom = (DateTime)conditions["CreationTimeFrom"];
                    DateTime dtCreationTimeTo = (DateTime)conditions["CreationTimeTo"];
                    string strSqlCreationTimeFromTo = this.queryBetweenDateTimeFromTo(dtCreationTimeFrom, dtCreationTimeTo);
                    string strCreationTimeFromTo = String.Format(" AND (S.CreationTime {0})", strSqlCreationTimeFromTo);
                    sbUseWhereSql.AppendLine(strCreationTimeFromTo);
                }

                //最終更新日時
                if (conditions.ContainsKey("LastWriteTimeFrom"))
                {
                    // The same pairing rule holds for LastWriteTimeFrom and LastWriteTimeTo.
                    DateTime dtLastWriteTimeFrom = (DateTime)conditions["LastWriteTimeFrom"];
                    DateTime dtLastWriteTimeTo = (DateTime)conditions["LastWriteTimeTo"];
                    string strSqlLastWriteTimeFromTo = this.queryBetweenDateTimeFromTo(dtLastWriteTimeFrom, dtLastWriteTimeTo);
                    string strLastWriteTimeFromTo = String.Format(" AND (S.LastWriteTime {0})", strSqlLastWriteTimeFromTo);
                    sbUseWhereSql.AppendLine(strLastWriteTimeFromTo);
                }

                //作業センターＮｏ
                if (conditions.ContainsKey("WorkCenterNo"))
                {
                    string strRepWorkCenterNo = (string)conditions["WorkCenterNo"];
                    sbUseWhereSql.AppendLine(" AND S.WorkCenterNo = @WorkCenterNo");
                    dicParms.Add("@WorkCenterNo", strRepWorkCenterNo);
                }
            }
            // WHERE 1=1 lets every optional clause begin with AND. Jet needs the first join
            // wrapped in parentheses before the second LEFT JOIN, and F.Name supplies the folder
            // name, NULL when no Folders row matches.
            string strSql =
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
FROM 
    (SCHEDULES S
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
    )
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
            string strUseWhereSql = sbUseWhereSql.ToString();

            strSql = string.Format(strSql, strUseWhereSql);


            return _accessor.Select(strSql, dicParms);
        }

        /// <summary>
        /// 指定したフォルダ、スケジュールのスケジュール名が同一の物が存在するかを返します（自フォルダ対象）
        /// </summary>
        /// <param name="folderId">フォルダID</param>
        /// <param name="scheduleId">スケジュールID</param>
        /// <returns></returns>
        public bool IsExistSameScheduleName(string folderId, string scheduleId)
        {
            // TOP 1 stops at the first hit: true when the folder holds any schedule named like
            // scheduleId's schedule, which includes that schedule itself if it already sits in the
            // folder.
            string strSql =
@"
SELECT TOP 1 ScheduleName FROM Schedules
WHERE
	FolderID=@FolderId 
	AND ScheduleName IN (SELECT ScheduleName FROM Schedules WHERE ScheduleID=@ScheduleId)
";
            Dictionary<string, object> dicParms = new Dictionary<string, object>();
            dicParms.Add("@FolderId ", folderId);
            dicParms.Add("@ScheduleId", scheduleId);

            using (VSDDDataReader dr = _accessor.Select(strSql, dicParms))
            {
                // Returning from inside the using block still disposes the reader.
                while (dr.Read())
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
		/// 指定したスケジュールＩＤのフォルダＩＤを更新します
        /// </summary>
        /// <param name="scheduleId">スケジュールＩＤ</param>
        /// <param name="folderIdTo">指定フォルダＩＤ</param>
        /// <param name="workCenterNoTo">作業センターＮｏ</param>
        /// <param name="workCenterNameTo">作業ｾﾝﾀｰ名</param>
        /// <returns></returns>
        public int UpdateFolderId(string scheduleId, string folderIdTo, string workCenterNoTo, string workCenterNameTo)
        {
            // Moves the schedule and rewrites its work-center fields; LastWriteTime is not changed
            // here.
            string strSql =
@"
UPDATE SCHEDULES SET 
    FolderID=@FolderId
    ,WorkCenterNo=@WorkCenterNo
    ,WorkCenterName=@WorkCenterName
WHERE ScheduleID=@ScheduleId
";

            Dictionary<string, object> dicParms = new Dictionary<string, object>();
            dicParms.Add("@FolderId ", folderIdTo);
            dicParms.Add("@WorkCenterNo ", workCenterNoTo);
            dicParms.Add("@WorkCenterName ", workCenterNameTo);
            dicParms.Add("@ScheduleId", scheduleId);

            return _accessor.Update(strSql, dicParms);
        }
        #endregion

        /// <summary>
        /// 最終更新日時の更新(工程・履歴作成用)
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public int UpdateLastWriteTime(Hashtable keys)
        {
            // Only LastWriteTime is written, for the one schedule named by '@ScheduleId'.
            string strSql = @"
UPDATE SCHEDULES 
SET
	LastWriteTime='@LastWriteTime'
    WHERE ScheduleID='@ScheduleId';
";

            strSql = DBHandlingUtil.SqlMake(strSql, keys);

            return this._accessor.Update(strSql);
        }
    }
}
