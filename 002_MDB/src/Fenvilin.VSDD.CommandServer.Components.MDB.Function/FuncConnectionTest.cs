using System.Reflection;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using log4net;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	/// <summary>
	/// Functional Model
	/// Involved in modeling the functional and/or data semantics
	/// Encapsulate and protect the business logic object
	/// </summary>
    public class FuncConnectionTest : BaseFunction
    {
		#region Construction and Destruction

		/// <summary>
		/// Constructor
		/// </summary>
        public FuncConnectionTest(FuncData funcData) : base(funcData)
		{}

        #endregion
        #region Static fields

        // ログ出力のFasadeクラスのインスタンス取得
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion // Static fields

        /// <summary>
        /// 接続確認
        /// <param name="commandContext">コマンドコンテキスト</param>
        /// <param name="Id">スレッドID</param>
        /// <remarks></remarks>
        /// </summary>
        /// <returns>処理結果</returns>
        public bool ConnectionTest(CommandContext commandContext, string Id)
        {
            // Always returns true. Neither argument is read, so the result shows only that the
            // call reached this method.
            return true;
        }
    }
}
//end of file
