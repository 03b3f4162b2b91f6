/*
 * Stores SettingEnableControlProgram in the action settings file by loading, changing and saving
 * it. When the value is 1, it also makes the tool-setup handler run
 * UpdateProgramDisabledFlgToEnable on existing data.
 */
using System.Reflection;
using log4net;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Components;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncSaveSettingEnableControlProgram : BaseFunction
    {
        //ログ出力
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="funcData"></param>
        public FuncSaveSettingEnableControlProgram(FuncData funcData)
            : base(funcData)
        {
        }

        public bool SaveSettingEnableControlProgram(CommandContext commandContext, int val)
        {
            //設定ファイル
            vSDDActionSetting setting = vSDDActionSetting.LoadSetting(Fenvilin.VSDD.Shell.vSDDSystem.VSDDActionSettingPath);
            // A null load result is replaced by a default object, so every other setting is saved
            // with its default value.
            if (setting == null)
            {
                setting = new vSDDActionSetting();
            }
            setting.SettingEnableControlProgram = val;
            vSDDActionSetting.SaveSetting(setting, Fenvilin.VSDD.Shell.vSDDSystem.VSDDActionSettingPath);

            // Only exactly 1 triggers the update; 0 or any other value changes the file alone. The
            // file is saved before the update runs.
            if (val == 1)
            {
                //既存データに対し、現在のRotation, ThreeZT機能の設定値を反映する
                DBManager.GetServerHandlingToolSetup().UpdateProgramDisabledFlgToEnable();
            }

            return true;
        }
    }
}
