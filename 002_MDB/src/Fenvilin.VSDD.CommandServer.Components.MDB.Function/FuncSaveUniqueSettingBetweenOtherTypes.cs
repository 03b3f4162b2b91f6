/*
 * Passes a request to save the uniqueness setting between different types on to Shell.vSDDSystem.
 * The command-context overload ignores its context and calls the int-only overload. That overload
 * passes the duplication value through unchanged to a newly created vSDDSystem.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function 
{
    /// <summary>
    /// クラス名(Class name)     ：FuncSaveUniqueSettingBetweenOtherTypes クラス<br />
    ///                                                                               <br />
    /// 機能概要(Functional overview) ：FuncSaveUniqueSettingBetweenOtherTypesクラスの定義<br />
    /// </summary>
    public class FuncSaveUniqueSettingBetweenOtherTypes : BaseFunction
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
        /// FuncSaveUniqueSettingBetweenOtherTypesコンストラクター
        /// </summary>
        /// <param name="funcData">データストア</param>
        public FuncSaveUniqueSettingBetweenOtherTypes( Function.DataStore.FuncData funcData )

            : base( funcData )
        {
        }

        #endregion
        #region パブリックメソッド

        public void SaveUniqueSettingBetweenOtherTypes( Fenvilin.VSDD.CommandServer.Engine.CommandContext commandContext, int duplication )
        {
            // The command context is not used; only the duplication value is forwarded.
            this.SaveUniqueSettingBetweenOtherTypes( duplication );
        }

        public void SaveUniqueSettingBetweenOtherTypes( int duplication )
        {
            // A new vSDDSystem is created for each call, so this class keeps no state between
            // calls.
            new Shell.vSDDSystem().SaveUniqueSettingBetweenOtherTypes( duplication );
        }

        #endregion
        #region プライベートメソッド

        #endregion
    }
}
