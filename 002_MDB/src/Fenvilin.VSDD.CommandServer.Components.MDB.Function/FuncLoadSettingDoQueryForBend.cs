/*
 * Returns the bend query setting from the action setting file at vSDDSystem.VSDDActionSettingPath,
 * loaded anew on each call. The CommandContext is not used.
 */
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Shell;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	/// <summary>
	/// Summary description for FuncLoadSettingDoQueryForBend.
	/// </summary>
	public class FuncLoadSettingDoQueryForBend : BaseFunction
	{
		// ***************************************************************
		#region Function logging initialization
		// ***************************************************************
		
		private static readonly log4net.ILog log =
			log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		#endregion

		public FuncLoadSettingDoQueryForBend(DataStore.FuncData funcData) : base(funcData)
		{
		}

		public int LoadSettingDoQueryForBend( CommandContext commandContext)
		{
			vSDDActionSetting vactSetting = vSDDActionSetting.LoadSetting( vSDDSystem.VSDDActionSettingPath);

			// If no setting could be loaded, the method returns 0 instead of failing.
			if( vactSetting == null)
			{
				return 0;
			}

			// Otherwise the stored value is returned unchanged.
			return vactSetting.SettingDoQueryForBend;
		}
	}
}
