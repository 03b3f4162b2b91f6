/*
 * Saves a backup setting by creating a new vSDDSystem and calling its SaveBackupSetting. A Debug
 * log line is written just before the call and another just after it.
 */
using log4net;
using System.Reflection;

using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.Shell.Settings;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// Function:Save backup setting.
    /// </summary>
    public class FuncSaveBackupSetting : BaseFunction
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FuncSaveBackupSetting(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// Save backup setting.
        /// </summary>
        /// <param name="commandContext">Command Context</param>
        /// <param name="setting">Backup setting</param>
        public void SaveBackupSetting(CommandContext commandContext, vSDDBackupSetting setting)
        {
            log.Debug("Before SaveBackupSetting();");
            vSDDSystem system = new vSDDSystem();
            // If the save throws, the "After" debug line is not written, so a logged pair marks a
            // save that completed.
            system.SaveBackupSetting(setting);
            log.Debug("After SaveBackupSetting();");
        }
    }
}
