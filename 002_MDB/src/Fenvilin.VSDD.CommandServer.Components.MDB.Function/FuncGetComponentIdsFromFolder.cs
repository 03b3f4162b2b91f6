/*
 * Returns the component IDs inside a folder, optionally including every subfolder below it. Both
 * public overloads funnel into a recursive helper. That helper lists the folder's own components
 * through the LoadAllComponentsFromFolderCSV handler. When subfolders are wanted, it asks the
 * folder handler for direct child folder IDs and recurses into each, appending their IDs after the
 * parent's. Both lookups return null instead of an empty list when no rows come back, so the final
 * result can be null.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;

using Fenvilin.VSDD.CommandServer.Infra;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function {
	/// <summary>指定フォルダIDの中を探索し、フォルダ内のコンポーネントIDリストを返す機能を提供するクラス</summary>
	public class FuncGetComponentIdsFromFrolder : BaseFunction {

		/// <summary>機能クラス コンストラクタ</summary>
		public FuncGetComponentIdsFromFrolder(FuncData funcData)
			: base(funcData) {

        }

        ///<summary>コンポーネントID一覧取得</summary>
        public IList<string> GetComponentIdsFromFolder(CommandContext dmy, string folderId, bool includeSubFolder) {
            // The context argument is ignored.
            return this.GetComponentIdsFromFolder(folderId, includeSubFolder);
        }

        public IList<string> GetComponentIdsFromFolder(string folderId, bool includeSubFolder)
        {            
            return this.GetComponentIdsFromFolderInternal(folderId, includeSubFolder);
        }

        #region private method
        /// <summary>
        /// Order is the folder's own IDs first, then each subfolder depth-first. Example: folder F
        /// holds [a], with subfolders S1 holding [b] and S2 holding [c]; the result is [a, b, c].
        /// </summary>
        private IList<string> GetComponentIdsFromFolderInternal(string folderId, bool includeSubFolder) {
            IList<string> componentIds = this.GetComponentIdsFromFolderInternal(folderId);
            if (includeSubFolder) {
                IList<string> subFolderIds = this.GetSubFolderIds(folderId);
                if (subFolderIds != null) {
                    foreach (string theSubFolderId in subFolderIds) {
                        // Passing true makes every level recurse, so the walk covers the whole
                        // subtree and its depth equals the folder nesting.
                        IList<string> subComponentIds = this.GetComponentIdsFromFolderInternal(theSubFolderId, true);
                        if (subComponentIds != null) {
                            foreach (string theSubComponentId in subComponentIds) {
                                // The list can still be null here when the folder has no
                                // components of its own, so it is created on the first ID from a
                                // subfolder.
                                if (componentIds == null) {
                                    componentIds = new List<string>();
                                }
                                componentIds.Add(theSubComponentId);
                            }
                        }
                    }
                }
            }
            return componentIds;
        }
        private IList<string> GetComponentIdsFromFolderInternal(string folderId) {
            // The handler is fetched by name and cast with as, so a handler of another type leaves
            // this variable null.
            IDbLoadAllComponentsFromFolderCSV dbLoadAllComponentsFromFolderCSV = this.DBManager.GetServerHandling("LoadAllComponentsFromFolderCSV") as IDbLoadAllComponentsFromFolderCSV;

            Hashtable parameters = new Hashtable();
            // The same folder ID is bound to both the _a and _b parameters of the query.
            parameters.Add("[@ParentFolderId_a]", folderId);
            parameters.Add("[@ParentFolderId_b]", folderId);
            IList<string> returnValue = null;
            using (VSDDDataReader reader = dbLoadAllComponentsFromFolderCSV.LoadAllComponentsFromFolderCSV(
                parameters, DXDisplayTarget.SEARCH)) {
                while (reader.Read()) {
                    // The list is created lazily, so a folder with no component rows yields null.
                    if (returnValue == null) {
                        returnValue = new List<string>();
                    }
                    returnValue.Add(reader.GetString("ComponentID"));
                }
            }
            return returnValue;
        }
        private IList<string> GetSubFolderIds(string folderId) {
            IDbFolder dbFolder = this.FuncData.DBManager.GetServerHandlingFolder();
            IList<string> returnValue = null;
            Hashtable parameters = new Hashtable();
            // Only direct children are returned; deeper levels are reached by the caller's
            // recursion.
            parameters.Add("@folderId", folderId);
            using (VSDDDataReader reader = dbFolder.LoadSubFolders(parameters)) {
                while (reader.Read()) {
                    if (returnValue == null) {
                        returnValue = new List<string>();
                    }
                    returnValue.Add(reader.GetString("FolderID"));
                }
            }
            return returnValue;
        }
        #endregion
    }

}
