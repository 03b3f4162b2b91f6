/*
 * Stores one integer setting, SettingDoQueryForBend, in the action settings file. It loads the
 * file, changes that single value and saves it back, so the other settings in the file are kept.
 */
using System.Reflection;
using log4net;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Components;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncSaveSettingDoQueryForBend : BaseFunction
    {
        //ログ出力
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="funcData"></param>
        public FuncSaveSettingDoQueryForBend(FuncData funcData)
            : base(funcData)
        {
        }

        public bool SaveSettingDoQueryForBend(CommandContext commandContext, int val)
        {
            //設定ファイル
            vSDDActionSetting setting = vSDDActionSetting.LoadSetting(Fenvilin.VSDD.Shell.vSDDSystem.VSDDActionSettingPath);
            // When LoadSetting yields null, a new default settings object is used, so the saved
            // file then carries defaults for every other setting.
            if (setting == null)
            {
                setting = new vSDDActionSetting();
            }
            setting.SettingDoQueryForBend = val;
            vSDDActionSetting.SaveSetting(setting, Fenvilin.VSDD.Shell.vSDDSystem.VSDDActionSettingPath);
            // The result is true on every path that returns.
            return true;
        }
    }
}
