/*
 * Marks one bending schedule data record as finished. After the ID and existence checks, a record
 * tied to an SDD schedule is handed to ComSddScheduleController.UpdateProcessFinish and the method
 * returns. Otherwise the data row gets the finished status, with an end time when
 * IsUpdateTargetEndTime allows it. The parent schedule is then set either to finished, when
 * IsFinishedScheduleDataOperation reports true, or to started while keeping its start date. One
 * moment in time is used for every write.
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
    /// this classはスケジュールの進捗状態（完了）更新機能を定義します。
    /// </summary>
    public class FuncUpdateBendScheduleStatusFinish : BaseFunction
    {
        static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// construct method
        /// </summary>
        /// <param name="funcData">Function Data.</param>
        public FuncUpdateBendScheduleStatusFinish(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// データベース上のスケジュール進捗状況を完了へ更新します。
        /// </summary> 
        /// <param name="ctx">CommandContext</param>
        /// <param name="scheduleDataId">ｽｹｼﾞｭｰﾙﾃﾞｰﾀID(*)</param>
        /// <returns>
        /// [Value]
        /// 0         成功
        /// 1         対象データなし
        /// </returns>
        public int UpdateBendScheduleStatusFinish(CommandContext ctx, string scheduleDataId)
        {
            // An empty ID gives the same result 1 as a missing record, so callers cannot tell the
            // two apart.
            if (string.IsNullOrEmpty(scheduleDataId))
            {
                return 1;
            }
            string realScheduleDataId = Fenvilin.VSDD.Components.ScheduleData.GetRealIdBending(scheduleDataId);
            // The current time is taken once, so the data row and the schedule get the same
            // moment; its string form is used for the data row and for the finished branch.
            DateTime dtNow = System.DateTime.Now;
            string lastWriteTime = dtNow.ToString();

            IDbScheduleData dbScheduleData = FuncData.DBManager.GetServerHandlingScheduleData();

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
                    comSddScheduleController.UpdateProcessFinish(scheduleName, sddScheduleOrder);
                    return 0;
                }
            }

            // スケジュールデータの進捗状態 = 完了と更新する。                    
            bool bUpdateFinishTime = dbScheduleData.IsUpdateTargetEndTime(realScheduleDataId);
            System.Collections.Hashtable htParam = new System.Collections.Hashtable();
            htParam.Add("@LastWriteTime", lastWriteTime);
            htParam.Add("@ScheduleDataID", realScheduleDataId);
            if (bUpdateFinishTime)
            {
                // EndTime reuses the last write time, so the recorded finish moment equals the
                // update moment.
                htParam.Add("@EndTime", lastWriteTime);
                dbScheduleData.UpdateProcessStatusEndWithEndTime(htParam);
            }
            else
            {
                dbScheduleData.UpdateProcessStatusEnd(htParam);
            }

            IDbSchedules dbSchedules = FuncData.DBManager.GetServerHandlingSchedules();
            // This is evaluated after the data row has been written, so this record's new finished
            // state is already stored when the check runs.
            if (dbScheduleData.IsFinishedScheduleDataOperation(realScheduleDataId))
            {
                // 同一親スケジュールが完了した場合
                System.Collections.Hashtable htParam2 = new System.Collections.Hashtable();
                htParam2.Add("@LastWriteTime", lastWriteTime);
                htParam2.Add("@ScheduleDataId", realScheduleDataId);
                // The end time is written to the schedule only when it was also written to the
                // data row.
                if (bUpdateFinishTime)
                {
                    htParam2.Add("@EndTime", lastWriteTime);
                    dbSchedules.UpdateProcessStatusFinishedAndEndTime(htParam2);
                }
                else
                {
                    dbSchedules.UpdateProcessStatusFinished(htParam2);
                }
            }
            else 
            {
                // 上記以外の場合
                System.Collections.Hashtable htParam3 = new System.Collections.Hashtable();
                // This branch passes the DateTime value itself, while the finished branch passes
                // its string form.
                htParam3.Add("@LastWriteTime", dtNow);
                htParam3.Add("@ScheduleDataId", realScheduleDataId);
                if (bUpdateFinishTime)
                {
                    htParam3.Add("@EndTime", dtNow);
                    dbSchedules.UpdateProcessStatusStartExceptStartDateAndEndTime(htParam3);
                }
                else 
                {
                    dbSchedules.UpdateProcessStatusStartExceptStartDate(htParam3);
                }
            }
            // 0 is returned on both the SDD path and the local path.
            return 0;
        }
    }
}
