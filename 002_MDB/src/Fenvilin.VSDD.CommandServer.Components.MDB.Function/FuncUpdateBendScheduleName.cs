/*
 * Renames one schedule. After both arguments are validated, the public ID is converted to its real
 * ID. When an SDD server exists and the schedule has SDD data with a non-empty current name, that
 * SDD schedule is renamed first through ComSddScheduleController. The local schedules row is then
 * updated with the new name and a timestamp in every case, whereas the data, status and result
 * updates return early on their SDD path.
 */
using log4net;
using System.Collections;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// this classはスケジュール名称更新機能を定義します。
    /// </summary>
    public class FuncUpdateBendScheduleName : BaseFunction
    {
        private static readonly ILog log
            = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public FuncUpdateBendScheduleName(FuncData funcData)
            : base(funcData)
        {
        }

        public void UpdateBendScheduleName(CommandContext ctx, string schedulePublicId, string name)
        {
            if (string.IsNullOrEmpty(schedulePublicId))
            {
                throw new System.ArgumentException("ScheduleId is empty.", "schedulePublicId");
            }
            // An empty name is rejected, so neither the SDD rename nor the table update can set a
            // blank name.
            if (string.IsNullOrEmpty(name))
            {
                throw new System.ArgumentException("name is empty.", "name");
            }

            string realScheduleId = Fenvilin.VSDD.Components.Schedule.GetRealId(schedulePublicId);

            if (ComSddScheduleController.IsExistSddServer)
            {
                // BVSDD_SDD_SCHEDULE テーブルがあった場合 
                ComBendSchedule comBendSchedule = new ComBendSchedule(this.FuncData);

                if (comBendSchedule.IsExistSddScheduleData(realScheduleId))
                {
                    // The current name is read and passed to Rename as its first argument, with
                    // the new name second, before UpdateName changes the stored name.
                    string sContents = comBendSchedule.GetScheduleName(realScheduleId);
                    if (!string.IsNullOrEmpty(sContents))
                    {
                        ComSddScheduleController comSddScheduleController = new ComSddScheduleController(this.FuncData);
                        comSddScheduleController.Rename(sContents, name);
                    }
                }
            }

            IDbSchedules dbSchedules = FuncData.DBManager.GetServerHandlingSchedules();
            string lastWriteTime = System.DateTime.Now.ToString();            
            System.Collections.Hashtable htParam;

            htParam = new System.Collections.Hashtable();
            htParam.Add("@ScheduleName", name);
            htParam.Add("@LastWriteTime", lastWriteTime);
            htParam.Add("@ScheduleID", realScheduleId);
            dbSchedules.UpdateName(htParam);
        }
    }
}
