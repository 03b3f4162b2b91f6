/*
 * Reads and writes bend schedules in a linked database, as one header row per schedule name in
 * BVSDD_SDD_SCHEDULE and numbered data rows in BVSDD_SDD_SCHEDULE_DATA, each found by schedule
 * name plus OrderNo. An instance runs every query through the SddDbManager given to its
 * constructor. The static server check instead opens and closes a manager of its own, built from
 * the current settings. Searches start from SelectDataSql, append AND conditions, and pass through
 * loadData, which turns each row into strings keyed by name + "SDD" + order. Registration takes
 * two calls: PreCreate flags data whose part is missing, then Create inserts the unflagged data
 * after the highest existing OrderNo.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Reflection;
using System.Text;
using Fenvilin.VSDD.CommandServer.Sdd.SddAccessor;
using Fenvilin.VSDD.Shell;
using log4net;

namespace Fenvilin.VSDD.CommandServer.Sdd.Common
{
    /// <summary>
    /// SDDの曲げスケジュール(BVSDD_SDD_SCHEDULE / BVSDD_SDD_SCHEDULE_DATA)を取り扱うクラス
    /// スケジュールデータはスケジュール名とSDDの加工順(1～)で特定します。
    /// </summary>
    public class BendSchedule
    {
        #region 列挙

        /// <summary>
        /// SDDのスケジュールDBの存在確認の状態
        /// </summary>
        public enum ExistSddCheckStatus
        {
            /// <summary>SDDのスケジュールDBがある</summary>
            ExistSddDb,
            /// <summary>SDDのスケジュールDBが無い(未設定・接続不可を含む)</summary>
            NotExistSddDb
        }

        #endregion

        #region メンバ

        /// <summary>ロガー</summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>vSDDから登録するスケジュール名の先頭文字(続けて yyMMdd・連番3桁・"S")</summary>
        private const string ScheduleNamePrefix = "V";

        /// <summary>運転条件：仕掛中</summary>
        private const int OperationReserved = 9;

        /// <summary>運転条件：終了</summary>
        private const int OperationFinished = 0;

        /// <summary>スケジュールデータの検索SQL(条件は末尾に AND で追加)</summary>
        private const string SelectDataSql = @"
SELECT
    S.ScheduleName, S.WorkCenterNo, S.MachineName
    ,D.OrderNo, D.DeliveryDate, D.ProductQuantity, D.ScheduleTime, D.OperatingCondition
    ,D.StartTime, D.EndTime, D.NonDefectiveQuantity, D.DefectiveQuantity
    ,P.Comment, P.MaterialName AS PartMaterialName, P.Material, P.Thickness, P.UpdateTime AS PartUpdateTime
    ,B.ProgramName, B.MaterialName AS ProgramMaterialName, B.PunchNo, B.DaiNo, B.DevX, B.DevY, B.UpdateTime AS ProgramUpdateTime
FROM BVSDD_SDD_SCHEDULE_DATA AS D
    INNER JOIN BVSDD_SDD_SCHEDULE AS S ON S.ScheduleName = D.ScheduleName
    LEFT JOIN Parts AS P ON P.PartName = D.PartName
    LEFT JOIN BendPrograms AS B ON B.PartName = D.PartName AND B.MachineName = S.MachineName AND B.LayoutName = D.LayoutName
WHERE 1 = 1";

        /// <summary>SDDのデータベース</summary>
        private readonly SddDbManager _manager;

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="manager">SDDのデータベース</param>
        public BendSchedule(SddDbManager manager)
        {
            // The manager is only stored. Nothing in this class connects or disconnects it, so the
            // caller owns its connection for as long as the instance is used.
            _manager = manager;
        }

        #endregion

        #region SDDの存在確認

        /// <summary>
        /// 連携SDDサーバー設定のSDDにスケジュールDBがあるかどうか(参照の都度、現在の設定で確認します)
        /// </summary>
        public static ExistSddCheckStatus IsExistSddServer
        {
            get
            {
                // Nothing is cached. Every read of the property reloads the settings and, when a
                // server name is set, opens a new connection.
                ExistSddCheckStatus status = checkSddServer();
                log.DebugFormat("SDD schedule database:{0}", status);
                return status;
            }
        }

        /// <summary>
        /// 連携SDDサーバーへ接続し、スケジュールのテーブルを参照できるか確認します。
        /// </summary>
        /// <returns>確認結果</returns>
        private static ExistSddCheckStatus checkSddServer()
        {
            // Reloading the settings on each check means a changed server name or login takes
            // effect at the next property read.
            vSDDIntegratedSDDServerSetting setting = new vSDDSystem().LoadIntegratedSDDServerSetting();
            // A null or empty server name counts as no database, and no connection is attempted.
            if (string.IsNullOrEmpty(setting.SDDServerName))
            {
                return ExistSddCheckStatus.NotExistSddDb;
            }
            try
            {
                // This is a separate manager built from the saved login, not _manager, because the
                // method is static.
                SddDbManager manager = new SddDbManager(setting.SDDServerName, setting.SqlServerLoginUser, setting.SqlServerLoginPassword);
                try
                {
                    // The count is thrown away. The query only has to succeed, which shows the
                    // table can be read with this login.
                    manager.SelectRows("SELECT COUNT(*) AS ScheduleCount FROM BVSDD_SDD_SCHEDULE", null);
                }
                finally
                {
                    // Disconnect runs even when the query throws, before the exception reaches the
                    // catch below.
                    manager.DisConnection();
                }
                return ExistSddCheckStatus.ExistSddDb;
            }
            catch (SqlException e)
            {
                // Only SqlException is turned into NotExistSddDb. Any other exception type passes
                // out of the property to its caller.
                log.Info("SDD schedule database is not available.");
                log.Info(e.ToString());
                return ExistSddCheckStatus.NotExistSddDb;
            }
        }

        #endregion

        #region スケジュールの参照

        /// <summary>
        /// 本日分のvSDD登録スケジュール名(V+yyMMdd+連番3桁+S)のうち最大のものを取得します。
        /// </summary>
        /// <returns>最大のスケジュール名。無い場合は連番000の名前</returns>
        public string LoadScheduleNameMaxSerialNo()
        {
            // The prefix is "V" plus today's local date as six digits, so the LIKE pattern is
            // prefix + "___S", where each _ matches exactly one character.
            string prefix = ScheduleNamePrefix + DateTime.Today.ToString("yyMMdd", CultureInfo.InvariantCulture);
            List<Dictionary<string, object>> rows = _manager.SelectRows(
                "SELECT MAX(ScheduleName) AS ScheduleName FROM BVSDD_SDD_SCHEDULE WHERE ScheduleName LIKE @Pattern",
                new Dictionary<string, object> { { "@Pattern", prefix + "___S" } });
            // MAX over no matching rows returns one row with a null value rather than no row. Both
            // cases fall back to the name with serial 000.
            object max = rows.Count == 0 ? null : rows[0]["ScheduleName"];
            // The serial has a fixed width of three characters, so a string MAX gives the numeric
            // maximum; for example "...010S" sorts after "...009S".
            return max == null ? prefix + "000S" : (string)max;
        }

        /// <summary>
        /// スケジュールが存在するか確認します。
        /// </summary>
        /// <param name="scheduleName">スケジュール名</param>
        /// <returns>存在する場合 true</returns>
        public bool IsExist(string scheduleName)
        {
            // Exact match on the header table. Any positive row count means the schedule exists.
            return 0 < _manager.SelectRows("SELECT ScheduleName FROM BVSDD_SDD_SCHEDULE WHERE ScheduleName = @ScheduleName",
                new Dictionary<string, object> { { "@ScheduleName", scheduleName } }).Count;
        }

        /// <summary>
        /// 工程の機械名を取得します。
        /// </summary>
        /// <param name="workCenterNo">工程番号</param>
        /// <returns>機械名。工程が無い場合は空文字</returns>
        public string LoadMachineName(string workCenterNo)
        {
            // int.Parse runs before the query, so empty or non-numeric text throws FormatException
            // and values outside the int range throw OverflowException.
            List<Dictionary<string, object>> rows = _manager.SelectRows("SELECT MachineName FROM WorkCenters WHERE WorkCenterNo = @WorkCenterNo",
                new Dictionary<string, object> { { "@WorkCenterNo", int.Parse(workCenterNo, CultureInfo.InvariantCulture) } });
            // When several rows match, only the first is used. No row gives an empty string, never
            // null.
            return rows.Count == 0 ? string.Empty : (string)rows[0]["MachineName"];
        }

        /// <summary>
        /// スケジュールを取得します。運転条件・開始/終了日時・先頭納期はスケジュールデータから集計します。
        /// </summary>
        /// <param name="scheduleNameInList">IN句用のスケジュール名文字列('名前1','名前2',...)のリスト</param>
        /// <returns>スケジュール名ごとのスケジュール</returns>
        public Dictionary<string, ScheduleSrch> LoadSchedules(List<string> scheduleNameInList)
        {
            // Each entry is already a quoted, comma-separated list that is placed in the SQL text
            // as is. The entries are queried one by one and merged into a single map.
            Dictionary<string, ScheduleSrch> result = new Dictionary<string, ScheduleSrch>();
            foreach (string scheduleNameIn in scheduleNameInList)
            {
                // An empty entry is skipped because "IN ()" would not be valid SQL.
                if (string.IsNullOrEmpty(scheduleNameIn)) continue;

                // The LEFT JOIN keeps schedules that have no data rows. For those, every D column
                // is null, ISNULL turns the condition into 99, and the minimum and maximum are
                // both 99.
                string sql = @"
SELECT
    S.ScheduleName, S.WorkCenterNo, S.MachineName
    ,MIN(ISNULL(D.OperatingCondition, 99)) AS OperatingConditionMin
    ,MAX(ISNULL(D.OperatingCondition, 99)) AS OperatingConditionMax
    ,MIN(D.StartTime) AS StartTime
    ,MAX(D.EndTime) AS EndTime
    ,MIN(D.DeliveryDate) AS TopDeliveryDate
FROM BVSDD_SDD_SCHEDULE AS S
    LEFT JOIN BVSDD_SDD_SCHEDULE_DATA AS D ON D.ScheduleName = S.ScheduleName
WHERE S.ScheduleName IN (" + scheduleNameIn + @")
GROUP BY S.ScheduleName, S.WorkCenterNo, S.MachineName";
                foreach (Dictionary<string, object> row in _manager.SelectRows(sql, null))
                {
                    int min = Convert.ToInt32(row["OperatingConditionMin"], CultureInfo.InvariantCulture);
                    // MIN and MAX are compared to decide whether every data row shares one
                    // operating condition.
                    int max = Convert.ToInt32(row["OperatingConditionMax"], CultureInfo.InvariantCulture);
                    ScheduleSrch schedule = new ScheduleSrch
                    {
                        ScheduleName = (string)row["ScheduleName"],
                        WorkCenterNo = toText(row["WorkCenterNo"]),
                        MachineName = (string)row["MachineName"],
                        OperationgCondition = (min == max ? min : OperationReserved).ToString(CultureInfo.InvariantCulture),
                        StartTime = toDateText(row["StartTime"]),
                        EndTime = toDateText(row["EndTime"]),
                        TopDeliveryDate = toDateText(row["TopDeliveryDate"])
                    };
                    // A name that appears in more than one entry keeps the result from the last
                    // query.
                    result[schedule.ScheduleName] = schedule;
                }
            }
            return result;
        }

        #endregion

        #region スケジュールデータの参照

        /// <summary>
        /// スケジュールデータを検索します。空の条件は使用しません。名前の条件は *,? のワイルドカードを使えます。
        /// </summary>
        /// <param name="condWorkCenterNo">工程番号</param>
        /// <param name="condScheduleName">スケジュール名</param>
        /// <param name="condPartName">パーツ名</param>
        /// <param name="condLayout">レイアウト名</param>
        /// <param name="condProductNo">加工指示番号</param>
        /// <param name="condDeliveryDateMatch">納期(yyyy/MM/dd)</param>
        /// <param name="condDeliveryDateFrom">納期FROM(yyyy/MM/dd)</param>
        /// <param name="condDeliveryDateTo">納期TO(yyyy/MM/dd)</param>
        /// <returns>キー(スケジュール名+"SDD"+加工順)ごとのスケジュールデータ</returns>
        public Dictionary<string, ScheduleDataSrch> SearchData(string condWorkCenterNo, string condScheduleName, string condPartName,
                                                              string condLayout, string condProductNo, string condDeliveryDateMatch,
                                                              string condDeliveryDateFrom, string condDeliveryDateTo)
        {
            // SelectDataSql ends in WHERE 1 = 1, so every optional condition can be appended the
            // same way as " AND ...". AppendLine keeps each condition on its own line.
            StringBuilder sql = new StringBuilder(SelectDataSql);
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            if (!string.IsNullOrEmpty(condWorkCenterNo))
            {
                sql.AppendLine(" AND S.WorkCenterNo = @WorkCenterNo");
                // A non-empty work center that is not an integer makes int.Parse throw before any
                // query runs.
                parameters.Add("@WorkCenterNo", int.Parse(condWorkCenterNo, CultureInfo.InvariantCulture));
            }
            // An empty name argument adds nothing. The four parameter names passed here must stay
            // distinct, because each is added to the same dictionary.
            addLikeCondition(sql, parameters, "S.ScheduleName", "@ScheduleName", condScheduleName);
            addLikeCondition(sql, parameters, "D.PartName", "@PartName", condPartName);
            addLikeCondition(sql, parameters, "D.LayoutName", "@LayoutName", condLayout);
            addLikeCondition(sql, parameters, "D.ProductNo", "@ProductNo", condProductNo);
            DateTime date;
            // A match date becomes the half-open range [date, date + 1 day), so a delivery at any
            // time of that day matches. An empty or unparseable string is ignored, not rejected.
            if (tryParseDate(condDeliveryDateMatch, out date))
            {
                sql.AppendLine(" AND D.DeliveryDate >= @DeliveryDate AND D.DeliveryDate < @DeliveryDateNext");
                parameters.Add("@DeliveryDate", date);
                parameters.Add("@DeliveryDateNext", date.AddDays(1));
            }
            if (tryParseDate(condDeliveryDateFrom, out date))
            {
                // The From date is inclusive from midnight of that day.
                sql.AppendLine(" AND D.DeliveryDate >= @DeliveryDateFrom");
                parameters.Add("@DeliveryDateFrom", date);
            }
            if (tryParseDate(condDeliveryDateTo, out date))
            {
                sql.AppendLine(" AND D.DeliveryDate < @DeliveryDateTo");
                // The To date is made inclusive by moving it one day on and comparing with <; for
                // example, To D keeps D 23:59 but not D+1 00:00. All given date conditions are
                // combined with AND.
                parameters.Add("@DeliveryDateTo", date.AddDays(1));
            }
            Dictionary<string, ScheduleDataSrch> result = new Dictionary<string, ScheduleDataSrch>();
            // loadData appends the ORDER BY and fills result.
            loadData(sql.ToString(), parameters, result);
            return result;
        }

        /// <summary>
        /// スケジュールに属する全スケジュールデータを取得します。
        /// </summary>
        /// <param name="scheduleNameIn">IN句用のスケジュール名文字列('名前1','名前2',...)のリスト</param>
        /// <returns>キー(スケジュール名+"SDD"+加工順)ごとのスケジュールデータ</returns>
        public Dictionary<string, ScheduleDataSrch> LoadScheduleData(List<string> scheduleNameIn)
        {
            Dictionary<string, ScheduleDataSrch> result = new Dictionary<string, ScheduleDataSrch>();
            foreach (string nameIn in scheduleNameIn)
            {
                if (string.IsNullOrEmpty(nameIn)) continue;
                // Each list is appended after WHERE 1 = 1 and run without parameters. loadData
                // merges every batch into the shared result, and a repeated key keeps the later
                // row.
                loadData(SelectDataSql + " AND S.ScheduleName IN (" + nameIn + ")", null, result);
            }
            return result;
        }

        #endregion

        #region スケジュールの登録

        /// <summary>
        /// 登録するスケジュールを作成し、SDDに無いパーツのデータに登録エラーの状態ビットを立てます。
        /// </summary>
        /// <param name="workCenterNo">工程番号</param>
        /// <param name="machineName">機械名</param>
        /// <param name="scheduleName">スケジュール名</param>
        /// <param name="scheduleDataList">登録するスケジュールデータ</param>
        /// <returns>スケジュール</returns>
        public ScheduleCrt PreCreate(string workCenterNo, string machineName, string scheduleName, List<ScheduleDataCrt> scheduleDataList)
        {
            List<string> partNames = scheduleDataList.ConvertAll(data => data.PartName);
            // One lookup covers all part names, using the same manager. Any name not in the
            // returned list is treated as missing.
            List<string> existNames = new IntegratedDb(_manager).LoadExistDataName(partNames);
            foreach (ScheduleDataCrt data in scheduleDataList)
            {
                if (!existNames.Contains(data.PartName))
                {
                    // The |= keeps any status bits already set. The items are modified in place,
                    // so the caller's list carries the flags that Create later checks.
                    data.Status |= ScheduleDataCrt.StatusRegistError;
                }
            }
            // Only the header object is built here. Nothing is written to the database.
            return new ScheduleCrt { ScheduleName = scheduleName, WorkCenterNo = workCenterNo, MachineName = machineName };
        }

        /// <summary>
        /// スケジュールとスケジュールデータを登録します。スケジュールが既にある場合はデータを末尾に追加します。
        /// 登録エラーの状態ビットが立っているデータは登録しません。
        /// </summary>
        /// <param name="scheduleDataList">スケジュールとそのデータ</param>
        public void Create(KeyValuePair<ScheduleCrt, List<ScheduleDataCrt>> scheduleDataList)
        {
            ScheduleCrt schedule = scheduleDataList.Key;
            // The header is inserted only when it is missing, so calling Create again with the
            // same name appends data instead of failing.
            if (!IsExist(schedule.ScheduleName))
            {
                // int.Parse throws if the header's WorkCenterNo text is not an integer.
                _manager.Execute("INSERT INTO BVSDD_SDD_SCHEDULE (ScheduleName, WorkCenterNo, MachineName) VALUES (@ScheduleName, @WorkCenterNo, @MachineName)",
                    new Dictionary<string, object>
                    {
                        { "@ScheduleName", schedule.ScheduleName },
                        { "@WorkCenterNo", int.Parse(schedule.WorkCenterNo, CultureInfo.InvariantCulture) },
                        { "@MachineName", schedule.MachineName }
                    });
            }
            // Numbering continues after the current highest OrderNo; for example, existing orders
            // 1..4 make the first new row 5.
            List<Dictionary<string, object>> rows = _manager.SelectRows(
                "SELECT MAX(OrderNo) AS OrderNo FROM BVSDD_SDD_SCHEDULE_DATA WHERE ScheduleName = @ScheduleName",
                new Dictionary<string, object> { { "@ScheduleName", schedule.ScheduleName } });
            // A schedule with no data has a null MAX, which is treated as 0, so its first row gets
            // 1.
            int orderNo = rows.Count == 0 || rows[0]["OrderNo"] == null ? 0 : Convert.ToInt32(rows[0]["OrderNo"], CultureInfo.InvariantCulture);
            foreach (ScheduleDataCrt data in scheduleDataList.Value)
            {
                // Flagged rows are skipped without using up a number. With three new rows whose
                // middle one is flagged, the other two get 5 and 6 with no gap.
                if ((data.Status & ScheduleDataCrt.StatusRegistError) != 0) continue;

                orderNo++;
                // ScheduleTime and both quantities start at 0. OperatingCondition, StartTime and
                // EndTime are not given values here.
                _manager.Execute(@"
INSERT INTO BVSDD_SDD_SCHEDULE_DATA
    (ScheduleName, OrderNo, PartName, LayoutName, ProductNo, DeliveryDate, ProductQuantity, ScheduleTime, NonDefectiveQuantity, DefectiveQuantity)
VALUES
    (@ScheduleName, @OrderNo, @PartName, @LayoutName, @ProductNo, @DeliveryDate, @ProductQuantity, 0, 0, 0)",
                    new Dictionary<string, object>
                    {
                        { "@ScheduleName", schedule.ScheduleName },
                        { "@OrderNo", orderNo },
                        { "@PartName", data.PartName },
                        { "@LayoutName", data.LayoutName },
                        { "@ProductNo", data.ProductNo },
                        { "@DeliveryDate", data.DeliveryDate },
                        { "@ProductQuantity", data.ProductQuantity }
                    });
            }
        }

        #endregion

        #region スケジュールの編集

        /// <summary>
        /// スケジュールを別名で複写します。データの運転結果は未仕掛に戻します。
        /// </summary>
        /// <param name="scheduleNameFrom">複写元のスケジュール名</param>
        /// <param name="scheduleNameTo">複写先のスケジュール名</param>
        public void Copy(string scheduleNameFrom, string scheduleNameTo)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object> { { "@From", scheduleNameFrom }, { "@To", scheduleNameTo } };
            // The header is copied first. If @From does not exist, both INSERT ... SELECT
            // statements insert no rows.
            _manager.Execute(@"
INSERT INTO BVSDD_SDD_SCHEDULE (ScheduleName, WorkCenterNo, MachineName)
SELECT @To, WorkCenterNo, MachineName FROM BVSDD_SDD_SCHEDULE WHERE ScheduleName = @From", parameters);
            // OrderNo values are copied unchanged and the quantities are set to 0.
            // OperatingCondition, StartTime and EndTime are not copied, so the copy has no run
            // state.
            _manager.Execute(@"
INSERT INTO BVSDD_SDD_SCHEDULE_DATA
    (ScheduleName, OrderNo, PartName, LayoutName, ProductNo, DeliveryDate, ProductQuantity, ScheduleTime, NonDefectiveQuantity, DefectiveQuantity)
SELECT @To, OrderNo, PartName, LayoutName, ProductNo, DeliveryDate, ProductQuantity, ScheduleTime, 0, 0
FROM BVSDD_SDD_SCHEDULE_DATA WHERE ScheduleName = @From", parameters);
        }

        /// <summary>
        /// スケジュールとそのデータを削除します。
        /// </summary>
        /// <param name="scheduleName">スケジュール名</param>
        public void Delete(string scheduleName)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object> { { "@ScheduleName", scheduleName } };
            // Data rows are removed before the header, so a header never disappears while its data
            // rows remain.
            _manager.Execute("DELETE FROM BVSDD_SDD_SCHEDULE_DATA WHERE ScheduleName = @ScheduleName", parameters);
            _manager.Execute("DELETE FROM BVSDD_SDD_SCHEDULE WHERE ScheduleName = @ScheduleName", parameters);
        }

        /// <summary>
        /// スケジュールデータを1件削除し、後続データの加工順を詰めます
        /// (vSDD側も削除後にSDDの加工順を1からの連番に詰めるため)。
        /// </summary>
        /// <param name="scheduleName">スケジュール名</param>
        /// <param name="order">加工順</param>
        public void DeleteData(string scheduleName, int order)
        {
            Dictionary<string, object> parameters = dataKey(scheduleName, order);
            // The key is the schedule name plus the order number, which together name a single
            // data row.
            _manager.Execute("DELETE FROM BVSDD_SDD_SCHEDULE_DATA WHERE ScheduleName = @ScheduleName AND OrderNo = @OrderNo", parameters);
            // Moving later rows down by one keeps the order contiguous; for example, deleting 3
            // from 1..5 renumbers 4 and 5 to 3 and 4. The shift runs whether or not a row was
            // deleted.
            _manager.Execute("UPDATE BVSDD_SDD_SCHEDULE_DATA SET OrderNo = OrderNo - 1 WHERE ScheduleName = @ScheduleName AND OrderNo > @OrderNo", parameters);
        }

        /// <summary>
        /// スケジュール名を変更します。
        /// </summary>
        /// <param name="scheduleNameFrom">変更前のスケジュール名</param>
        /// <param name="scheduleNameTo">変更後のスケジュール名</param>
        public void Rename(string scheduleNameFrom, string scheduleNameTo)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object> { { "@From", scheduleNameFrom }, { "@To", scheduleNameTo } };
            // Data rows are renamed before the header, the same sequence Delete uses.
            _manager.Execute("UPDATE BVSDD_SDD_SCHEDULE_DATA SET ScheduleName = @To WHERE ScheduleName = @From", parameters);
            _manager.Execute("UPDATE BVSDD_SDD_SCHEDULE SET ScheduleName = @To WHERE ScheduleName = @From", parameters);
        }

        /// <summary>
        /// スケジュールデータの納期と生産数を更新します。
        /// </summary>
        /// <param name="scheduleName">スケジュール名</param>
        /// <param name="orderNo">加工順</param>
        /// <param name="deliveryDate">納期</param>
        /// <param name="productQuantity">生産数 (null のときは変えない)</param>
        public void Update(string scheduleName, int orderNo, string deliveryDate, int? productQuantity)
        {
            Dictionary<string, object> parameters = dataKey(scheduleName, orderNo);
            // An empty string becomes null and clears DeliveryDate. Other text is passed as a
            // string for the database to convert.
            parameters.Add("@DeliveryDate", string.IsNullOrEmpty(deliveryDate) ? null : deliveryDate);
            parameters.Add("@ProductQuantity", productQuantity);
            // COALESCE keeps the stored quantity when productQuantity is null. DeliveryDate is
            // always overwritten.
            _manager.Execute(@"
UPDATE BVSDD_SDD_SCHEDULE_DATA SET DeliveryDate = @DeliveryDate, ProductQuantity = COALESCE(@ProductQuantity, ProductQuantity)
WHERE ScheduleName = @ScheduleName AND OrderNo = @OrderNo", parameters);
        }

        /// <summary>
        /// スケジュールデータを仕掛中にし、開始日時を記録します(再開始に備え終了日時は消去)。
        /// </summary>
        /// <param name="scheduleName">スケジュール名</param>
        /// <param name="orderNo">加工順</param>
        public void UpdateProcessStart(string scheduleName, int orderNo)
        {
            Dictionary<string, object> parameters = dataKey(scheduleName, orderNo);
            // Condition 9 (OperationReserved) marks the row as started.
            parameters.Add("@OperatingCondition", OperationReserved);
            // GETDATE uses the database server's clock. EndTime is cleared so that a restarted row
            // does not show the end of an earlier run.
            _manager.Execute(@"
UPDATE BVSDD_SDD_SCHEDULE_DATA SET OperatingCondition = @OperatingCondition, StartTime = GETDATE(), EndTime = NULL
WHERE ScheduleName = @ScheduleName AND OrderNo = @OrderNo", parameters);
        }

        /// <summary>
        /// スケジュールデータの生産結果(良品数・不良数)と終了日時を記録します。
        /// </summary>
        /// <param name="scheduleName">スケジュール名</param>
        /// <param name="orderNo">加工順</param>
        /// <param name="nonDefective">良品数</param>
        /// <param name="defective">不良数</param>
        public void UpdateProcessreResult(string scheduleName, int orderNo, int nonDefective, int defective)
        {
            Dictionary<string, object> parameters = dataKey(scheduleName, orderNo);
            parameters.Add("@NonDefectiveQuantity", nonDefective);
            parameters.Add("@DefectiveQuantity", defective);
            // This sets EndTime but not OperatingCondition, so the row keeps its current condition
            // until UpdateProcessFinish is called.
            _manager.Execute(@"
UPDATE BVSDD_SDD_SCHEDULE_DATA SET NonDefectiveQuantity = @NonDefectiveQuantity, DefectiveQuantity = @DefectiveQuantity, EndTime = GETDATE()
WHERE ScheduleName = @ScheduleName AND OrderNo = @OrderNo", parameters);
        }

        /// <summary>
        /// スケジュールデータを終了にします。終了日時が未記録なら記録します。
        /// </summary>
        /// <param name="scheduleName">スケジュール名</param>
        /// <param name="orderNo">加工順</param>
        public void UpdateProcessFinish(string scheduleName, int orderNo)
        {
            Dictionary<string, object> parameters = dataKey(scheduleName, orderNo);
            parameters.Add("@OperatingCondition", OperationFinished);
            // ISNULL keeps an EndTime already set by UpdateProcessreResult. The server time is
            // used only when no end time exists.
            _manager.Execute(@"
UPDATE BVSDD_SDD_SCHEDULE_DATA SET OperatingCondition = @OperatingCondition, EndTime = ISNULL(EndTime, GETDATE())
WHERE ScheduleName = @ScheduleName AND OrderNo = @OrderNo", parameters);
        }

        /// <summary>
        /// スケジュールデータの加工順を変更します。
        /// </summary>
        /// <param name="workCenterNo">工程番号</param>
        /// <param name="scheduleName">スケジュール名</param>
        /// <param name="order">変更前の加工順 → 変更後の加工順</param>
        public void ChangeDataOrder(string workCenterNo, string scheduleName, SortedDictionary<int, int> order)
        {
            // 入替えで重複しないよう、一旦負の値へ変更してから正に戻す
            foreach (KeyValuePair<int, int> change in order)
            {
                // SortedDictionary visits old orders in ascending order. Each one moves to the
                // negated new order, so swapping {2→3, 3→2} sets 2 to -3 and then 3 to -2, and no
                // two rows share a positive number partway through.
                Dictionary<string, object> parameters = dataKey(scheduleName, change.Key);
                parameters.Add("@NewOrderNo", -change.Value);
                // The work center subquery leaves rows untouched when the schedule's header has a
                // different work center. int.Parse runs again on every pass.
                parameters.Add("@WorkCenterNo", int.Parse(workCenterNo, CultureInfo.InvariantCulture));
                _manager.Execute(@"
UPDATE BVSDD_SDD_SCHEDULE_DATA SET OrderNo = @NewOrderNo
WHERE ScheduleName = @ScheduleName AND OrderNo = @OrderNo
    AND ScheduleName IN (SELECT ScheduleName FROM BVSDD_SDD_SCHEDULE WHERE WorkCenterNo = @WorkCenterNo)", parameters);
            }
            // The final pass negates every negative OrderNo left in the schedule, turning -3 and
            // -2 into 3 and 2. This pass has no work center filter.
            _manager.Execute("UPDATE BVSDD_SDD_SCHEDULE_DATA SET OrderNo = -OrderNo WHERE ScheduleName = @ScheduleName AND OrderNo < 0",
                new Dictionary<string, object> { { "@ScheduleName", scheduleName } });
        }

        #endregion

        #region 内部処理

        /// <summary>
        /// スケジュールデータを検索し、結果に追加します。
        /// </summary>
        /// <param name="sql">SQL文</param>
        /// <param name="parameters">パラメータ</param>
        /// <param name="result">追加先(キーはスケジュール名+"SDD"+加工順)</param>
        private void loadData(string sql, Dictionary<string, object> parameters, Dictionary<string, ScheduleDataSrch> result)
        {
            // ORDER BY is added after the caller's conditions, so the SQL passed in must end
            // inside its WHERE clause. Rows come back grouped by schedule and ascending by order.
            foreach (Dictionary<string, object> row in _manager.SelectRows(sql + " ORDER BY S.ScheduleName, D.OrderNo", parameters))
            {
                // Every column becomes a string. Nulls, including Parts or BendPrograms columns
                // with no matching row in the LEFT JOINs, become empty strings.
                ScheduleDataSrch data = new ScheduleDataSrch
                {
                    ScheduleName = (string)row["ScheduleName"],
                    WorkCenterNo = toText(row["WorkCenterNo"]),
                    MachineName = (string)row["MachineName"],
                    DataOrderNo = toText(row["OrderNo"]),
                    DataOperationgCondition = toText(row["OperatingCondition"]),
                    DataDeliveryDate = toDateText(row["DeliveryDate"]),
                    DataProductQuantity = toText(row["ProductQuantity"]),
                    DataStartTime = toDateText(row["StartTime"]),
                    DataEndTime = toDateText(row["EndTime"]),
                    DataNonDefectiveQuantity = toText(row["NonDefectiveQuantity"]),
                    DataDefectiveQuantity = toText(row["DefectiveQuantity"]),
                    DataScheduleTime = toText(row["ScheduleTime"]),
                    Comment = toText(row["Comment"]),
                    PartMaterialName = toText(row["PartMaterialName"]),
                    ProgramMaterialName = toText(row["ProgramMaterialName"]),
                    Thickness = toText(row["Thickness"]),
                    Material = toText(row["Material"]),
                    PunchNo = toText(row["PunchNo"]),
                    DaiNo = toText(row["DaiNo"]),
                    DevX = toText(row["DevX"]),
                    DevY = toText(row["DevY"]),
                    ProgramName = toText(row["ProgramName"]),
                    LastWriteTimeProgram = toDateText(row["ProgramUpdateTime"]),
                    LastWriteTimePart = toDateText(row["PartUpdateTime"])
                };
                // The key joins name, "SDD" and the order number; for example, schedule "ABC"
                // order 2 gives "ABCSDD2". A repeated key keeps the later row.
                result[data.ScheduleName + "SDD" + data.DataOrderNo] = data;
            }
        }

        /// <summary>
        /// スケジュールデータを特定するパラメータを作成します。
        /// </summary>
        /// <param name="scheduleName">スケジュール名</param>
        /// <param name="orderNo">加工順</param>
        /// <returns>@ScheduleName, @OrderNo</returns>
        private static Dictionary<string, object> dataKey(string scheduleName, int orderNo)
        {
            // These are the parameter names used by the WHERE clause of every single-row
            // statement.
            return new Dictionary<string, object> { { "@ScheduleName", scheduleName }, { "@OrderNo", orderNo } };
        }

        /// <summary>
        /// LIKE条件(*→%, ?→_)を追加します。値が空の場合は追加しません。
        /// </summary>
        private static void addLikeCondition(StringBuilder sql, Dictionary<string, object> parameters, string column, string name, string value)
        {
            if (string.IsNullOrEmpty(value)) return;
            // The column name is written into the SQL text, while the value stays a parameter.
            sql.AppendLine(" AND " + column + " LIKE " + name);
            // For example, "A*-?" becomes "A%-_".
            parameters.Add(name, value.Replace('*', '%').Replace('?', '_'));
        }

        /// <summary>
        /// yyyy/MM/dd 形式の日付を解析します。
        /// </summary>
        private static bool tryParseDate(string value, out DateTime date)
        {
            // The format must match exactly with zero-padded month and day. Null, empty or
            // differently formatted text returns false.
            return DateTime.TryParseExact(value, "yyyy/MM/dd", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out date);
        }

        /// <summary>
        /// 値を文字列にします(null は空文字)。
        /// </summary>
        private static string toText(object value)
        {
            // Numbers are converted with the invariant culture, so the decimal separator is always
            // ".".
            return value == null ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 日時を yyyy-MM-dd HH:mm:ssZ 形式にします(null は空文字)。
        /// </summary>
        private static string toDateText(object value)
        {
            // The result is "yyyy-MM-dd HH:mm:ssZ". The value is formatted as stored, because the
            // pattern supplies the Z and no time-zone conversion is done.
            return value == null ? string.Empty
                : Convert.ToDateTime(value, CultureInfo.InvariantCulture).ToString(DateTimeFormatInfo.InvariantInfo.UniversalSortableDateTimePattern, CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
