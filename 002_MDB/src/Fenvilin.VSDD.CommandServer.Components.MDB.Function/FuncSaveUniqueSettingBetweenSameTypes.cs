/*
 * Passes a request to save the uniqueness setting between same types on to Shell.vSDDSystem. The
 * command-context overload ignores its context and calls the int-only overload. That overload
 * passes the value through unchanged to a newly created vSDDSystem.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function 
{
    /// <summary>
    /// クラス名(Class name)     ：FuncSaveUniqueSettingBetweenSameTypes クラス<br />
    ///                                                                               <br />
    /// 機能概要(Functional overview) ：FuncSaveUniqueSettingBetweenSameTypesクラスの定義<br />
    /// </summary>
    public class FuncSaveUniqueSettingBetweenSameTypes : BaseFunction
    {
        #region 定数
        /// <summary>
        /// Log
        /// </summary>
        private static readonly log4net.ILog log
          = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion
        #region 変数

        #endregion
        #region プロパティ

        #endregion
        #region 初期化・終了処理

        /// <summary>
        /// FuncSaveUniqueSettingBetweenSameTypesコンストラクター
        /// </summary>
        /// <param name="funcData">データストア</param>
        public FuncSaveUniqueSettingBetweenSameTypes( Function.DataStore.FuncData funcData )

            : base( funcData )
        {
        }

        #endregion
        #region パブリックメソッド

        public void SaveUniqueSettingBetweenSameTypes( Fenvilin.VSDD.CommandServer.Engine.CommandContext commandContext, int duclication )
        {
            // The command context is not used; only the duclication value is forwarded.
            this.SaveUniqueSettingBetweenSameTypes( duclication );
        }

        public void SaveUniqueSettingBetweenSameTypes( int duclication )
        {
            // A new vSDDSystem is created for each call, so this class keeps no state between
            // calls.
            new Shell.vSDDSystem().SaveUniqueSettingBetweenSameTypes( duclication );
        }

        #endregion
        #region プライベートメソッド

        #endregion
    }
}
