using log4net;
using System.Reflection;

using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Shell;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// Function:Save setting of Integrated SDD Server to parameter file.
    /// </summary>
    public class FuncSaveIntegratedSDDServerSetting : BaseFunction
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FuncSaveIntegratedSDDServerSetting(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// Save setting of Integrated SDD Server to parameter file.
        /// </summary>
        /// <param name="commandContext">Command Context</param>
        /// <param name="setting">Setting of Integrated SDD Server</param>
        public void SaveIntegratedSDDServerSetting(CommandContext commandContext, vSDDIntegratedSDDServerSetting setting)
        {
            vSDDSystem system = new vSDDSystem();
            // The stored setting is loaded into this instance first, and the save follows it; keep
            // this order.
            system.LoadIntegratedSDDServerSetting();
            system.SaveIntegratedSDDServerSetting(setting);
        }
    }
}
