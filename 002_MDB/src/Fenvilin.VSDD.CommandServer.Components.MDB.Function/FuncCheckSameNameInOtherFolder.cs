/*
 * Detects when components being checked share a name with a component in a different folder
 * somewhere in the same reference trees. The list overload turns request items into a set of
 * component paths and calls the ID overload. That overload walks up the reference links from the
 * given component to its top-level roots, loads each root's reference tree, and compares every
 * node with every checked path. All clashes are collected first and thrown together as one
 * ExistsSameNameInOtherFolderException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.Commons.Exceptions;
using Fenvilin.VSDD.Components.Persistences;
using System.Reflection;
using log4net;
using Fenvilin.VSDD.CommandServer.Persistences;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Components.Messages.StringConstants;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncCheckSameNameInOtherFolder : BaseFunction
    {
        #region Constructors
        public FuncCheckSameNameInOtherFolder(FuncData funcData)
            : base(funcData)
        {
        }
        #endregion

        #region Public Methods

		/// <summary>
		/// Check same name in other folder from tree and integrated sdd.
		/// </summary>
		/// <param name="commandContext">クライアント情報</param>
		public void CheckSameNameInOtherFolder(CommandContext commandContext, IList<IDictionary<string, object>> items)
		{
			List<string> checkPathList = new List<string>();

			foreach (var item in items) {
				// Only Component items are checked. A Path value is used as it is; otherwise the
				// ID is resolved to a path through ComCheckExisting.
				if (item["ItemType"].ToString().Equals("Component")) {
					string path = null;
					if (item.ContainsKey("Path")) {
						path = item["Path"].ToString();
				    } else if (item.ContainsKey("ID")) {

						string key = item["ID"].ToString();

						ComCheckExisting comCheckExisting = new ComCheckExisting(FuncData);
						comCheckExisting.CheckExisting(commandContext, "ComponentVerify", key, null, out key, out path);
					}
					// Keeps each path once so the same comparison is not repeated.
					if (!checkPathList.Contains(path)) {
						checkPathList.Add(path);
					}
				}
			}

			// The first item's ID chooses which reference trees to search, so items must be
			// non-empty and its first entry must carry an ID.
			CheckSameNameInOtherFolder(commandContext, items[0]["ID"].ToString(), checkPathList);
		}


		/// <summary>
		/// Check same name in other folder from tree and integrated sdd.
		/// </summary>
		/// <param name="commandContext">クライアント情報</param>
		public void CheckSameNameInOtherFolder(CommandContext commandContext, string componentId ,List<string> checkPathList)
		{
			// Load root Ids
			List<string> rootIds = GetRootIDs(componentId);

			// Load reference list
			List<vSDDComponentReferenceInfo> referenceInfoList = GetReferenceList(rootIds);

			// Check same name
			PathDuplicateListBuilder pb = new PathDuplicateListBuilder();
			foreach (vSDDComponentReferenceInfo reference in referenceInfoList) {

				//load sub
				foreach (string path in checkPathList) {
					CheckSameNameInOtherFolder(reference, path, pb);
				}
			}
			if (pb.Count() > 0) {
				throw new ExistsSameNameInOtherFolderException(pb);
			}
		}
		#endregion

		private void CheckSameNameInOtherFolder(vSDDComponentReferenceInfo reference, string path,
			PathDuplicateListBuilder pb)
		{
			string srcParentPath = vSDDPath.GetParentFolderPath(path);
			string srcTitle = vSDDPath.GetElementName(path);
			string tarParentPath = vSDDPath.GetParentFolderPath(reference.Path);
			string tarTitle = vSDDPath.GetElementName(reference.Path);
			// Names are compared without regard to case, so "A\X" against "B\x" is a clash. A node
			// in the same parent folder, such as the component itself, is not.
			if (string.Compare(srcTitle, tarTitle, true) == 0 && string.Compare(srcParentPath, tarParentPath, true) != 0)
			{
				pb.Add(path, reference.Path);
			}
			// Recurses through all child references, so every level of the tree is compared.
			if (null != reference.ChildComponents)
			{
				foreach (vSDDComponentReferenceInfo clild in reference.ChildComponents)
				{
					CheckSameNameInOtherFolder(clild, path, pb);
				}
			}
		}

		/// <summary>
		/// Get the root Ids that specified component refer.
		/// </summary>
		/// <param name="componentId"></param>
		/// <returns></returns>
		private List<string> GetRootIDs(string componentId)
		{
			IDbComponentReference fsComponentReference = this.FuncData.DBManager.GetServerHandlingComponentReference();
			List<string> rootIds = new List<string>();
			// Rows are the components that reference this one, with recycle-bin entries excluded.
			using (VSDDDataReader reader = fsComponentReference.SelectByReferenceComponentIDWithOutRecycleBin(componentId))
			{
				bool hasRoot = false;
				while (reader.Read())
				{
					string refarenceComponentId = reader.GetString("ComponentID");
					// Climbs through each referencing component until one with no referrer is
					// reached; those components are the roots.
					rootIds.AddRange(this.GetRootIDs(refarenceComponentId));
					hasRoot = true;
				}
				// A component that nothing refers to is its own root.
				if (!hasRoot && !rootIds.Contains(componentId))
				{
					rootIds.Add(componentId);
				}
			}
			return rootIds;
		}

		private List<vSDDComponentReferenceInfo> GetReferenceList(List<string> rootIds)
		{
			List<vSDDComponentReferenceInfo> referenceInfoList = new List<vSDDComponentReferenceInfo>();

			// Load root component
			FuncLoadComponentReference funcLoadComponentReference = new FuncLoadComponentReference(this.FuncData);
			foreach (string rootId in rootIds)
			{
				vSDDComponentReferenceInfo root = funcLoadComponentReference.LoadComponentReference(null, rootId, null, false);
				// Roots whose reference tree cannot be loaded are skipped.
				if (null == root)
				{
					continue;
				}
				referenceInfoList.Add(root);
			}
			return referenceInfoList;
		}

		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
