using log4net;
using System.Reflection;

using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.Shell.Settings;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// Function:Save the setting of displaying in one line program excluding component name that has specified suffix with SDD to the parameter file.
    /// </summary>
    public class FuncSaveDisplaySingleLineWithSDDSetting : BaseFunction
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FuncSaveDisplaySingleLineWithSDDSetting(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// Save the setting of displaying in one line program excluding component name that has specified suffix with SDD.
        /// </summary>
        /// <param name="commandContext">Command Context</param>
        /// <param name="displaySingleLineWithSDDEnable">The setting of displaying in one line program 
        /// excluding component name that has specified suffix with SDD(0:Off 1:On).</param>
        public void SaveDisplaySingleLineWithSDDSetting(CommandContext commandContext, int displaySingleLineWithSDDEnable)
        {
            // A fresh vSDDSystem is used on each call; the value is passed through as given, with
            // 0 meaning off and 1 meaning on.
            vSDDSystem system = new vSDDSystem();
            system.SaveServiceSettingDisplaySingleLineWithSDD(displaySingleLineWithSDDEnable);
        }
    }
}
