/*
 * Reads and refreshes the setting that says whether bend-schedule operation with the linked SDD is
 * in use. Loading reads an integer from the system configuration through vSDDSystem. Refreshing
 * delegates to a static reader on ComSddScheduleController.
 */
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Engine.Exceptions;
using Fenvilin.VSDD.Shell;
using log4net;
using System.Reflection;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// Both members go straight to configuration readers, and nothing is stored on the instance
    /// between calls.
    /// </summary>
    public class FuncLoadSettingBendScheduleOperationWithSdd : BaseFunction
    {
        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="funcData"></param>
        public FuncLoadSettingBendScheduleOperationWithSdd(FuncData funcData)
            : base(funcData)
        {
        }
        #endregion

        #region public int LoadSettingBendScheduleOperationWithSdd(CommandContext commandContext)
        /// <summary>
        /// 連携SDD機能の利用状態
        /// </summary>
        /// <param name="commandContext">起動コンテキスト</param>
        /// <returns>0:利用なし,1:利用あり</returns>
        public int LoadSettingBendScheduleOperationWithSdd(CommandContext commandContext)
        {
            // SystemConfigファイルを読み込みメソッド呼出しの返却値となる数値に変換します。
            return new vSDDSystem().LoadServiceSettingBendScheduleOperationWithSdd();
        }

        /// <summary>
        /// 連携SDD機能の利用状態
        /// </summary>
        public void UpdateSettingBendScheduleOperationWithSddFromXml()
        {
            // This is a static call that uses neither FuncData nor any instance state, so its
            // effect is the same whichever object calls it.
            ComSddScheduleController.ReadBendScheduleOperationWithSddEnable();
        }
        #endregion

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
