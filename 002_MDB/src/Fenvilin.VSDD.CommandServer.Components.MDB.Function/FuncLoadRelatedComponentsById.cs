/*
 * Loads the component related to a given component. The public ID is converted with
 * Component.GetRealId, FuncRelatedPart maps it to one related ID, and FuncLoadComponentsById loads
 * that single ID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Components;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	/// <summary>
	/// Summary description for FuncLoadRelatedComponentsById.
	/// </summary>
	public class FuncLoadRelatedComponentsById : BaseFunction
	{
		// ***************************************************************
		#region Function logging initialization
		// ***************************************************************

		private static readonly log4net.ILog log =
			log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		#endregion

		public FuncLoadRelatedComponentsById(FuncData funcData) : base(funcData) {}

		/// <summary>
		/// Synchronized serialises calls on this instance. A null or empty related ID returns null
		/// rather than an empty list, so callers must check for null.
		/// </summary>
		[MethodImplAttribute(MethodImplOptions.Synchronized)]
		public IList<Component> LoadRelatedComponentsById( CommandContext ctx, string componentId)
		{
			FuncRelatedPart funcRelatedPart = new FuncRelatedPart( this.FuncData);
			string relatedId = funcRelatedPart.GetRelatedID(Component.GetRealId(componentId));
			if (String.IsNullOrEmpty(relatedId))
			{
				return null;
			}

			List<string> idList = new List<string>();
			idList.Add(relatedId);

			FuncLoadComponentsById funcLoadComponentsById = new FuncLoadComponentsById( this.FuncData);
			// The caller's context is not forwarded; null is passed instead.
			return funcLoadComponentsById.LoadComponentsById( null, idList);
		}
	}
}
