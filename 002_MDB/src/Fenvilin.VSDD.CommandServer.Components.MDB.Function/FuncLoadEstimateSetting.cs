/*
 * Returns the service estimate setting through vSDDSystem. The command-style overload ignores its
 * CommandContext and forwards to the parameterless overload. That overload builds a new vSDDSystem
 * each time and returns its LoadServiceEstimateSetting result unchanged.
 */
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Shell;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	/// <summary>
	/// Summary description for FuncLoadEstimateSetting.
	/// </summary>
	public class FuncLoadEstimateSetting : BaseFunction
	{
		// ***************************************************************
		#region Function logging initialization
		// ***************************************************************

		private static readonly log4net.ILog log =
			log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		#endregion

		public FuncLoadEstimateSetting( DataStore.FuncData funcData) : base(funcData)
		{
		}

		/// <summary>
		/// Entry point for the command server. The context is unused, so callers without one can
		/// call the parameterless overload directly.
		/// </summary>
		public vSDDServiceEstimateSetting LoadEstimateSetting( CommandContext commandContext )
		{ 
			return LoadEstimateSetting();
		}

		/// <summary>
		/// Load estimate settings
		/// </summary>
		/// <returns>Estimate setting value</returns>
		public vSDDServiceEstimateSetting LoadEstimateSetting()
		{
			// A new instance is made per call, and nothing is cached in this class.
			vSDDSystem vSystem = new vSDDSystem();
			return vSystem.LoadServiceEstimateSetting();
		}
	}
}
