/*
 * Returns the open-lock service setting as an int read through a newly created vSDDSystem. The
 * CommandContext is not used, and nothing is cached here.
 */
using System.Reflection;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Shell;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	/// <summary>
	/// Summary description for FuncLoadOpenLockSetting.
	/// </summary>
	public class FuncLoadOpenLockSetting : BaseFunction
	{
		// ***************************************************************
		#region Function logging initialization
		// ***************************************************************

		private static readonly log4net.ILog log =
			log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		#endregion

		public FuncLoadOpenLockSetting(FuncData funcData) : base(funcData)
		{
		}

		public int LoadOpenLockSetting( CommandContext commandContext)
		{
			// The value is passed through unchanged, with no validation or default in this class.
			return new vSDDSystem().LoadServiceSettingOpenLock();
		}
	}
}
