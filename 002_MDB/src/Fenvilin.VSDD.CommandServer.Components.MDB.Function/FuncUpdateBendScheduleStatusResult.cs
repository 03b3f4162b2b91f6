/*
 * Records the good and defective counts for one bending schedule data record. The ID is checked
 * and resolved, and a missing record returns 1. A record tied to an SDD schedule is sent to
 * ComSddScheduleController.UpdateProcessreResult and returns 0. Otherwise the data row gets both
 * counts, an end time and a last write time, and the parent schedule, selected through the data
 * ID, gets the same end time and last write time.
 */
using log4net;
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
    /// this classはスケジュールの生産結果（良品・不良品数）更新機能を定義します。
    /// </summary>
    public class FuncUpdateBendScheduleStatusResult : BaseFunction
    {
        static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// construct method
        /// </summary>
        /// <param name="funcData">Function Data.</param>
        public FuncUpdateBendScheduleStatusResult(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// 生産結果（良品数、不良品数）の更新を行います。
        /// </summary> 
        /// <param name="ctx">CommandContext</param>
        /// <param name="scheduleDataId">ｽｹｼﾞｭｰﾙﾃﾞｰﾀID(*)</param>
        /// <param name="nonDefectiveQuantity">良品数(*)</param>
        /// <param name="defectiveQuantity">不良品数(*)</param>
        /// <returns>
        /// [Value]
        /// 0         成功
        /// 1         対象データなし
        /// </returns>
        public int UpdateBendScheduleStatusResult(CommandContext ctx, string scheduleDataId, int nonDefectiveQuantity, int defectiveQuantity)
        {
            // An empty ID returns 1, the same as a missing record, instead of throwing.
            if (string.IsNullOrEmpty(scheduleDataId))
            {
                return 1;
            }
            string realScheduleDataId = Fenvilin.VSDD.Components.ScheduleData.GetRealIdBending(scheduleDataId);
            IDbScheduleData dbScheduleData = FuncData.DBManager.GetServerHandlingScheduleData();
            // One timestamp string serves as both end time and last write time for the data row
            // and for the schedule, so all four stored values match.
            string lastWriteTime = System.DateTime.Now.ToString();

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
                // The dictionary is read only after IsSddScheduleData returns true; ScheduleName
                // and SddScheduleOrder must be present with string and int types, or the casts
                // throw.
                if (comBendSchedule.IsSddScheduleData(realScheduleDataId, dicSddScheduleInfo))
                {
                    string scheduleName = (string)dicSddScheduleInfo["ScheduleName"];
                    int sddScheduleOrder = (int)dicSddScheduleInfo["SddScheduleOrder"];

                    ComSddScheduleController comSddScheduleController = new ComSddScheduleController(this.FuncData);
                    // The counts are not range-checked here, so a negative value reaches the
                    // controller unchanged.
                    comSddScheduleController.UpdateProcessreResult(scheduleName, sddScheduleOrder, nonDefectiveQuantity, defectiveQuantity);
                    return 0;
                }
            }

            // スケジュールデータの生産結果、終了時刻、最終更新時刻を更新する。
            System.Collections.Hashtable htParam = new System.Collections.Hashtable();
            // The counts are stored as decimal strings; for example, 12 becomes "12".
            htParam.Add("@NonDefectiveQuantity", nonDefectiveQuantity.ToString());
            htParam.Add("@DefectiveQuantity", defectiveQuantity.ToString());
            // Because EndTime is set here, recording a result also stamps the data row as ended at
            // this moment.
            htParam.Add("@EndTime", lastWriteTime);
            htParam.Add("@LastWriteTime", lastWriteTime);
            htParam.Add("@ScheduleDataID", realScheduleDataId);
            dbScheduleData.UpdateProcessStatusResult(htParam);

            // 親スケジュールの終了時刻、最終更新時刻を更新する。
            IDbSchedules dbSchedules = FuncData.DBManager.GetServerHandlingSchedules();
            System.Collections.Hashtable htParam2 = new System.Collections.Hashtable();
            htParam2.Add("@EndTime", lastWriteTime);
            htParam2.Add("@LastWriteTime", lastWriteTime);
            // The schedule is identified by the data ID rather than by a schedule ID, so this
            // update needs no separate lookup of the parent.
            htParam2.Add("@ScheduleDataId", realScheduleDataId);
            dbSchedules.UpdateProcessStatusResult(htParam2);

            return 0;
        }
    }
}
