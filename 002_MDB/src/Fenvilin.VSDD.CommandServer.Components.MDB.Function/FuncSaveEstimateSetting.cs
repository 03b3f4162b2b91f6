/*
 * Writes the service estimate setting through a new vSDDSystem; the command context is accepted
 * and ignored.
 */
using System.Reflection;

using log4net;

using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.Commons;

using Fenvilin.VSDD.CommandServer.Engine;


namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncSaveEstimateSetting : BaseFunction
    {
        static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FuncSaveEstimateSetting(DataStore.FuncData funcData) : base(funcData) { }

        public void SaveEstimateSetting(CommandContext commandContext, vSDDServiceEstimateSetting setting)
        {
            this.SaveEstimateSetting(setting);
        }

        public void SaveEstimateSetting(vSDDServiceEstimateSetting setting)
        {
            new vSDDSystem().SaveServiceEstimateSetting(setting);
        }
    }
}
