/*
 * Reads the automatic-delete settings by creating a vSDDSystem and returning what its
 * LoadAutoDeleteSetting gives. An info line is logged before and after, and the command context is
 * not used.
 */
using System.Reflection;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.Shell;
using log4net;
using Fenvilin.VSDD.CommandServer.Engine;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncLoadAutoDeleteSetting : BaseFunction
    {
        #region Log
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);        
        #endregion

        public FuncLoadAutoDeleteSetting(FuncData funcData) : base(funcData)
        {
        }

        #region 概要
        /// <summary>
        /// 概要 : 自動削除設定の読込
        /// 詳細 :　自動削除設定を読み込む
        /// </summary>
        /// <param name="commandContext">commandContext</param>
        /// <returns></returns>
        /// <remarks>
        /// <para>
        ///  1 自動削除設定読込要求
        /// </para>
        /// </remarks>
        #endregion
        public vSDDAutoDeleteSetting LoadAutoDeleteSetting(CommandContext commandContext)
        {
            // Log
            log.Info("LoadAutoDeleteSetting Start");

            // - 処理概要コメント -------------------------------
            //   1 自動削除設定読込要求
            // --------------------------------------------------

            //  ------------------------------------
            // | 1 自動削除設定読込要求      <-Shell |
            //  ------------------------------------
            vSDDSystem vs = new vSDDSystem();
            // A new vSDDSystem is created on every call and no state is kept between calls.
            // Whatever the load returns passes straight to the caller. Any exception also passes
            // through, so the End line is logged only on success.
            vSDDAutoDeleteSetting autoDelSetting = vs.LoadAutoDeleteSetting();

            // Log 出力
            log.Info("LoadAutoDeleteSetting End");
            return autoDelSetting;
        }
    }
}
