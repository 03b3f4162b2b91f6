/*
 * Returns the unique setting that applies between components of the same type. It goes through a
 * ComLoadUniqueSetting built from this function's FuncData and passes the integer result through
 * unchanged.
 */
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Engine;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	/// <summary>
	/// Summary description for FuncLoadUniqueSettingBetweenSameTypes.
	/// </summary>
	public class FuncLoadUniqueSettingBetweenSameTypes : BaseFunction
	{
		// ***************************************************************
		#region Function logging initialization
		// ***************************************************************

		private static readonly log4net.ILog log =
			log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		#endregion

		public FuncLoadUniqueSettingBetweenSameTypes(FuncData funcData) : base(funcData) {}

		// データベースではなくキャッシュから取得する
		public int LoadUniqueSettingBetweenSameTypes( CommandContext commandContext)
		{
			// The CommandContext is ignored. A fresh helper is created per call, and its result is
			// returned without checks.
			ComLoadUniqueSetting comLoadSpecialSetting = new ComLoadUniqueSetting( this.FuncData);
			return comLoadSpecialSetting.LoadUniqueSettingBetweenSameTypes();
		}
	}
}
