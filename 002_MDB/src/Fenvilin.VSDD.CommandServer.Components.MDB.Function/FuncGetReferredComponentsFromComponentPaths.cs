/*
 * For each component path, finds the component, loads its reference information and returns the
 * related components keyed by that path. ComCheckExisting resolves the path to a component ID.
 * FuncLoadComponentReference supplies the reference info. Its ID list, converted with GetRealId,
 * goes to FuncLoadComponentsById. All three helpers are created once per call on this FuncData,
 * and each is called with a null context.
 */
using System;
using System.Collections.Generic;

using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Shell;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function {

	/// <summary>指定コンポーネントパスリストの関連部品を返却する機能を提供するクラス</summary>
	public class FuncGetReferredComponentsFromComponentPaths : BaseFunction {

		/// <summary>機能クラス コンストラクタ</summary>
		public FuncGetReferredComponentsFromComponentPaths(FuncData funcData)
			: base(funcData) {

        }

        ///<summary>指定コンポーネントパスリストの関連部品を返却する</summary>
        public IDictionary<string, IList<Component>> GetReferredComponentsFromComponentPaths(CommandContext dmy, IList<string> componentPaths) {
            // The context argument is ignored.
            return this.GetReferredComponentsFromComponentPaths(componentPaths);
        }

        public IDictionary<string, IList<Component>> GetReferredComponentsFromComponentPaths(IList<string> componentPaths)
        {
            if (componentPaths == null) {
                throw new ArgumentNullException("componentPaths");
            }
            // Stays null when no path resolves to a component, so callers can get null rather than
            // an empty dictionary.
            IDictionary<string, IList<Component>> dictionary = null;

            ComCheckExisting check = new ComCheckExisting(this.FuncData);
            FuncLoadComponentReference componentReference = new FuncLoadComponentReference(this.FuncData);
            FuncLoadComponentsById loadComponentsById = new FuncLoadComponentsById(this.FuncData);

            foreach (var componentPath in componentPaths) {
                string componentID;
                string checkPath;
                // Paths that fail the existence check are skipped without an entry or an error.
                if (check.CheckExisting((CommandContext)null, "Component", null, componentPath, out componentID, out checkPath)) {
                    vSDDComponentReferenceInfo reference = componentReference.LoadComponentReference((CommandContext)null, componentID, null, false);
                    // The reference's ID list is taken with GetIdList(false) and converted with
                    // GetRealId before loading.
                    IList<Component> relatedComponentList = loadComponentsById.LoadComponentsById(null, Component.GetRealId(reference.GetIdList(false)));
                    if (dictionary == null) {
                        dictionary = new Dictionary<string, IList<Component>>();
                    }
                    // Add throws ArgumentException if the same existing path appears twice in the
                    // input.
                    dictionary.Add(componentPath, relatedComponentList);
                }
            }
            return dictionary;
        }
    }
}
