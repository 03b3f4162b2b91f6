/*
 * Marks one bending schedule data record as started, and a record that already finished can be
 * started again. It uses the same ID, existence and SDD checks as the other status updates, and
 * then writes the data row with a start time, a last write time and a cleared end time. Next, the
 * parent schedule ID is read, and the earliest start and latest end over its data rows are fetched
 * through SelectFinishedTime. These values set the parent's start and end times along with the
 * started status. Every time value written is a DateTime object or DBNull, never a string.
 */
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// this classはスケジュールの進捗状態（開始）更新機能を定義します。
    /// </summary>
    public class FuncUpdateBendScheduleStatusStart : BaseFunction
    {
        static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// construct method
        /// </summary>
        /// <param name="funcData">Function Data.</param>
        public FuncUpdateBendScheduleStatusStart(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// データベース上のスケジュール進捗状況を開始へ更新します。
        /// </summary> 
        /// <param name="ctx">CommandContext</param>
        /// <param name="scheduleDataId">ｽｹｼﾞｭｰﾙﾃﾞｰﾀID(*)</param>
        /// <returns>
        /// [Value]
        /// 0         成功
        /// 1         対象データなし
        /// </returns>
        public int UpdateBendScheduleStatusStart(CommandContext ctx, string scheduleDataId)
        {
            if (string.IsNullOrEmpty(scheduleDataId))
            {
                return 1;
            }
            string realScheduleDataId = Fenvilin.VSDD.Components.ScheduleData.GetRealIdBending(scheduleDataId);
            IDbScheduleData dbScheduleData = FuncData.DBManager.GetServerHandlingScheduleData();
            IDbSchedules dbSchedules = FuncData.DBManager.GetServerHandlingSchedules();
            // One local DateTime is used for every time written, so the start time and the last
            // write time match.
            DateTime dtLastWriteTime = System.DateTime.Now;

            // 該当スケジュールデータIDの管理データが存在しない場合は、戻り値「1」で戻す
            if (!dbScheduleData.IsExistScheduleData(realScheduleDataId))
            {
                return 1;
            }

            if (ComSddScheduleController.IsExistSddServer)
            {
                // BVSDD_SDD_SCHEDULE テーブルがあった場合 
                ComBendSchedule comBendSchedule = new ComBendSchedule(this.FuncData);
                Dictionary<string, object> dicSddScheduleInfo = new Dictionary<string, object>();
                if (comBendSchedule.IsSddScheduleData(realScheduleDataId, dicSddScheduleInfo))
                {
                    string scheduleName = (string)dicSddScheduleInfo["ScheduleName"];
                    int sddScheduleOrder = (int)dicSddScheduleInfo["SddScheduleOrder"];

                    ComSddScheduleController comSddScheduleController = new ComSddScheduleController(this.FuncData);
                    comSddScheduleController.UpdateProcessStart(scheduleName, sddScheduleOrder);
                    return 0;
                }
            }

            // スケジュールデータの進捗状態、開始時刻、最終更新時刻を更新する。
            // 終了時刻がnullになっているのは再開始を考慮して。
            System.Collections.Hashtable htParam = new System.Collections.Hashtable();
            htParam.Add("@StartTime", dtLastWriteTime);
            htParam.Add("@LastWriteTime", dtLastWriteTime);
            htParam.Add("@ScheduleDataID", realScheduleDataId);
            // DBNull.Value writes a database NULL, which clears any end time left by an earlier
            // finish.
            htParam.Add("@EndTime", DBNull.Value);
            dbScheduleData.UpdateProcessStatusStart(htParam);

            // This is read after the data row update; an empty result skips the time lookup and
            // leaves incInfo null.
            string scheduleId = this.getScheduleId(dbScheduleData, realScheduleDataId);
            ScheduleIncludeDataInfo incInfo = null;
            if (!string.IsNullOrEmpty(scheduleId))
            {
                incInfo = this.getMaxEndAndMinStartTime(dbScheduleData, scheduleId);
            }

            // 親のスケジュールののステータス開始、さらにスケジュールの開始時刻を取得して
            // 最終更新時刻が記録更新されるの対応。
            // また終了時刻もデータベース上からなければ、nullにする。
            System.Collections.Hashtable htParam2 = new System.Collections.Hashtable();
            // By default the end time is NULL and the start time is now; these are used when the
            // lookup gives an empty string for that field.
            object otEndTime = DBNull.Value;
            object otStartTime = dtLastWriteTime;
            // When incInfo is null, neither EndTime nor StartTime is added. For example, an empty
            // scheduleId sends only @LastWriteTime and an empty @ScheduleId.
            if (incInfo != null)
            {
                if (!string.IsNullOrEmpty(incInfo.maxEndTime))
                {
                    // The raw column value from GetValue is written, not its string form.
                    otEndTime = incInfo.maxEndTimeObj;
                }
                htParam2.Add("@EndTime", otEndTime);

                if (!string.IsNullOrEmpty(incInfo.minStartTime))
                {
                    otStartTime = incInfo.minStartTimeObj;
                }
                htParam2.Add("@StartTime", otStartTime);
            }
            htParam2.Add("@LastWriteTime", dtLastWriteTime);
            htParam2.Add("@ScheduleId", scheduleId);
            // The status update runs even when scheduleId is empty, with the empty string as the
            // key.
            dbSchedules.UpdateProcessStatusStartAndStartDateAndEndTime(htParam2);

            return 0;
        }

        private string getScheduleId(IDbScheduleData dbScheduleData, string scheduleDataId)
        {
            using (VSDDDataReader reader = dbScheduleData.Select(scheduleDataId))
            {
                while (reader.Read())
                {
                    // The loop returns on the first row, so it works as a single read; when there
                    // is no row, the result is string.Empty.
                    return reader.GetString("ScheduleID");
                }
            }
            return string.Empty;
        }

        /// <summary>
        ///  紐づくスケジュールデータの最終終了時刻と最初の開始時刻を取得する。
        /// </summary> 
        /// <param name="scheduleId">スケジュールID(*)</param>
        /// <returns>最終終了時刻と最初の開始時刻</returns>
        private ScheduleIncludeDataInfo getMaxEndAndMinStartTime(IDbScheduleData dbScheduleData, string scheduleId)
        {
            ScheduleIncludeDataInfo retValue = new ScheduleIncludeDataInfo();
            
            using (VSDDDataReader reader = dbScheduleData.SelectFinishedTime(scheduleId))
            {
                // When there are several rows, each one overwrites the fields, so the last row
                // wins; with no row the fields keep their empty defaults and the caller uses its
                // own defaults.
                while (reader.Read())
                {
                    retValue.maxEndTime = reader.GetString("ETime");
                    retValue.minStartTime = reader.GetString("STime");

                    retValue.maxEndTimeObj = reader.GetValue("ETime");
                    retValue.minStartTimeObj = reader.GetValue("STime");
                }
            }

            return retValue;
        }

        /// <summary>
        /// Holds both the text form and the raw form of the two times: the strings are tested for
        /// emptiness, and the objects are what gets written.
        /// </summary>
        private class ScheduleIncludeDataInfo
        {
            public string minStartTime = string.Empty;
            public string maxEndTime = string.Empty;
            public object minStartTimeObj = null;
            public object maxEndTimeObj = null;
        }
    }
}
