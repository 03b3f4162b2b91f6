/*
 * Maps a program ID to its component ID. The program ID is normalised with Program.GetRealId, and
 * the PI operator handler performs the lookup.
 */
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using log4net;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function {
	/**
	  * @brief 機能インスタンスです。
	  * <br>概要 ： プログラムIDからコンポーネントIDを返します。
	  */
	public class FuncGetComponentIDByProgramID : BaseFunction
	{
		private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public FuncGetComponentIDByProgramID(FuncData funcData) : base(funcData){}

		/// <summary>
		/// プログラムIDからコンポーネントIDを取得します。
		/// </summary>
		/// <param name="dummy"></param>
		/// <param name="programID"></param>
		/// <returns></returns>
		public string GetComponentIDByProgramID(CommandContext dummy, string programID) {
			// The context argument is ignored; this overload only forwards the program ID.
			return GetComponentIDByProgramID(programID);
		}

		public string GetComponentIDByProgramID(string programID) {
			// [ver.2.1.2] ID体系変更対応
			string realProgramID = Program.GetRealId(programID);


			// The handler's answer is returned unchanged, including whatever it returns when no
			// component matches.
			return FuncData.DBManager.GetServerHandlingPIOperator().GetComponentIDByProgramID(realProgramID);
		}
	}
}
