using log4net;
using System.Reflection;

using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;

using Fenvilin.VSDD.Shell;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// Save the setting of bend schedule data which are saved in vsdd server or sdd server.
    /// </summary>
    public class FuncSaveSettingBendScheduleOperationWithSdd : BaseFunction
    {

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FuncSaveSettingBendScheduleOperationWithSdd(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// With 0, operation results are copied from SDD to VSDD before the setting is switched.
        /// Other values skip the copy.
        /// </summary>
        public void SaveSettingBendScheduleOperationWithSdd(CommandContext commandContext, int enable)
        {
            if (enable == 0)
            {
                // 0(wirte to vsdd), execute copy results
                ComBendSchedule comBendSchedule = new ComBendSchedule(this.FuncData);
                comBendSchedule.CopyOperationResultsSddToVsdd();
            }

           this.SaveSettingBendScheduleOperationWithSdd(enable);
           // The shared flag changes only after the setting has been persisted.
           ComSddScheduleController.BendScheduleOperationWithSddEnable = enable;


        }

        /// <summary>
        /// Save the setting of bend schedule data which are saved in vsdd server or sdd server.
        /// </summary>
        /// <param name="enable">the setting of bend schedule data which are saved in vsdd server or sdd server.(0:vsdd 1:sdd)</param>
        public void SaveSettingBendScheduleOperationWithSdd(int enable)
        {
            // Persists the setting only, with no result copy and no change to the shared flag.
            vSDDSystem system = new vSDDSystem();
            system.SaveServiceSettingBendScheduleOperationWithSdd(enable);
        }

    }
}
