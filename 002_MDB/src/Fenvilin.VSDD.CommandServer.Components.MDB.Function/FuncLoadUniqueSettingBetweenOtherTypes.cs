/*
 * Returns the unique setting that applies between components of different types. It creates a
 * ComLoadUniqueSetting from this function's FuncData and passes its integer result through,
 * ignoring the CommandContext.
 */
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Engine;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	/// <summary>
	/// Summary description for FuncLoadUniqueSettingBetweenOtherTypes.
	/// </summary>
	public class FuncLoadUniqueSettingBetweenOtherTypes : BaseFunction
	{
		// ***************************************************************
		#region Function logging initialization
		// ***************************************************************
		private static readonly log4net.ILog log =
			log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		#endregion

		public FuncLoadUniqueSettingBetweenOtherTypes(FuncData funcData) : base(funcData) {}

		public int LoadUniqueSettingBetweenOtherTypes( CommandContext commandContext)
		{
			// A new helper is made per call, so nothing is kept on this function between requests.
			ComLoadUniqueSetting comLoadSpecialSetting = new ComLoadUniqueSetting( this.FuncData);
			return comLoadSpecialSetting.LoadUniqueSettingBetweenOtherTypes();
		}
	}
}
