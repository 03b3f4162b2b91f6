/*
 * Stores the three action-setting flags in the settings file at vSDDSystem.VSDDActionSettingPath.
 * It loads the current file first, so any other values in it are written back unchanged.
 */
using System;
using System.Reflection;

using log4net;

using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.Commons;

using Fenvilin.VSDD.CommandServer.Engine;


namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncSaveActionSetting : BaseFunction
    {
        static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FuncSaveActionSetting(DataStore.FuncData funcData) : base(funcData) { }

        /// <summary>
        /// アクション設定を[VSDDCommons\settings.config]
        /// </summary>
        /// <param name="commandContext">command context</param>
        /// <param name="regSetting">アクション設定情報</param>        
        /// <returns></returns>
        public bool SaveActionSetting(CommandContext commandContext, vSDDActionSetting regSetting)
        {
            if (regSetting == null)
            {
                throw new ArgumentNullException("regSetting");
            }
            // If the file cannot be loaded, a fresh setting object is used. Only the three copied
            // flags then come from the caller.
            vSDDActionSetting setting = vSDDActionSetting.LoadSetting(vSDDSystem.VSDDActionSettingPath);
            if (setting == null)
            {
                setting = new vSDDActionSetting();
            }
            setting.SettingEnableControlProgram = regSetting.SettingEnableControlProgram;
            setting.SettingEnableChangeOwnClient = regSetting.SettingEnableChangeOwnClient;
            setting.SettingEnableHideOnlyPart = regSetting.SettingEnableHideOnlyPart;
            vSDDActionSetting.SaveSetting(setting, vSDDSystem.VSDDActionSettingPath);
            // Always returns true once SaveSetting returns. Failures surface only as exceptions.
            return true;
        }
    }
}
