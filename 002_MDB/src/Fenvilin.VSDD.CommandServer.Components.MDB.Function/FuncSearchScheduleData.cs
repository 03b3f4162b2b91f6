/*
 * Builds schedule lists for callers by reading schedule, schedule-data and component rows from the
 * local database into string dictionaries, then overlaying results from an SDD server when one is
 * configured. Each public search reads its rows and gives each record a data key built from
 * schedule name and orders. It then hands the keyed dictionary, together with SDD results keyed
 * the same way, to mergeSddOperationResult. The merge copies SDD values into matching records,
 * re-reads rows that SDD has but the first read lacked, and returns them sorted through
 * sortScheduleData. Component paths are cached in per-call dictionaries, so a component id is
 * resolved at most once per read loop. The two SearchScheduleData overloads are marked
 * Synchronized, so on one instance they run one at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using System.Globalization;

using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Sdd.Common;
using System.Text;
using log4net;


namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// Function object built from a FuncData, whose DBManager supplies the database handlers and
    /// whose CalledServerName forms the root of each built component path.
    /// </summary>
    public class FuncSearchScheduleData : BaseFunction
    {
        /// <summary>
        /// One log4net logger for the class, named after the declaring type; the search and merge
        /// methods log START/END pairs around their work.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Shared formatter whose UniversalSortableDateTimePattern turns each DateTime column into
        /// year-month-day hour:minute:second text with a trailing Z; the value is formatted as
        /// read, with no time-zone conversion.
        /// </summary>
        private System.Globalization.DateTimeFormatInfo dtfi = new System.Globalization.DateTimeFormatInfo();

        public FuncSearchScheduleData(FuncData funcData)
            :base(funcData)
        {
        }

        /// <summary>
        /// Searches schedules by the caller's conditions and selsavik type for the selsavik client
        /// path. Local rows are read and keyed, and SDD results are fetched only when an SDD server
        /// exists. The merge then runs with isSelsavikClient true, so SDD rows whose operating
        /// condition is "0" drop out and the result is sorted by part name first. Synchronized
        /// locks on the instance, so this overload and the other one never run at once on the same
        /// object.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public IList<IDictionary<string, string>> SearchScheduleData(CommandContext commandContext, IDictionary<string, string> conditions, int selsavikType)
        {
            log.Info("START");
            try
            {
                List<IDictionary<string, string>> result = new List<IDictionary<string, string>>();

                // Both handlers are fetched once and reused for every row; the component handler
                // is needed only to resolve part paths.
                var schedule = FuncData.DBManager.GetServerHandlingScheduleData();
                var component = FuncData.DBManager.GetServerHandlingComponent();

                //フルパス作成用の辞書（在ればSQL発行をせず取得）
                IDictionary<string, string> pathDic = new Dictionary<string, string>();

                //スケジュールデータ（DataKeyで検索を行う）
                Dictionary<string, IDictionary<string, string>> srchScheduleDict = new Dictionary<string, IDictionary<string, string>>();

                //パーツIDと絶対パスの辞書
                Dictionary<string, string> partIdVsPathDict = new Dictionary<string, string>();

                log.Info("IDbScheduleData.Search START");
                // The reader is disposed by the using block before the SDD search starts, so no
                // database reader stays open during that search.
                using (VSDDDataReader reader = schedule.Search(conditions, selsavikType))
                {
                    log.Info("IDbScheduleData.Search END");

                    log.Info("IDbScheduleData.Search:Read and set.make fullPath. START");
                    // Per row: convert it to a dictionary, attach PartsFullpath, then store it
                    // under makeDataKey(ScheduleName, ScheduleOrder, SddScheduleOrder);
                    // Dictionary.Add throws ArgumentException when two rows give the same key,
                    // which ends the search with that exception.
                    while (reader.Read())
                    {
                        IDictionary<string, string> scheduleRecord = null;
                        // Each row becomes a fresh dictionary of strings; nullable columns come
                        // back as empty strings and a null SDD order as "0", so key building later
                        // never meets DBNull.
                        setReaderToDictionary(reader, out scheduleRecord);
                        //スケジュールVSDD Key
                        string scheduleKey = String.Empty;

                        //フルパスの作成
                        string fullPath = String.Empty;
                        string partId = scheduleRecord["ComponentID"];
                        // partIdVsPathDict is checked first. On a miss, idToFullPath resolves the
                        // path, consulting its own pathDic cache, and the result is stored so the
                        // next row with the same ComponentID skips the lookup. An empty
                        // ComponentID yields an empty path, which is still stored under the empty
                        // key.
                        if (partIdVsPathDict.TryGetValue(partId, out fullPath))
                        {
                            scheduleRecord["PartsFullpath"] = fullPath;
                        }
                        else
                        {
                            string path = idToFullPath(component, scheduleRecord["ComponentID"], scheduleRecord["Name"], scheduleRecord["Type"], ref pathDic);
                            scheduleRecord["PartsFullpath"] = path;
                            partIdVsPathDict.Add(partId, path);
                        }

                        //スケジュールKey
                        scheduleKey = makeDataKey(scheduleRecord["ScheduleName"], scheduleRecord["ScheduleOrder"], scheduleRecord["SddScheduleOrder"]);

                        //スケジュールのリストに対するkey（簡易な重複チェック用）
                        srchScheduleDict.Add(scheduleKey, scheduleRecord);
                    }
                    log.Info("IDbScheduleData.Search:Read and set.make fullPath. END");
                }

                // Without an SDD server an empty dictionary is passed on, so the merge re-reads
                // nothing and only sorts the local rows.
                Dictionary<string, ScheduleDataSrch> sddResutlDict = null;

                //vSDD検索終了後、SDD検索
                if (ComSddScheduleController.IsExistSddServer)
                {
                    log.Info("searchSddScheduleData. START");
                    //SDD検索
                    sddResutlDict = searchSddScheduleData(conditions);
                    log.Info("searchSddScheduleData. END");
                }
                else
                {
                    sddResutlDict = new Dictionary<string, ScheduleDataSrch>();
                }

                // The merge works on srchScheduleDict in place: rows filtered out by operating
                // condition "0" are removed and SDD-only rows are added before sorting.
                log.Info("mergeSddOperationResult. START");

                //vSDDで取得したスケジュール情報にSDDマージする
                List<IDictionary<string, string>> retScheduleList = mergeSddOperationResult(srchScheduleDict, sddResutlDict, true);

                log.Info("mergeSddOperationResult. END");

                return retScheduleList;
            }
            finally
            {
                log.Info("END");
            }
        }

        /// <summary>
        /// SDDへの下書き保存が行われたパーツを検索する。
        /// Amnc側のスケジュール一覧が下書きなのかどうか見分けるため。
        /// </summary>
        internal IList<IDictionary<string, string>> SearchScheduleDataRegistedSddPart()
        {
            // Lists every schedule row that LoadSddData returns and marks whether SDD also holds
            // it. Distinct schedule names are collected, the SDD controller is asked for those
            // names, and the merge turns SddMergedFlg from "0" to "1" on each record SDD matched.
            log.Info("START");
            try
            {
                IList<IDictionary<string, string>> result = null;

                var schedule = FuncData.DBManager.GetServerHandlingScheduleData();
                var component = FuncData.DBManager.GetServerHandlingComponent();

                //フルパス作成用の辞書（在ればSQL発行をせず取得）
                IDictionary<string, string> pathDic = new Dictionary<string, string>();

                //スケジュールデータ（DataKeyで検索を行う）
                Dictionary<string, IDictionary<string, string>> srchScheduleDict = new Dictionary<string, IDictionary<string, string>>();

                //パーツIDと絶対パスの辞書
                Dictionary<string, string> partIdVsPathDict = new Dictionary<string, string>();

                //スケジュール名リスト
                List<string> scheduleNameList = new List<string>();
                {
                    // Reads the rows LoadSddData returns without extra filter text; the merge
                    // later calls the same method with a condition string appended.
                    using (VSDDDataReader reader = schedule.LoadSddData())
                    {
                        while (reader.Read())
                        {
                            IDictionary<string, string> scheduleRecord = null;
                            setReaderToDictionary(reader, out scheduleRecord);

                            //スケジュールDataKey
                            string dataKey = String.Empty;

                            //フルパスの作成
                            string fullPath = String.Empty;
                            string partId = scheduleRecord["ComponentID"];
                            if (partIdVsPathDict.TryGetValue(partId, out fullPath))
                            {
                                scheduleRecord["PartsFullpath"] = fullPath;
                            }
                            else
                            {
                                string path = idToFullPath(component, scheduleRecord["ComponentID"], scheduleRecord["Name"], scheduleRecord["Type"], ref pathDic);
                                scheduleRecord["PartsFullpath"] = path;
                                partIdVsPathDict.Add(partId, path);
                            }

                            //スケジュール名リスト
                            if (!scheduleNameList.Contains(scheduleRecord["ScheduleName"]))
                            {
                                // The Contains check keeps names unique in first-seen order; with
                                // n names it scans up to n entries per row.
                                scheduleNameList.Add(scheduleRecord["ScheduleName"]);
                            }

                            // Every row starts as not merged; setSddToVsdd turns this to "1" only
                            // for records SDD also returns, which is how the caller tells the two
                            // apart.
                            scheduleRecord["SddMergedFlg"] = "0";

                            //スケジュールKey
                            dataKey = makeDataKey(scheduleRecord["ScheduleName"], scheduleRecord["ScheduleOrder"], scheduleRecord["SddScheduleOrder"]);

                            //スケジュールのリストに対するkey（簡易な重複チェック用）
                            srchScheduleDict.Add(dataKey, scheduleRecord);
                        }
                    }

                    // With no names there is nothing to ask SDD for, so an empty list is returned
                    // without creating the controller.
                    if (0 < scheduleNameList.Count)
                    {
                        //10件ごとに区切ったリスト
                        List<string> inIdList = DBHandlingUtil.makeIDListStrSeparate(scheduleNameList);

                        // The name batches go to LoadScheduleData, and the merge looks its results
                        // up by their dictionary keys, so the controller's keys must follow the
                        // makeDataKey format to match anything.
                        ComSddScheduleController sddContoller = new ComSddScheduleController(FuncData);
                        Dictionary<string, ScheduleDataSrch> scheduleDateDict = sddContoller.LoadScheduleData(inIdList);

                        // isSelsavikClient is false here, so no rows are dropped for operating
                        // condition "0", LastWriteTime is cleared on merged rows, and sorting
                        // ignores part names.
                        result = mergeSddOperationResult(srchScheduleDict, scheduleDateDict, false);
                    }
                    else
                    {
                        result = new List<IDictionary<string, string>>();
                    }
                }

                return result;
            }
            finally
            {
                log.Info("END");
            }
        }

        /// <summary>
        /// Searches the data of one schedule by id. Rows come from SelectInSchedule and use their
        /// own field set, with PartName instead of Name and no path. This works because the merge
        /// below runs with isSelsavikClient false, and the sort then never reads Name. The schedule
        /// name looked up afterwards is the only SDD search condition.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public IList<IDictionary<string, string>> SearchScheduleData(CommandContext commandContext, string scheduleId)
        {
            log.Info("START");
            try
            {
                // The public id is turned into the database id once, and the same real id is used
                // for both queries below.
                scheduleId = Schedule.GetRealId(scheduleId);

                // スケジュールデータ(DataKeyで検索を行うので、辞書で保持する)
                Dictionary<string, IDictionary<string, string>> srchScheduleDict = new Dictionary<string, IDictionary<string, string>>();

                using (VSDDDataReader reader = this.FuncData.DBManager.GetServerHandlingScheduleData().SelectInSchedule(scheduleId))
                {
                    while (reader.Read())
                    {
                        // Unlike setReaderToDictionary, this mapping is built inline and covers
                        // only schedule-data fields, without folder, work center or tool detail.
                        IDictionary<string, string> scheduleRecord = new Dictionary<string, string>();

                        //スケジュールデータ（DataKeyで検索を行う）
                        scheduleRecord["ComponentID"] = Component.GetPublicId(reader.GetString("COMPONENTID"));

                        //ソート順がないデータもあるからNULLの可能性がある。
                        int sddOrderNo = 0;
                        // A null SddScheduleOrder leaves sddOrderNo at 0 and stores "0", so the
                        // row is treated as local both for the name choice and for makeDataKey.
                        if (reader.GetValue("SddScheduleOrder") is DBNull)
                        {
                            scheduleRecord["SddScheduleOrder"] = "0";
                        }
                        else
                        {
                            sddOrderNo = reader.GetInt32("SddScheduleOrder");
                            scheduleRecord["SddScheduleOrder"] = sddOrderNo.ToString();
                        }

                        //SDDで登録されたものの場合DataNameを入れ、Component.Nameは使用しない
                        string partName = String.Empty;
                        // Example: SddScheduleOrder 3 takes the DataName column, while 0 or null
                        // takes the component NAME column.
                        if (sddOrderNo > 0)
                        {
                            partName = reader.GetString("DataName");
                        }
                        else
                        {
                            partName = reader.GetString("NAME");
                        }

                        scheduleRecord["PartName"] = partName;
                        scheduleRecord["ScheduleName"] = reader.GetString("ScheduleName");
                        scheduleRecord["Type"] = reader.GetString("TYPE");
                        scheduleRecord["Comment"] = reader.GetString("COMMENT");

                        // Ids are converted back to their public form with each type's GetPublicId
                        // before leaving this layer.
                        scheduleRecord["ScheduleDataID"] = ScheduleData.GetPublicId(reader.GetString("ScheduleDataID"));
                        scheduleRecord["ScheduleID"] = Schedule.GetPublicId(reader.GetString("ScheduleID"));
                        scheduleRecord["ProgramID"] = Program.GetPublicId(reader.GetString("ProgramID"));

                        scheduleRecord["ScheduleOrder"] = reader.GetInt32("ScheduleOrder").ToString();
                        scheduleRecord["MachineName"] = reader.GetString("MachineName");
                        scheduleRecord["LayoutName"] = reader.GetString("LayoutName");
                        scheduleRecord["ProductionNumber"] = reader.GetString("ProductionNumber");
                        scheduleRecord["LotGroupNumber"] = reader.GetString("LotGroupNumber");
                        scheduleRecord["LotNumber"] = reader.GetString("LotNumber");
                        scheduleRecord["ProductionQuantity"] = reader.GetInt32("ProductionQuantity").ToString();
                        Object objDeliveryDate = reader.GetValue("DeliveryDate");
                        // DeliveryDate, CreationTime and LastWriteTime are cast without a DBNull
                        // check, so these columns must hold values; the nullable time columns
                        // below map null to an empty string instead.
                        scheduleRecord["DeliveryDate"] = ((DateTime)objDeliveryDate).ToString(this.dtfi.UniversalSortableDateTimePattern);
                        scheduleRecord["ScheduledTime"] = reader.GetInt32("ScheduledTime").ToString();

                        //以下日時項目はSTG用テーブルから出力する
                        Object objSchedStartTime = reader.GetValue("ScheduledStartTime");
                        if (objSchedStartTime is DBNull)
                        {
                            scheduleRecord["ScheduledStartTime"] = string.Empty;
                        }
                        else
                        {
                            scheduleRecord["ScheduledStartTime"] = ((DateTime)objSchedStartTime).ToString(this.dtfi.UniversalSortableDateTimePattern);
                        }

                        Object objSchedEndTime = reader.GetValue("ScheduledEndTime");
                        if (objSchedEndTime is DBNull)
                        {
                            scheduleRecord["ScheduledEndTime"] = string.Empty;
                        }
                        else
                        {
                            scheduleRecord["ScheduledEndTime"] = ((DateTime)objSchedEndTime).ToString(this.dtfi.UniversalSortableDateTimePattern);
                        }

                        scheduleRecord["OperatingConditions"] = reader.GetInt32("OperatingConditions").ToString();
                        Object objStartTime = reader.GetValue("StartTime");
                        if (objStartTime is DBNull)
                        {
                            scheduleRecord["StartTime"] = string.Empty;
                        }
                        else
                        {
                            scheduleRecord["StartTime"] = ((DateTime)objStartTime).ToString(this.dtfi.UniversalSortableDateTimePattern);
                        }

                        Object objEndTime = reader.GetValue("EndTime");
                        if (objEndTime is DBNull)
                        {
                            scheduleRecord["EndTime"] = string.Empty;
                        }
                        else
                        {
                            scheduleRecord["EndTime"] = ((DateTime)objEndTime).ToString(this.dtfi.UniversalSortableDateTimePattern);
                        }

                        scheduleRecord["NonDefectiveQuantity"] = reader.GetInt32("NonDefectiveQuantity").ToString();
                        scheduleRecord["DefectiveQuantity"] = reader.GetInt32("DefectiveQuantity").ToString();

                        Object objCreationTime = reader.GetValue("CreationTime");
                        scheduleRecord["CreationTime"] = ((DateTime)objCreationTime).ToString(this.dtfi.UniversalSortableDateTimePattern);
                        Object objLastWriteTime = reader.GetValue("LastWriteTime");
                        scheduleRecord["LastWriteTime"] = ((DateTime)objLastWriteTime).ToString(this.dtfi.UniversalSortableDateTimePattern);

                        //DataKey作成
                        string dataKey = makeDataKey(scheduleRecord["ScheduleName"], scheduleRecord["ScheduleOrder"], scheduleRecord["SddScheduleOrder"]);
                        // Same key rule as the other searches; a repeated key makes Add throw.
                        srchScheduleDict.Add(dataKey, scheduleRecord);
                    }
                }

                //スケジュール名取得/SDD検索用
                string inputScheduleName = string.Empty;
                // The schedule name is fetched by a second query with the real id as the
                // @ScheduleID parameter; only the first row is read, the loop breaking after it.
                Hashtable params1 = new Hashtable();
                params1.Add("@ScheduleID", scheduleId);

                using (VSDDDataReader reader = this.FuncData.DBManager.GetServerHandlingSchedules().SelectScheduleFromId(params1))
                {
                    while (reader.Read())
                    {
                        inputScheduleName = reader.GetString("ScheduleName");
                        break;
                    }
                }

                Dictionary<string, ScheduleDataSrch> sddResutlDict = null;
                List<IDictionary<string, string>> retScheduleList = null;

                // If the id matched no schedule row, the name stays empty and an empty list is
                // returned, even when rows were read above.
                if (!String.IsNullOrEmpty(inputScheduleName))
                {
                    //vSDD検索終了後、SDD検索
                    if (ComSddScheduleController.IsExistSddServer)
                    {
                        //SDD検索
                        ComSddScheduleController sddController = new ComSddScheduleController(this.FuncData);
                        // Only the schedule name argument is filled; the seven other conditions
                        // are passed as empty strings in the same positional order
                        // searchSddScheduleData uses.
                        sddResutlDict = sddController.SearchData(string.Empty, inputScheduleName, string.Empty, string.Empty, string.Empty, string.Empty,
                            string.Empty,
                            string.Empty);
                    }
                    else
                    {
                        sddResutlDict = new Dictionary<string, ScheduleDataSrch>();
                    }

                    //vSDDで取得したスケジュール情報にSDDマージする
                    retScheduleList = mergeSddOperationResult(srchScheduleDict, sddResutlDict, false);
                }
                else
                {
                    retScheduleList = new List<IDictionary<string, string>>();
                }

                return retScheduleList;
            }
            finally
            {
                log.Info("END");
            }
        }

        /// <summary>
        /// VSDB用DataReaderをスケジュール用の辞書に変換
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="schedule"></param>
        private void setReaderToDictionary(VSDDDataReader reader, out IDictionary<string, string> schedule)
        {
            // Maps one joined row of schedule, schedule-data and component columns into a new
            // dictionary whose values are all strings. Integers use ToString, dates use the
            // sortable pattern, and nullable text and date columns become empty strings. The out
            // parameter is assigned its new dictionary before any column is read.
            schedule = new Dictionary<string, string>();

            schedule["ScheduleID"] = Schedule.GetPublicId(reader.GetString("ScheduleID"));
            schedule["FolderID"] = Folder.GetPublicId(reader.GetString("FolderID"));
            schedule["ScheduleName"] = reader.GetString("ScheduleName");
            schedule["WorkCenterNo"] = reader.GetInt32("WorkCenterNo").ToString();
            schedule["WorkCenterName"] = reader.GetString("WorkCenterName");

            schedule["MachineNameSch"] = reader.GetString("MachineNameSch");
            schedule["SelsavikType"] = reader.GetInt32("SelsavikType").ToString();

            schedule["Category"] = reader.GetString("Category");
            schedule["CommentSch"] = reader.GetString("CommentSch");

            // TopDeliveryDate may be null and becomes empty, while the schedule-data DeliveryDate
            // further down is cast directly and must be present.
            Object objDelDate = reader.GetValue("TopDeliveryDate");
            if (objDelDate is DBNull)
            {
                schedule["TopDeliveryDate"] = string.Empty;
            }
            else
            {
                schedule["TopDeliveryDate"] = ((DateTime)objDelDate).ToString(this.dtfi.UniversalSortableDateTimePattern);
            }

            schedule["OperatingConditionsSch"] = reader.GetInt32("OperatingConditionsSch").ToString();

            Object objStTimeSch = reader.GetValue("StartTimeSch");
            if (objStTimeSch is DBNull)
            {
                schedule["StartTimeSch"] = string.Empty;
            }
            else
            {
                schedule["StartTimeSch"] = ((DateTime)objStTimeSch).ToString(this.dtfi.UniversalSortableDateTimePattern);
            }

            Object objEndTimeSch = reader.GetValue("EndTimeSch");
            if (objEndTimeSch is DBNull)
            {
                schedule["EndTimeSch"] = string.Empty;
            }
            else
            {
                schedule["EndTimeSch"] = ((DateTime)objEndTimeSch).ToString(this.dtfi.UniversalSortableDateTimePattern);
            }

            // CreationTimeSch and LastWriteTimeSch are cast without a null check, as are the two
            // schedule-data timestamps below.
            Object objCreationTimeSch = reader.GetValue("CreationTimeSch");
            schedule["CreationTimeSch"] = ((DateTime)objCreationTimeSch).ToString(this.dtfi.UniversalSortableDateTimePattern);

            Object objLastWriteTimeSch = reader.GetValue("LastWriteTimeSch");
            schedule["LastWriteTimeSch"] = ((DateTime)objLastWriteTimeSch).ToString(this.dtfi.UniversalSortableDateTimePattern);

            // Schedule-Data
            schedule["ScheduleDataID"] = ScheduleData.GetPublicId(reader.GetString("ScheduleDataID"));
            schedule["ProgramID"] = Program.GetPublicId(reader.GetString("ProgramID"));
            schedule["ScheduleOrder"] = reader.GetInt32("ScheduleOrder").ToString();

            schedule["MachineNameSchDt"] = reader.GetString("MachineNameSchDt");
            schedule["LayoutName"] = reader.GetString("LayoutName");
            schedule["ProductionNumber"] = reader.GetString("ProductionNumber");
            schedule["LotGroupNumber"] = reader.GetString("LotGroupNumber");
            schedule["LotNumber"] = reader.GetString("LotNumber");

            schedule["ProductionQuantity"] = reader.GetInt32("ProductionQuantity").ToString();

            Object objDeliveryDate = reader.GetValue("DeliveryDate");
            schedule["DeliveryDate"] = ((DateTime)objDeliveryDate).ToString(this.dtfi.UniversalSortableDateTimePattern);

            schedule["ScheduledTime"] = reader.GetInt32("ScheduledTime").ToString();

            Object objSchedStTime = reader.GetValue("ScheduledStartTime");
            if (objSchedStTime is DBNull)
            {
                schedule["ScheduledStartTime"] = string.Empty;
            }
            else
            {
                schedule["ScheduledStartTime"] = ((DateTime)objSchedStTime).ToString(this.dtfi.UniversalSortableDateTimePattern);
            }

            Object objSchedEndTime = reader.GetValue("ScheduledEndTime");
            if (objSchedEndTime is DBNull)
            {
                schedule["ScheduledEndTime"] = string.Empty;
            }
            else
            {
                schedule["ScheduledEndTime"] = ((DateTime)objSchedEndTime).ToString(this.dtfi.UniversalSortableDateTimePattern);
            }

            schedule["OperatingConditionsSchDt"] = reader.GetInt32("OperatingConditionsSchDt").ToString();

            Object objStTime = reader.GetValue("StartTimeSchDt");
            if (objStTime is DBNull)
            {
                schedule["StartTimeSchDt"] = string.Empty;
            }
            else
            {
                schedule["StartTimeSchDt"] = ((DateTime)objStTime).ToString(this.dtfi.UniversalSortableDateTimePattern);
            }

            Object objEndTime = reader.GetValue("EndTimeSchDt");
            if (objEndTime is DBNull)
            {
                schedule["EndTimeSchDt"] = string.Empty;
            }
            else
            {
                schedule["EndTimeSchDt"] = ((DateTime)objEndTime).ToString(this.dtfi.UniversalSortableDateTimePattern);
            }

            schedule["NonDefectiveQuantity"] = reader.GetInt32("NonDefectiveQuantity").ToString();
            schedule["DefectiveQuantity"] = reader.GetInt32("DefectiveQuantity").ToString();

            Object objCreationTimeSchDt = reader.GetValue("CreationTimeSchDt");
            schedule["CreationTimeSchDt"] = ((DateTime)objCreationTimeSchDt).ToString(this.dtfi.UniversalSortableDateTimePattern);

            Object objLastWriteTimeSchDt = reader.GetValue("LastWriteTimeSchDt");
            schedule["LastWriteTimeSchDt"] = ((DateTime)objLastWriteTimeSchDt).ToString(this.dtfi.UniversalSortableDateTimePattern);

            // Component
            schedule["ComponentID"] = Component.GetPublicId(reader.GetString("ComponentID"));
            schedule["Type"] = reader.GetString("Type");
            schedule["CommentCmp"] = reader.GetString("CommentCmp");
            schedule["Thickness"] = reader.GetString("Thickness");

            // Material fields, tool names, instance and program names go through ToString on the
            // raw value, so columns of types other than string are accepted as well.
            Object objMaterial = reader.GetValue("Material");
            if (objMaterial is DBNull)
            {
                schedule["Material"] = string.Empty;
            }
            else
            {
                schedule["Material"] = objMaterial.ToString();
            }

            Object objMaterialNameCmp = reader.GetValue("MaterialNameCmp");
            if (objMaterialNameCmp is DBNull)
            {
                schedule["MaterialNameCmp"] = string.Empty;
            }
            else
            {
                schedule["MaterialNameCmp"] = objMaterialNameCmp.ToString();
            }

            Object objMaterialNameTs = reader.GetValue("MaterialNameTs");
            if (objMaterialNameTs is DBNull)
            {
                schedule["MaterialNameTs"] = string.Empty;
            }
            else
            {
                schedule["MaterialNameTs"] = objMaterialNameTs.ToString();
            }

            Object objPunchName = reader.GetValue("PunchName");
            if (objPunchName is DBNull)
            {
                schedule["PunchName"] = string.Empty;
            }
            else
            {
                schedule["PunchName"] = objPunchName.ToString();
            }

            Object objDieName = reader.GetValue("DieName");
            if (objDieName is DBNull)
            {
                schedule["DieName"] = string.Empty;
            }
            else
            {
                schedule["DieName"] = objDieName.ToString();
            }

            schedule["OpenX"] = reader.GetString("OpenX");
            schedule["OpenY"] = reader.GetString("OpenY");

            Object objInstanceName = reader.GetValue("InstanceName");
            if (objInstanceName is DBNull)
            {
                schedule["InstanceName"] = string.Empty;
            }
            else
            {
                schedule["InstanceName"] = objInstanceName.ToString();
            }

            Object objProgName = reader.GetValue("ProgramName");
            if (objProgName is DBNull)
            {
                schedule["ProgramName"] = string.Empty;
            }
            else
            {
                schedule["ProgramName"] = objProgName.ToString();
            }

            Object objLastWriteTimeData = reader.GetValue("LastWriteTimeData");
            // The output key LastWriteTime is filled from the LastWriteTimeData column, not from a
            // column of the same name; setSddToVsdd later overwrites it on merged records.
            if (objLastWriteTimeData is DBNull)
            {
                schedule["LastWriteTime"] = string.Empty;
            }
            else
            {
                schedule["LastWriteTime"] = ((DateTime)objLastWriteTimeData).ToString(this.dtfi.UniversalSortableDateTimePattern);
            }


            #region SDD
            // The SDD order is stored from the raw value's ToString, so an integer column yields
            // text such as "3" that makeDataKey compares against "0".
            Object objSddOrderNo = reader.GetValue("SddScheduleOrder");
            if (objSddOrderNo is DBNull)
            {
                schedule["SddScheduleOrder"] = "0";  // NULLで処理をしていない箇所が多いので、ゼロで設定
            }
            else
            {
                schedule["SddScheduleOrder"] = objSddOrderNo.ToString();
            }

            // Example: order "0" reads the component Name column; order "3" reads DataName and
            // maps null to an empty string. This Name is the first element of the selsavik sort
            // key.
            if (String.Compare("0", schedule["SddScheduleOrder"]) == 0)
            {
                schedule["Name"] = reader.GetString("Name");
            }
            else
            {
                Object objName = reader.GetValue("DataName");
                if (objName is DBNull)
                {
                    schedule["Name"] = string.Empty;
                }
                else
                {
                    schedule["Name"] = objName.ToString();
                }
            }
            #endregion
        }

        /// <summary>
        /// Returns the path of a component and memoises it in pathDic by public id. An empty id
        /// returns an empty string with no lookup and no cache entry. Otherwise the public id is
        /// converted to the real id for FindComponentPath, and the result is prefixed with the
        /// server name: server SRV1 and path A\B give \\SRV1\Components\A\B. Add runs only after a
        /// ContainsKey miss, so a key is never added twice.
        /// </summary>
        private string idToFullPath(IDbComponent dbComponent, string componentId, string name, string type, ref IDictionary<string, string> pathDic)
        {
            if (String.IsNullOrEmpty(componentId))
            {
                return string.Empty;
            }

            // 存在する場合はパスを返却
            if (pathDic.ContainsKey(componentId))
            {
                return pathDic[componentId];
            }

            // パスの取得
            string retPath = string.Empty;

            // The database handler works with real ids, so the public id received here is
            // converted before the call.
            retPath = dbComponent.FindComponentPath(Component.GetRealId(componentId));

            // パスの作成
            string fullPath = string.Format(@"\\{0}\Components\{1}", this.FuncData.CalledServerName, retPath);

            // 辞書に追加
            pathDic.Add(componentId, fullPath);

            return fullPath;
        }
        #region SDDスケジュール検索

        /// <summary>
        /// Collects up to eight search conditions from the caller's dictionary, each missing key
        /// defaulting to an empty string. They are passed to the SDD controller in a fixed
        /// positional order: work center, schedule name, part name, layout, production number,
        /// delivery date, then delivery date from and to. Swapping two arguments would search the
        /// wrong fields. If no SDD server exists, an empty dictionary is returned before any
        /// condition is read.
        /// </summary>
        private Dictionary<string, ScheduleDataSrch> searchSddScheduleData(IDictionary<string, string> conditions)
        {
            log.Info("START");

            if (!ComSddScheduleController.IsExistSddServer)
            {
                return new Dictionary<string, ScheduleDataSrch>();
            }

            //（検索条件）納期
            string cdeliveryDate = string.Empty;
            // Each read is guarded by ContainsKey, so an absent condition keeps its empty default
            // rather than reaching the indexer.
            if (conditions.ContainsKey("DeliveryDate"))
            {
                cdeliveryDate = conditions["DeliveryDate"];
            }

            //（検索条件）納期FROM
            string cdeliveryDateFrom = string.Empty;
            if (conditions.ContainsKey("DeliveryDateFrom"))
            {
                cdeliveryDateFrom = conditions["DeliveryDateFrom"];
            }

            //（検索条件）納期TO
            string cdeliveryDateTo = string.Empty;
            if (conditions.ContainsKey("DeliveryDateTo"))
            {
                cdeliveryDateTo = conditions["DeliveryDateTo"];
            }

            //（検索条件）レイアウト名
            string clayoutName = string.Empty;
            if (conditions.ContainsKey("LayoutName"))
            {
                clayoutName = conditions["LayoutName"];
            }

            //（検索条件）パーツ名
            string cpartsName = string.Empty;
            if (conditions.ContainsKey("PartsName"))
            {
                cpartsName = conditions["PartsName"];
            }

            //（検索条件）加工指示番号
            string cproductNo = string.Empty;
            if (conditions.ContainsKey("ProductionNumber"))
            {
                cproductNo = conditions["ProductionNumber"];
            }

            //（検索条件）スケジュール名
            string cscheduleName = string.Empty;
            if (conditions.ContainsKey("ScheduleName"))
            {
                cscheduleName = conditions["ScheduleName"];
            }

            //（検索条件）工程
            string cworkcenterno = string.Empty;
            if (conditions.ContainsKey("WorkCenterNo"))
            {
                cworkcenterno = conditions["WorkCenterNo"];
            }

            ComSddScheduleController sddController = new ComSddScheduleController(this.FuncData);
            Dictionary<string, ScheduleDataSrch> sddResutlDict = sddController.SearchData(cworkcenterno, cscheduleName, cpartsName, clayoutName, cproductNo,
                cdeliveryDate, cdeliveryDateFrom, cdeliveryDateTo);

            log.Info("END");
            return sddResutlDict;
        }

        /// <summary>
        /// 検索したスケジュール情報とSDDの検索結果をマージする
        /// </summary>
        /// <param name="schDtVsddDict">検索したスケジュール情報</param>
        /// <param name="schDtSddDict">SDDの検索結果</param>
        /// <param name="isSelsavikClient">SelsavikClientからの場合：true</param>
        /// <returns>マージ後スケジュール情報（ソート済み）</returns>
        private List<IDictionary<string, string>> mergeSddOperationResult(Dictionary<string, IDictionary<string, string>> schDtVsddDict,
            Dictionary<string, ScheduleDataSrch> schDtSddDict, bool isSelsavikClient)
        {
            // Combines local records with SDD results that share their data keys, working in place
            // on schDtVsddDict. In the first pass, each SDD record either updates the matching
            // local record through setSddToVsdd, or is set aside as SDD-only. On the selsavik path
            // it may instead be dropped together with its local record when its operating
            // condition is "0". In the second pass, SDD-only records are re-read locally in one
            // query, merged and added. Finally the whole dictionary is sorted.
            log.Info("START");
            //最終的にこのリストで返却。
            IList<IDictionary<string, string>> schRecordList = new List<IDictionary<string, string>>();

            // These handlers are used only by the re-read of SDD-only records below.
            var schedule = this.FuncData.DBManager.GetServerHandlingScheduleData();
            var component = this.FuncData.DBManager.GetServerHandlingComponent();

            //SDDのみデータの格納場所。
            Dictionary<string, ScheduleDataSrch> onlySddData = new Dictionary<string, ScheduleDataSrch>();

            //STG・SDDからデータを取得してマージ
            log.Info("Marge vSDD and SDD.START");
            // Each SDD entry is matched by its dictionary key, so SDD keys must be built the same
            // way makeDataKey builds local ones.
            foreach (KeyValuePair<string, ScheduleDataSrch> sddPair in schDtSddDict)
            {
                log.Info("SDD ScheduleData:" + sddPair.Key);
                string sddKey = sddPair.Key;
                ScheduleDataSrch target = sddPair.Value;

                string schName = target.ScheduleName;
                string dataOrder = target.DataOrderNo;
                string dataOpeCnd = target.DataOperationgCondition;

                //SelsavikClientからのアクセスで、且つSDDの加工判定が「0:スケジュール対象外」の場合、
                //無視して次のデータに行く
                if (isSelsavikClient && 0 == String.Compare(dataOpeCnd, "0", true))
                {
                    // Example on the selsavik path: an SDD record with condition "0", compared
                    // case-insensitively, removes the local record with the same key, so that row
                    // is absent from the result; Remove does nothing if there was none.
                    schDtVsddDict.Remove(sddKey);
                    log.Info("SDD scheduleData Finished.Remove vSDD Schedule data.");
                    continue;
                }

                IDictionary<string, string> matchedData = null;

                // A match copies SDD values onto the local record in place, so the record already
                // in schDtVsddDict changes and needs no re-adding.
                if (schDtVsddDict.TryGetValue(sddKey, out matchedData))
                {
                    // マージ対象のvSDDのデータを抽出
                    log.Info("Merge target vSDD ScheduleData" + matchedData.Keys);
                    setSddToVsdd(target, matchedData, isSelsavikClient);
                }
                else
                {
                    // The SDD-only key is rebuilt from name and SDD order, with "0" as the local
                    // order. For a nonzero SDD order, makeDataKey ignores the local order, so this
                    // equals the key the re-read row gets below: name S1 with SDD order 2 gives
                    // S1SDD2 both times. Two SDD entries giving the same key make Add throw.
                    string dataKey = makeDataKey(target.ScheduleName, "0", target.DataOrderNo);
                    onlySddData.Add(dataKey, target);
                }
            }

            //SDDのみにデータが登録されている場合はvSDDにもマージするために
            //改めて情報を取得している。
            if (0 < onlySddData.Count)
            {
                // The extra condition text is appended to LoadSddData's query. For entries (A, 2)
                // and (B'C, 5) it reads AND ( (S.ScheduleName='A' AND SD.SddScheduleOrder=2) OR
                // (S.ScheduleName='B''C' AND SD.SddScheduleOrder=5) ), spread over several lines.
                StringBuilder condSB = new StringBuilder();
                condSB.AppendLine(" AND (");
                bool first = true;
                foreach (ScheduleDataSrch target in onlySddData.Values)
                {
                    string schName = target.ScheduleName;
                    string dataOrder = target.DataOrderNo;
                    if (!first)
                    {
                        condSB.Append(" OR ");
                    }
                    else
                    {
                        first = false;
                    }

                    // The SDD order is parsed with the invariant culture and written as a plain
                    // integer; a non-integer DataOrderNo throws FormatException here.
                    int sddOrderNo = int.Parse(dataOrder, NumberStyles.Integer, CultureInfo.InvariantCulture);
                    // Single quotes in the schedule name are doubled to stay inside the SQL string
                    // literal, and a null name becomes empty.
                    condSB.AppendLine(String.Format(CultureInfo.InvariantCulture, "(S.ScheduleName='{0}' AND SD.SddScheduleOrder={1})", (schName ?? string.Empty).Replace("'", "''"), sddOrderNo));
                }

                condSB.AppendLine(")");

                IDictionary<string, string> pathDict = new Dictionary<string, string>();
                // pathDict is new for this pass, so paths cached during the first read are not
                // reused here.
                using (VSDDDataReader reader = schedule.LoadSddData(condSB.ToString()))
                {
                    while (reader.Read())
                    {
                        IDictionary<string, string> schRecord = null;
                        setReaderToDictionary(reader, out schRecord);
                        schRecord["PartsFullpath"] = idToFullPath(component, schRecord["ComponentID"],
                            schRecord["Name"], schRecord["Type"], ref pathDict);
                        // The re-read row is keyed by the same rule; with its nonzero SDD order,
                        // the key matches the onlySddData entry it was requested for.
                        string key = makeDataKey(schRecord["ScheduleName"], schRecord["ScheduleOrder"], schRecord["SddScheduleOrder"]);

                        //SDDも検索した場合リストに格納
                        ScheduleDataSrch target = onlySddData[key];
                        // The row is merged before it is added to schDtVsddDict; Add throws if
                        // that key is already present.
                        setSddToVsdd(target, schRecord, isSelsavikClient);
                        schDtVsddDict.Add(key, schRecord);
                        log.InfoFormat("Re-search vSDD and merge.vSDD Key:{0}", key);
                    }
                }
            }

            log.Info("Marge vSDD and SDD.END");

            // Sorting comes last so that re-read rows and updated values take part in the order.
            log.Info("Marged list sort.START");
            //スケジュールリストをソート処理。
            List<IDictionary<string, string>> rsltList = this.sortScheduleData(schDtVsddDict, isSelsavikClient);

            log.Info("Marged list sort.END");

            log.Info("END");
            return rsltList;
        }

        /// <summary>
        /// Orders records by a tuple key through a SortedDictionary. On the selsavik path the order
        /// is part Name, then ScheduleName, then numeric ScheduleOrder. Otherwise the first element
        /// is empty for all records, so only ScheduleName and ScheduleOrder count. The order is
        /// parsed with int.Parse, so 9 sorts before 10. Two records with an equal tuple make Add
        /// throw ArgumentException.
        /// </summary>
        private List<IDictionary<string, string>> sortScheduleData(Dictionary<string, IDictionary<string, string>> schDtVsddDict, bool isSelsavikClient)
        {
            // Tuple comparison goes element by element with the default comparer, so the string
            // elements use culture-sensitive ordering.
            SortedDictionary<Tuple<string, string, int>, IDictionary<string, string>> sortedSchList = new SortedDictionary<Tuple<string, string, int>, IDictionary<string, string>>();

            foreach (IDictionary<string, string> schRecord in schDtVsddDict.Values)
            {
                Tuple<string, string, int> sortKey = null;

                if (isSelsavikClient)
                {
                    sortKey = Tuple.Create(schRecord["Name"], schRecord["ScheduleName"], int.Parse(schRecord["ScheduleOrder"]));
                }
                else
                {
                    // Example: records (S1, 2), (S1, 10) and (S0, 5) come out as S0/5, S1/2,
                    // S1/10.
                    sortKey = Tuple.Create(string.Empty, schRecord["ScheduleName"], int.Parse(schRecord["ScheduleOrder"]));
                }

                sortedSchList.Add(sortKey, schRecord);
            }

            // A SortedDictionary enumerates its values in key order, so the returned list keeps
            // that order.
            return sortedSchList.Values.ToList();
        }

        /// <summary>
        /// データ取得に使用するキーを作成
        /// </summary>
        /// <param name="scheduleName"></param>
        /// <param name="vsddOrderNo"></param>
        /// <param name="sddOrderNo"></param>
        /// <returns></returns>
        private string makeDataKey(string scheduleName, string vsddOrderNo, string sddOrderNo)
        {
            // Builds the key that links a local record to its SDD counterpart. A nonzero SDD order
            // gives name + "SDD" + SDD order, dropping the local order; otherwise the three parts
            // are joined with tabs. Example: (S1, 3, 2) gives S1SDD2, and (S1, 3, 0) gives S1,
            // tab, 3, tab, 0. Only the exact text "0" counts as zero, so "00" takes the SDD
            // branch.
            string dataKey = String.Empty;
            //SDD側でパーツ追加をしている場合、DataKey生成時にvSDD側のパーツにヒットさせないよう、
            //SDDの加工順が「0」ではない場合、プレフィックスを追加してVSDD側パーツとキー被りを解除する。
            if (String.Compare(sddOrderNo, "0", true) != 0)
            {
                dataKey = scheduleName + "SDD" + sddOrderNo;
            }
            else
            {
                dataKey = scheduleName + "\t" + vsddOrderNo + "\t" + sddOrderNo;
            }

            return dataKey;
        }

        /// <summary>
        /// SDDの検索結果をスケジュールに反映する
        /// </summary>
        /// <param name="sdd">SDDの検索結果</param>
        /// <param name="vsdd">DB検索結果</param>
        /// <param name="isSelsavikClient">SelsavikClientからの場合：true</param>
        private void setSddToVsdd(ScheduleDataSrch sdd, IDictionary<string, string> vsdd, bool isSelsavikClient)
        {
            // 納期                          
            vsdd["DeliveryDate"] = sdd.DataDeliveryDate;
            // 生産数                   
            vsdd["ProductionQuantity"] = sdd.DataProductQuantity;
            // 開始日時                      
            vsdd["StartTime"] = sdd.DataStartTime;
            // 良品数                         
            vsdd["NonDefectiveQuantity"] = sdd.DataNonDefectiveQuantity;
            // 不良数                          
            vsdd["DefectiveQuantity"] = sdd.DataDefectiveQuantity;
            // 終了日時                      
            vsdd["EndTime"] = sdd.DataEndTime;

            //スケジュールした場合、運転条件は変更する
            if (string.IsNullOrEmpty(sdd.DataOperationgCondition))
            {
                // Overwrites the local record's quantities, times, tool and material fields with
                // the SDD values, in place. An empty or null SDD operating condition sets both
                // OperatingConditions and OperatingConditionsSchDt to
                // ComBendSchedule.OperationConditionNonReserved. Otherwise both take the SDD
                // value, so the two keys agree after a merge.
                vsdd["OperatingConditions"] = Common.ComBendSchedule.OperationConditionNonReserved;
                vsdd["OperatingConditionsSchDt"] = Common.ComBendSchedule.OperationConditionNonReserved;
            }
            else
            {
                vsdd["OperatingConditions"] = sdd.DataOperationgCondition;
                vsdd["OperatingConditionsSchDt"] = sdd.DataOperationgCondition;
            }

            // 段取り時間                   
            vsdd["ScheduledTime"] = sdd.DataScheduleTime;
            // パーツコメント                 
            vsdd["CommentCmp"] = sdd.Comment;
            // パーツ材質                      
            vsdd["MaterialNameCmp"] = sdd.PartMaterialName;
            // スケジュール材質            
            vsdd["MaterialNameTs"] = sdd.ProgramMaterialName;
            // 板厚
            vsdd["Thickness"] = sdd.Thickness;
            // 素材
            vsdd["Material"] = sdd.Material;
            // パンチ名
            vsdd["PunchName"] = sdd.PunchNo;
            // ダイ名
            vsdd["DieName"] = sdd.DaiNo;
            // 架台幅（mm）（X）
            vsdd["OpenX"] = sdd.DevX;
            // 架台幅（mm）（Y）
            vsdd["OpenY"] = sdd.DevY;

            //最終加工日時とプログラム名の設定
            if (vsdd.ContainsKey("ProgramName"))
            {
                // ProgramName is set on both paths; the key may be absent from records built by
                // the single-schedule search, which never sets it.
                vsdd["ProgramName"] = sdd.ProgramName;
            }
            else
            {
                vsdd.Add("ProgramName", sdd.ProgramName);
            }

            // On the selsavik path the schedule-level write times are cleared, and LastWriteTime
            // takes the program time, falling back to the part time when the program time is null
            // or empty; on the other path LastWriteTime is cleared.
            if (isSelsavikClient)
            {
                //AMNC側のデータの場合最終加工日時とプログラム名は作業が実施されていない場合は空白で固定する
                vsdd["LastWriteTimeSch"] = string.Empty;
                vsdd["LastWriteTimeSchDt"] = string.Empty;

                if (String.IsNullOrEmpty(sdd.LastWriteTimeProgram))
                {
                    vsdd["LastWriteTime"] = sdd.LastWriteTimePart;
                }
                else
                {
                    vsdd["LastWriteTime"] = sdd.LastWriteTimeProgram;
                }
            }
            else
            {
                vsdd["LastWriteTime"] = string.Empty;
            }

            // Only records from SearchScheduleDataRegistedSddPart start with this key, so the flag
            // is never added to other records.
            if (vsdd.ContainsKey("SddMergedFlg"))
            {
                vsdd["SddMergedFlg"] = "1";
            }
        }

        #endregion SDDスケジュール検索
    }
}
