/*
 * Loads the components related to a component, including sub-parts, and optionally those related
 * to the components it references. IDs come from FuncRelatedPart.GetRelatedIDwithSub and, when
 * references are requested, from FuncLoadComponentReference. All gathered IDs then go to
 * FuncLoadComponentsById in one call.
 */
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
	/// Summary description for FuncLoadRelatedComponentsByIdwithSub.
	/// </summary>
	public class FuncLoadRelatedComponentsByIdwithSub : BaseFunction
	{
		// ***************************************************************
		#region Function logging initialization
		// ***************************************************************

		private static readonly log4net.ILog log =
			log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		#endregion

		public FuncLoadRelatedComponentsByIdwithSub( FuncData funcData) : base(funcData) {}

		/// <summary>
		/// This overload never includes references. Only it is synchronized; the three-argument
		/// overload takes no lock of its own.
		/// </summary>
		[MethodImplAttribute(MethodImplOptions.Synchronized)]
		public IList<Component> LoadRelatedComponentsByIdwithSub( CommandContext ctx, string componentId)
		{
			return this.LoadRelatedComponentsByIdwithSub(ctx, componentId, false);
		}

		public IList<Component> LoadRelatedComponentsByIdwithSub( CommandContext ctx, string componentId, bool withReference)
		{
			FuncRelatedPart funcRelatedPart = new FuncRelatedPart( this.FuncData);
			List<string> relatedIdList = funcRelatedPart.GetRelatedIDwithSub(Component.GetRealId(componentId));
			// A null result ends the call with null. An empty list continues and loads an empty ID
			// set.
			if (relatedIdList == null)
			{
				return null;
			}

			List<string> idList = new List<string>();
			foreach (string idtmp in relatedIdList)
			{
				idList.Add( idtmp);
			}

			if (withReference)
			{
				FuncLoadComponentReference funcLoadComponentReference = new FuncLoadComponentReference( this.FuncData);
				// The reference lookup receives the public componentId as given, while the lookup
				// above used its real ID. Reference IDs go to GetRelatedIDwithSub directly.
				// Duplicates are not removed, so an ID related to both the source and a reference
				// appears twice.
				foreach (string refIdtmp in funcLoadComponentReference.LoadComponentReference( ctx, componentId, null, true).GetIdList())
				{
					foreach (string id in funcRelatedPart.GetRelatedIDwithSub( refIdtmp))
					{
						idList.Add( id);
					}
				}
			}

			FuncLoadComponentsById funcLoadComponentsById = new FuncLoadComponentsById( this.FuncData);
			return funcLoadComponentsById.LoadComponentsById( null, idList);
		}
	}
}
