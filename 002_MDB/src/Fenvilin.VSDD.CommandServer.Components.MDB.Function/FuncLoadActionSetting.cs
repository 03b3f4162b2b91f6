/*
 * Reads the action setting from the file at vSDDSystem.VSDDActionSettingPath. If loading gives
 * null, it hands back a default vSDDActionSetting instead, so LoadActionSetting never returns
 * null.
 */
using System;
using log4net;
using System.Reflection;

using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Shell.Settings;
using Fenvilin.VSDD.Shell;
using System.Management;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// Function：Load of action setting.
    /// </summary>
    public class FuncLoadActionSetting : BaseFunction
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FuncLoadActionSetting(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// Load the action setting.
        /// </summary>
        /// <param name="commandContext">Command context</param>
        /// <returns>Action setting</returns>
        public vSDDActionSetting LoadActionSetting(CommandContext commandContext)
        {
            vSDDActionSetting setting = vSDDActionSetting.LoadSetting(vSDDSystem.VSDDActionSettingPath);

            // A null result from LoadSetting is replaced by a new default instance rather than
            // passed on, and that default is not saved to the file here.
            if (setting == null)
            {
                return new vSDDActionSetting();
            }
            else
            {
                return setting;
            }
        }
    }
}
