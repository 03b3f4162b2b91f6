using log4net;
using System.Reflection;

using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.Shell.Settings;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// Function:Save setting of displaying one line program for single line display SDD to parameter file.
    /// </summary>
    public class FuncSaveDisplaySingleLineSetting : BaseFunction
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FuncSaveDisplaySingleLineSetting(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// Save setting of displaying one line program for single line display SDD.
        /// </summary>
        /// <param name="commandContext">Command Context</param>
        /// <param name="displaySingleLineEnable">Setting of displaying one line program 
        /// for single line display SDD.(0:Off 1:On)</param>
        public void SaveDisplaySingleLineSetting(CommandContext commandContext, int displaySingleLineEnable)
        {
            // A fresh vSDDSystem is used on each call; the value is passed through as given, with
            // 0 meaning off and 1 meaning on.
            vSDDSystem system = new vSDDSystem();
            system.SaveServiceSettingDisplaySingleLine(displaySingleLineEnable);
        }
    }
}
