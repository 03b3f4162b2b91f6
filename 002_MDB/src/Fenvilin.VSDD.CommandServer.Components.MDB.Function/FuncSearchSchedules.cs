/*
 * Loads schedule rows from the vSDD database and returns each one as a string dictionary, merged
 * with schedule data from a separate SDD server. Every lookup uses the same path: get an
 * IDbSchedules handler, read rows through a VSDDDataReader, turn each row into a dictionary with
 * setDictionary, then pass the list to mergeSddOperationResult. The public SearchSchedules
 * overloads narrow their inputs (folder key, folder id, condition set, Selsavik type) toward one
 * of these lookups. They are marked Synchronized, so calls on one instance run one at a time.
 * Because Monitor locks are re-entrant, one synchronized overload can call another without
 * blocking itself. The only state shared between methods is the logger and the date format used
 * for every time column.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using log4net;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Sdd.Common;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// FuncSearchSchedules
    /// </summary>
    public class FuncSearchSchedules : BaseFunction
    {
        /// <summary>
        /// One log4net logger for the class, named after the declaring type. Every method uses it
        /// to write START/END markers and the name of each merge branch taken.
        /// </summary>
        private static readonly ILog log =
            LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Supplies UniversalSortableDateTimePattern (year-month-day hour:minute:second with a
        /// trailing Z). Formatting with it does not convert to UTC. Its fixed-width,
        /// most-significant-first layout lets the merge step compare times as plain strings.
        /// </summary>
        private DateTimeFormatInfo dtfi = new DateTimeFormatInfo();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="funcData">FuncData</param>
        public FuncSearchSchedules(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// スケジュール情報を取得する SearchSchedules
        /// </summary>
        /// <param name="commandContext">ICommandContext</param>
        /// <returns>タスク一覧情報</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public IList<IDictionary<string, string>> SearchSchedules(CommandContext commandContext)
        {
            // The START/END pair is split across try and finally, so END is logged even when the
            // body throws.
            log.Info("START");
            try
            {
                return null;
            }
            finally
            {
                log.Info("END");
            }
        }

        /// <summary>
        /// スケジュールを検索する SearchSchedules
        /// </summary>
        /// <param name="commandContext">ICommandContext</param>
        /// <param name="conditions">選択条件</param>
        /// <returns>スケジュール情報</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public IList<IDictionary<String, String>> SearchSchedules(CommandContext commandContext,
                                                            IDictionary<String, String> conditions)
        {
            // A Selsavik type of 0 selects the Selsavik3i search path in the full overload.
            int selsavikType = 0;
            return SearchSchedules(commandContext, conditions, selsavikType);
        }

        /// <summary>
        /// スケジュールを検索する SearchSchedules
        /// </summary>
        /// <param name="commandContext">ICommandContext</param>
        /// <param name="selsavikType">AMNC型式判別情報</param>
        /// <returns>スケジュール情報</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public IList<IDictionary<String, String>> SearchSchedules(CommandContext commandContext, int selsavikType)
        {
            // Passes an empty condition set rather than null, so the downstream search always gets
            // a dictionary it can enumerate.
            IDictionary<String, String> conditions = new Dictionary<String, String>();
            return SearchSchedules(commandContext, conditions, selsavikType);
        }

        /// <summary>
        /// スケジュールを検索する
        /// </summary>
        /// <param name="commandContext">ICommandContext</param>
        /// <param name="conditions">選択条件</param>
        /// <param name="selsavikType">AMNC型式判別情報</param>
        /// <returns>スケジュール情報一覧</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public IList<IDictionary<String, String>> SearchSchedules(CommandContext commandContext,
                                            IDictionary<String, String> conditions, int selsavikType)
        {
            log.Info("START");
            try
            {
                // A type of 0 goes to the Selsavik3i search. Any other value, negative included,
                // goes to the V5 branch.
                if (selsavikType == 0)
                {
                    return SearchSchedulesSelsavik3i(conditions);
                }
                else
                {
                    return SearchSchedulesSelsavikV5(conditions);
                }
            }
            finally
            {
                log.Info("END");
            }
        }

        /// <summary>
        /// スケジュールを検索する
        /// </summary>
        /// <param name="commandContext">CommandContext</param>
        /// <param name="folderKey">folderKey</param>
        /// <returns>スケジュール情報</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public IList<IDictionary<String, String>> SearchSchedules(CommandContext commandContext, IEntityKey folderKey)
        {
            log.Info("START");
            try
            {
                // Resolves the caller's folder key to a stored folder entity through the "Folder"
                // existence check. The resulting Handle is then used as the folder id for the
                // string overload.
                FuncCheckExisting4WCF funcCheckExisting4WCF = new FuncCheckExisting4WCF(this.FuncData);
                IEntityKey cKey = funcCheckExisting4WCF.CheckExisting4WCF(commandContext, "Folder", folderKey);
                // Calls another synchronized overload on the same thread. The lock is re-entrant,
                // so this does not deadlock.
                return SearchSchedules(commandContext, cKey.Handle);
            }
            finally
            {
                log.Info("END");
            }
        }

        /// <summary>
        /// スケジュールを検索するサブルーチン
        /// </summary>
        /// <param name="commandContext">CommandContext</param>
        /// <param name="folderId">フォルダID</param>
        /// <returns>スケジュール情報</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public IList<IDictionary<String, String>> SearchSchedules(CommandContext commandContext,
                                                                                                string folderId)
        {
            log.Info("START");
            try
            {
                IDbSchedules dbxServer;
                // A fresh handler is requested on every call; no handler is kept on the instance.
                dbxServer = FuncData.DBManager.GetServerHandlingSchedules();

                IList<IDictionary<String, String>> vSDData =
                                    new List<IDictionary<String, String>>();

                // Converts the public folder id to the internal form the database query expects.
                // setDictionary converts ids back to public form on the way out.
                folderId = Folder.GetRealId(folderId);

                List<String> queryListSched = new List<String>();

                log.Info("Load schedule from vsdd. start");
                // The using block disposes the reader even when setDictionary throws partway
                // through the rows.
                using (VSDDDataReader vsddReader = dbxServer.SelectSchedulesInFolder(folderId))
                {
                    while (vsddReader.Read())
                    {
                        Dictionary<String, String> schedule;

                        setDictionary(vsddReader, out schedule);

                        vSDData.Add(schedule);
                    }
                }

                log.Info("Load schedule from vsdd. end");

                // Merges without the Selsavik-client flag, so SDD-only schedules marked finished
                // are kept in the result.
                return mergeSddOperationResult(vSDData);
            }
            finally
            {
                log.Info("END");
            }
        }

        /// <summary>
        /// Runs the same read-and-merge path as the folder lookup, filtered by one schedule id. The
        /// public id is converted to its internal form first. The result holds as many entries as
        /// the reader returns rows, which can be zero.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public IList<IDictionary<String, String>> SearchScheduleByScheduleId(String scheduleId)
        {
            log.Info("START");
            try
            {
                IDbSchedules dbxServer;
                dbxServer = FuncData.DBManager.GetServerHandlingSchedules();

                IList<IDictionary<String, String>> vSDData =
                                    new List<IDictionary<String, String>>();

                String scdId = Schedule.GetRealId(scheduleId);

                List<String> queryListSched = new List<String>();

                log.Info("Load schedule from vsdd. start");
                using (VSDDDataReader vsddReader = dbxServer.SelectScheduleByScheduleId(scdId))
                {
                    while (vsddReader.Read())
                    {
                        Dictionary<String, String> schedule;

                        setDictionary(vsddReader, out schedule);

                        vSDData.Add(schedule);
                    }
                }

                log.Info("Load schedule from vsdd. end");

                return mergeSddOperationResult(vSDData);
            }
            finally
            {
                log.Info("END");
            }
        }

        /// <summary>
        /// Called only from the synchronized condition overload when the Selsavik type is 0, so it
        /// runs under that lock. It reads all matching rows first, then merges them in one pass.
        /// </summary>
        private IList<IDictionary<String, String>> SearchSchedulesSelsavik3i(
                            IDictionary<String, String> conditions)
        {
            log.Info("SearchSchedulesSelsavik3i START");
            IDbSchedules dbxServer;
            dbxServer = FuncData.DBManager.GetServerHandlingSchedules();

            IList<IDictionary<String, String>> reList
            			= new List<IDictionary<String, String>>();

            log.Info("IDbSchedules.SearchSchedulesSelsavik3i & Read START");

            using (VSDDDataReader vsddReader = dbxServer.SearchSchedulesSelsavik3i(conditions))
            {
                while (vsddReader.Read())
                {
                    Dictionary<String, String> schedule;

                    setDictionary(vsddReader, out schedule);

                    reList.Add(schedule);
                }
            }

            log.Info("IDbSchedules.SearchSchedulesSelsavik3i & Read END");

            log.Info("mergeSddOperationResult START");
            // Passes true for isSelsavikClient, so SDD-only schedules whose SDD condition equals
            // the Finished constant are dropped from the result.
            var results = mergeSddOperationResult(reList, true);
            log.Info("mergeSddOperationResult END");

            log.Info("mergeSddOperationResult START");
            log.Info("SearchSchedulesSelsavik3i END");
            return results;
        }

        /// <summary>
        /// SelsavikTypeが0以外の場合の処理
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        private IList<IDictionary<String, String>> SearchSchedulesSelsavikV5(
                            IDictionary<String, String> conditions)
        {
            //何もしない
            return null;
        }

        /// <summary>
        /// Builds one schedule dictionary from the reader's current row, with a fixed set of keys.
        /// Ids are converted to public form and integer columns become decimal strings. Date
        /// columns are formatted with the sortable pattern. TopDeliveryDate, StartTime and EndTime
        /// become an empty string when the column is DBNull, and the merge treats an empty string
        /// as "no value".
        /// </summary>
        private void setDictionary(VSDDDataReader reader, out Dictionary<String, String> schedule)
        {
            schedule = new Dictionary<String, String>();

            schedule["ScheduleID"] = Schedule.GetPublicId(reader.GetString("ScheduleID"));
            schedule["FolderID"] = Folder.GetPublicId(reader.GetString("FolderID"));
            schedule["ScheduleName"] = reader.GetString("ScheduleName");
            schedule["WorkCenterNo"] = reader.GetInt32("WorkCenterNo").ToString();
            schedule["WorkCenterName"] = reader.GetString("WorkCenterName");
            schedule["MachineName"] = reader.GetString("MachineName");
            schedule["SelsavikType"] = reader.GetInt32("SelsavikType").ToString();
            schedule["Category"] = reader.GetString("Category");
            schedule["Comment"] = reader.GetString("Comment");
            // GetValue returns the raw object so DBNull can be told apart from a DateTime before
            // casting.
            Object tmpValue = reader.GetValue("TopDeliveryDate");
            if (tmpValue is System.DBNull)
            {
                schedule["TopDeliveryDate"] = String.Empty;
            }
            else
            {
                DateTime tmpTime = (DateTime)tmpValue;
                schedule["TopDeliveryDate"] = tmpTime.ToString(dtfi.UniversalSortableDateTimePattern);
            }

            schedule["OperatingConditions"] = reader.GetInt32("OperatingConditions").ToString();

            tmpValue = reader.GetValue("StartTime");
            if (tmpValue is System.DBNull)
            {
                schedule["StartTime"] = String.Empty;
            }
            else
            {
                DateTime tmpTime = (DateTime)tmpValue;
                schedule["StartTime"] = tmpTime.ToString(dtfi.UniversalSortableDateTimePattern);
            }

            tmpValue = reader.GetValue("EndTime");
            if (tmpValue is System.DBNull)
            {
                schedule["EndTime"] = String.Empty;
            }
            else
            {
                DateTime tmpTime = (DateTime)tmpValue;
                schedule["EndTime"] = tmpTime.ToString(dtfi.UniversalSortableDateTimePattern);
            }

            // CreationTime and LastWriteTime are cast without a DBNull check. A DBNull in either
            // column therefore throws InvalidCastException and aborts the whole search.
            tmpValue = reader.GetValue("CreationTime");
            {
                DateTime tmpTime = (DateTime)tmpValue;
                schedule["CreationTime"] = tmpTime.ToString(dtfi.UniversalSortableDateTimePattern);
            }

            tmpValue = reader.GetValue("LastWriteTime");
            {
                DateTime tmpTime = (DateTime)tmpValue;
                schedule["LastWriteTime"] = tmpTime.ToString(dtfi.UniversalSortableDateTimePattern);
            }

            int tmpMax;
            // A DBNull SddOrderMax is stored as "0". isExistCombineSchedule treats that as not
            // combined, so the row skips the SDD merge.
            tmpMax = (DBNull.Value == reader.GetValue("SddOrderMax")) ? 0 : reader.GetInt32("SddOrderMax");//nullチェック
            schedule["SddOrderMax"] = tmpMax.ToString();

            schedule["FolderName"] = reader.GetString("FolderName");
        }

        /// <summary>
        /// Returns SDD schedules keyed by schedule name. With no SDD server it returns an empty
        /// dictionary, and every combined schedule then falls into the vSDD-only branch of the
        /// merge.
        /// </summary>
        private Dictionary<String, ScheduleSrch> getSddSchedule(List<String> queryInList)
        {
            
            if (!ComSddScheduleController.IsExistSddServer)
            {
                return new Dictionary<String, ScheduleSrch>();
            }
            ComSddScheduleController con = new ComSddScheduleController(FuncData);
            return con.LoadSchedules(queryInList);
        }

        /// <summary>
        /// Merges vSDD rows with SDD data in input order. Rows that are not combined schedules pass
        /// through unchanged. A combined row found in SDD by name is either blended with the SDD
        /// values (when its real id also has registered vSDD data) or replaced by the SDD values
        /// (when it does not). Rows missing from SDD are kept as they are. The row dictionaries are
        /// modified in place and reused in the result.
        /// </summary>
        private IList<IDictionary<String, String>> mergeSddOperationResult(IList<IDictionary<String, String>> vsddSchedules,
                                                                            Boolean isSelsavikClient = false)
        {
            IList<IDictionary<String, String>> reSched = new List<IDictionary<String, String>>();

            // An empty input returns at once, skipping both the SDD call and the registered-data
            // queries.
            if (vsddSchedules.Count == 0)
            {
                return reSched;
            }

            // Ids are collected in internal form because the registered-data check returns
            // internal ids. Names are collected because SDD schedules are matched by name.
            List<String> listId = new List<String>();
            List<String> listName = new List<String>();

            foreach (IDictionary<String, String> scdInfo in vsddSchedules)
            {
                listId.Add(Schedule.GetRealId(scdInfo["ScheduleID"]));
                listName.Add(scdInfo["ScheduleName"]);
            }

            // Both lists go through DBHandlingUtil.makeIDListStrSeparate, which turns them into
            // lists of query strings. The name list feeds the SDD lookup and the id list feeds the
            // registered-data check.
            List<String> listIdStr    = DBHandlingUtil.makeIDListStrSeparate(listId);
            List<String> listNameStr  = DBHandlingUtil.makeIDListStrSeparate(listName);

            log.Info("getSddSchedule START");

            Dictionary<String, ScheduleSrch> sddSchedules = getSddSchedule(listNameStr);

            log.Info("getSddSchedule END");

            log.Info("getScheduleIdRegistedVsddData START");

            var vsddRegSchIdList = getScheduleIdRegistedVsddData(listIdStr);

            log.Info("getScheduleIdRegistedVsddData END");

            log.Info("Merge vSDD and SDD START");

            foreach (IDictionary<String, String> vsddSchInfo in vsddSchedules)
            {
                // A row whose SddOrderMax is not a positive integer is added unchanged, with no
                // SDD lookup.
                if (!isExistCombineSchedule(vsddSchInfo["SddOrderMax"]))
                {
                    reSched.Add(vsddSchInfo);
                    continue;
                }

                String name = vsddSchInfo["ScheduleName"];
                String id   = Schedule.GetRealId(vsddSchInfo["ScheduleID"]);

                // The name must exist in SDD and the real id must have registered vSDD data. A
                // duplicate name in the input matches the same SDD entry each time.
                if (sddSchedules.ContainsKey(name) && vsddRegSchIdList.Contains(id))
                {
                    log.InfoFormat("Merge schedule(vSDD+SDD).[{0}]", name);

                    ScheduleSrch sddSchedule = sddSchedules[name];
                    String vsddValue = vsddSchInfo["OperatingConditions"];
                    String sddValue  = sddSchedule.OperationgCondition;
                    // The condition becomes Reserved unless both sides are Finished or both are
                    // NonReserved (case-insensitive). For example, vSDD Finished with SDD
                    // NonReserved gives Reserved, and both Finished leaves Finished.
                    if ((string.Compare(vsddValue, Common.ComBendSchedule.OperationConditionFinished, true) != 0)
                    || (string.Compare(sddValue, Common.ComBendSchedule.OperationConditionFinished, true) != 0))
                    {
                        if ((string.Compare(vsddValue, Common.ComBendSchedule.OperationConditionNonReserved, true) != 0)
                        || (string.Compare(sddValue, Common.ComBendSchedule.OperationConditionNonReserved, true) != 0))
                        {
                            vsddSchInfo["OperatingConditions"] = Common.ComBendSchedule.OperationConditionReserved;
                        }
                    }

                    // Keeps the earlier start time. When both values are set, the SDD value wins
                    // only if it sorts lower as text. When only SDD has one, it is copied in. When
                    // only vSDD has one, it stays. The text comparison gives chronological order
                    // only when both sides use the same sortable layout.
                    if (!string.IsNullOrEmpty(sddSchedule.StartTime) && !string.IsNullOrEmpty(vsddSchInfo["StartTime"]))
                    {
                        if (0 > string.Compare(sddSchedule.StartTime, vsddSchInfo["StartTime"], true))
                        {
                            vsddSchInfo["StartTime"] = sddSchedule.StartTime;
                        }
                    }
                    else if (!string.IsNullOrEmpty(sddSchedule.StartTime))
                    {
                        vsddSchInfo["StartTime"] = sddSchedule.StartTime;
                    }

                    // Keeps the later end time: when both are set, the SDD value replaces vSDD
                    // only if it sorts higher. Otherwise the same empty-value rules as the start
                    // time apply.
                    if (!string.IsNullOrEmpty(sddSchedule.EndTime) && !string.IsNullOrEmpty(vsddSchInfo["EndTime"]))
                    {
                        if (0 < string.Compare(sddSchedule.EndTime, vsddSchInfo["EndTime"], true))
                        {
                            vsddSchInfo["EndTime"] = sddSchedule.EndTime;
                        }
                    }
                    else if (!string.IsNullOrEmpty(sddSchedule.EndTime))
                    {
                        vsddSchInfo["EndTime"] = sddSchedule.EndTime;
                    }

                    // Keeps the earlier delivery date, with the same text comparison and
                    // empty-value rules as the start time.
                    if (!string.IsNullOrEmpty(sddSchedule.TopDeliveryDate) && !string.IsNullOrEmpty(vsddSchInfo["TopDeliveryDate"]))
                    {
                        if (0 > string.Compare(sddSchedule.TopDeliveryDate, vsddSchInfo["TopDeliveryDate"], true))
                        {
                            vsddSchInfo["TopDeliveryDate"] = sddSchedule.TopDeliveryDate;
                        }
                    }
                    else if (!string.IsNullOrEmpty(sddSchedule.TopDeliveryDate))
                    {
                        vsddSchInfo["TopDeliveryDate"] = sddSchedule.TopDeliveryDate;
                    }

                    reSched.Add(vsddSchInfo);
                    continue;
                }
                else if (sddSchedules.ContainsKey(name) && !vsddRegSchIdList.Contains(id))
                {
                    // No registered vSDD data for this id, so the SDD values take over the row
                    // instead of being blended.
                    log.InfoFormat("Merge schedule(SDD only).[{0}]", name);
                    
                    ScheduleSrch sddSchedule = sddSchedules[name];
                    // A condition that is empty after trimming maps to NonReserved. Any other
                    // value is copied as trimmed.
                    String opeTmp = sddSchedule.OperationgCondition.Trim();
                    if (string.IsNullOrEmpty(opeTmp))
                    {
                        vsddSchInfo["OperatingConditions"] = Common.ComBendSchedule.OperationConditionNonReserved;
                    }
                    else
                    {
                        // With the Selsavik-client flag, a finished SDD-only schedule is skipped
                        // entirely and does not appear in the result.
                        if (isSelsavikClient && (opeTmp == Common.ComBendSchedule.OperationConditionFinished))
                        {
                            continue;
                        }
                        vsddSchInfo["OperatingConditions"] = opeTmp;
                    }
                    // SDD times are copied unconditionally, so an empty SDD value replaces
                    // whatever vSDD held.
                    vsddSchInfo["StartTime"] = sddSchedule.StartTime;
                    vsddSchInfo["EndTime"] = sddSchedule.EndTime;
                    vsddSchInfo["TopDeliveryDate"] = sddSchedule.TopDeliveryDate;

                    reSched.Add(vsddSchInfo);
                    continue;
                }
                else
                {
                    // A combined schedule that SDD does not know by name is kept with its vSDD
                    // values.
                    log.InfoFormat("Merge schedule(vSDD only).[{0}]", name);
                }

                reSched.Add(vsddSchInfo);
            }

            log.Info("Merge vSDD and SDD END");

            return reSched;
        }

        //合算用スケジュールかどうか判定
        private bool isExistCombineSchedule(string strSddOrderMax)
        {
            // Parses the stored SddOrderMax and returns true only for values above zero. For
            // example "3" gives true, while "0", "-1" and "" give false.
            int intSddOrderMax = 0;
            if (Int32.TryParse(strSddOrderMax, out intSddOrderMax))
            {
                if (intSddOrderMax > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Runs SelectExistVsddData once for each query string and collects every ScheduleID
        /// returned. The merge compares these against internal ids with List.Contains, so
        /// duplicates do no harm and no order is needed.
        /// </summary>
        private List<String> getScheduleIdRegistedVsddData(List<String> scheuleIdIn)
        {
            List<String> reSchIdList = new List<String>();
            IDbScheduleData dbAccess = FuncData.DBManager.GetServerHandlingScheduleData();
            foreach (var scheduleIdStr in scheuleIdIn)
            {
                using (VSDDDataReader reader = dbAccess.SelectExistVsddData(scheduleIdStr))
                {
                    while (reader.Read())
                    {
                        reSchIdList.Add(reader.GetString("ScheduleID"));
                    }
                }
            }
            return reSchIdList;
        }

        /// <summary>
        /// スケジュールを検索する
        /// </summary>
        /// <param name="commandContext">CommandContext</param>
        /// <param name="conditions">検索条件</param>
        /// <returns>Diactionary</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public IList<IDictionary<String, String>> SearchSchedules(CommandContext commandContext, Dictionary<String, object> conditions)
        {
            // Unlike the other public overloads, this one logs START without a finally, so a
            // failure skips the END entries.
            log.Info("START");

            // A FolderPath condition is resolved to a stored folder and its Handle is added under
            // "FolderId". This changes the caller's dictionary. Add throws ArgumentException if
            // "FolderId" is already present.
            if (conditions.ContainsKey("FolderPath"))
            {
                IEntityKey folderKey = new EntityKey(string.Empty, (string)conditions["FolderPath"]);
                FuncCheckExisting4WCF funcCheckExisting4WCF = new FuncCheckExisting4WCF(this.FuncData);
                IEntityKey cKey = funcCheckExisting4WCF.CheckExisting4WCF(commandContext, "Folder", folderKey);
                conditions.Add("FolderId", cKey.Handle);
            }

            IDbSchedules dbxServer;
            dbxServer = FuncData.DBManager.GetServerHandlingSchedules();

            IList<IDictionary<String, String>> reList = new List<IDictionary<String, String>>();

            log.Info("IDbSchedules.SearchSchedulesAll & Read START");

            using (VSDDDataReader vsddReader = dbxServer.SearchSchedulesAll(conditions))
            {
                while (vsddReader.Read())
                {
                    Dictionary<String, String> schedule;

                    setDictionary(vsddReader, out schedule);

                    reList.Add(schedule);
                }
            }

            log.Info("IDbSchedules.SearchSchedulesAll & Read END");

            log.Info("mergeSddOperationResult START");
            // Merges with the Selsavik-client flag set, so finished SDD-only schedules are left
            // out, as in the Selsavik3i path.
            var results = mergeSddOperationResult(reList, true);
            log.Info("mergeSddOperationResult END");
            log.Info("SearchSchedulesAll END");

            return results;
        }
    }
}
