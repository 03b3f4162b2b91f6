/*
 * Resolves related component paths for an element path by handing the request to a FuncRelatedPart
 * built from this function's FuncData. The returned map comes straight from that helper.
 */
using System.Collections.Generic;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	/// <summary>
	/// Summary description for FuncGetRelatedComponentPaths.
	/// </summary>
	public class FuncGetRelatedComponentPaths : BaseFunction
	{
		// ***************************************************************
		#region Function logging initialization
		// ***************************************************************

		private static readonly log4net.ILog log =
			log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		#endregion

		public FuncGetRelatedComponentPaths(FuncData funcData) : base(funcData) {}

		/// <summary>
		/// The CommandContext argument is never read. A new FuncRelatedPart is created on every
		/// call, so no state carries over between calls.
		/// </summary>
		public Dictionary<string, string> GetRelatedComponentPaths( CommandContext dmy, string elementPath)
		{
			FuncRelatedPart funcRelatedPart = new FuncRelatedPart( this.FuncData);
			return funcRelatedPart.GetRelatedComponentPaths( elementPath);
		}
	}
}
