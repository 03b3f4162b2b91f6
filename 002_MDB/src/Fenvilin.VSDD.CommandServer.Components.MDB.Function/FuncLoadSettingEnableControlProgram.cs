/*
 * Returns the stored value of the control-program enable setting. The action settings are loaded
 * from vSDDSystem.VSDDActionSettingPath through vSDDActionSetting.LoadSetting on each call, and
 * the integer field SettingEnableControlProgram is returned as the result code. When no setting
 * object is loaded, the fixed code 1 is returned instead.
 */
using System;
using System.Reflection;
using log4net;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.Components.Persistences;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// Amada制御用プログラムの有効化設定を読み取る
    /// </summary>
    /// <remarks></remarks>
    public class FuncLoadSettingEnableControlProgram : BaseFunction
    {

        // ===========================================================================
        // = Private Fields
        // ===========================================================================

        #region Private Fields

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion


        // ===========================================================================
        // = Constructors
        // ===========================================================================

        #region Constructors

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        /// <param name="funcData">機能に渡されるデータ</param>
        /// <remarks></remarks>
        public FuncLoadSettingEnableControlProgram(Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore.FuncData funcData)
            : base(funcData)
        {
        }

        #endregion


        // ===========================================================================
        // = Public Methods
        // ===========================================================================

        #region Public Methods

        /// <summary>
        /// Amada制御用プログラムの有効化設定を読み取ります
        /// </summary>
        /// <param name="commandContext">コマンドコンテキスト</param>
        /// <returns>結果コード</returns>
        /// <remarks></remarks>
        public Int32 LoadSettingEnableControlProgram(Fenvilin.VSDD.CommandServer.Engine.CommandContext commandContext)
        {
            // LoadSetting is called on every request, and this class keeps nothing between calls.
            vSDDActionSetting setting = vSDDActionSetting.LoadSetting(vSDDSystem.VSDDActionSettingPath);
            if (setting == null)
            {
                // A null setting gives 1, which callers receive exactly as they would a stored
                // value of 1.
                return 1;
            }

            // Otherwise the stored integer is passed back unchanged.
            return setting.SettingEnableControlProgram;
        }

        #endregion
    }
}
