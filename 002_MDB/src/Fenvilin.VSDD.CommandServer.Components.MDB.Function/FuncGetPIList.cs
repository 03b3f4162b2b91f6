/*
 * Searches tool-setup data under a target folder and returns it as CSV text produced by
 * CsvToolSetupFoundEntity. The public GetPIList overloads fill in defaults and reach one private
 * worker. That worker first calls GetPIList_CompAndProcInstance, which queries component and
 * process-instance rows for each folder group, adds them to the shared found-entity, and returns
 * the collected component IDs as grouped strings. The worker then queries PI rows for each ID
 * group and adds them to the same entity, resolving paths through a shared folder path map.
 * Finally it drops disabled results and serialises everything.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Collections.Specialized;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Components.ProcessInformation;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Shell.PISearchConditions;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using log4net;
using static Fenvilin.VSDD.CommandServer.Components.MDB.Common.ComDisableProcessing;
using static Fenvilin.VSDD.CommandServer.Components.MDB.Common.DBHandlingUtil;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	public class FuncGetPIList : BaseFunction
	{
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public FuncGetPIList(FuncData funcData)
			: base(funcData)
		{
		}

		/// <summary>
		/// Shortest overload: searches all tool setups, with no bending filter (flag value 0).
		/// </summary>
		public List<string> GetPIList(CommandContext ctx, bool bIncludeNoAssign, PISearchConditionRoot rootCond)
		{
			return GetPIList(ctx, bIncludeNoAssign, rootCond, false, 0);
		}

		public List<string> GetPIList(
			CommandContext ctx,
			bool bIncludeNoAssign,
			PISearchConditionRoot rootCond,
			bool bCurrentOnly)
		{
			return GetPIList(ctx, bIncludeNoAssign, rootCond, bCurrentOnly, 0);
		}

		/// <summary>
		/// The integer bendingFlg is cast to BendingFlg without a range check, so any int value
		/// passes through unchanged.
		/// </summary>
		public List<string> GetPIList(
			CommandContext ctx,
			bool bIncludeNoAssign,
			PISearchConditionRoot rootCond,
			bool bCurrentOnly,
			int bendingFlg)
		{
			return GetPIList(bIncludeNoAssign, rootCond, bCurrentOnly, (BendingFlg)bendingFlg);
		}

		/// <summary>
		/// The CommandContext is not used from this point on.
		/// </summary>
		private List<string> GetPIList(
			bool bIncludeNoAssign,
			PISearchConditionRoot rootCond,
			bool bCurrentOnly,
			BendingFlg bendingFlg)
		{
			IDbFolder catFolder = DBManager.GetServerHandlingFolder();
			IDbComponent catComp = DBManager.GetServerHandlingComponent();
			IDbPIOperator catPIOp = FuncData.DBManager.GetServerHandlingPIOperator();

			CsvToolSetupFoundEntity foundComponents = new CsvToolSetupFoundEntity();
			ComDisableProcessing disableProc = new ComDisableProcessing(FuncData.ApplicationName);
			// The disable-processing status loaded here goes both to the queries and to the final
			// result filtering.
			DisableProcessingStatus disableProcessingStatus = disableProc.LoadDisableProcessingStatus();

			// With no machine-name condition, unassigned entries are always included, whatever the
			// caller passed.
			if (!rootCond.hasMachineNameCondition())
			{
				bIncludeNoAssign = true;
			}

			IOrderedDictionary pathMap = null;

			bool delPartOnlyFlg = false;
			// Part-only types (SM, SEM, SDD, SDD-B) are dropped from the first pass when
			// unassigned entries are excluded, or when any real non-machine process condition is
			// present.
			if ((!bIncludeNoAssign) ||
				(hasProcessConditionExceptMachineName(rootCond.Conditions) == true))
			{
				delPartOnlyFlg = true;
			}

 			// This call assigns pathMap and adds rows to foundComponents through ref, so it must
 			// run before the PI query below.
 			foreach (string compIds in this.GetPIList_CompAndProcInstance(
				ref pathMap, ref foundComponents, rootCond,
				delPartOnlyFlg, bCurrentOnly, bendingFlg, disableProcessingStatus))
			{
				// The first null or empty ID string ends the loop, and any groups after it are not
				// queried.
				if (string.IsNullOrEmpty(compIds))
				{
					break;
				}

				using (VSDDDataReader dt = catPIOp.GetPIList(
					rootCond, compIds, bCurrentOnly, bendingFlg, disableProcessingStatus))
				{
					while (dt.Read())
					{
						string componentID = dt.GetString("ComponentID");
						string programID = dt.GetString("ProgramID");
						string ComponentAdditionalID = dt.GetString("ComponentAdditionalID");
						string componentPath = null;

						// If pathMap is null, the rows are read but nothing is recorded.
						if (pathMap != null)
						{
							// A mapped path may be relative. Unless it already starts with \\, it
							// gets the \\server\Components prefix. For example, "A\B" becomes
							// \\SRV\Components\A\B.
							if (pathMap.Contains(componentID))
							{
								componentPath = (string)pathMap[componentID];
								if (!componentPath.StartsWith(@"\\"))
								{
									if (componentPath.StartsWith(@"\"))
									{
										componentPath = @"\\" + FuncData.CalledServerName + @"\Components" + (string)pathMap[componentID];
									}
									else
									{
										componentPath = @"\\" + FuncData.CalledServerName + @"\Components\" + (string)pathMap[componentID];
									}
								}
							}
							else
							{
								string pathParent = null;
								string parentID = dt.GetString("ParentID");
								if (pathMap.Contains(parentID))
								{
									pathParent = (string)pathMap[parentID];
								}
								else
								{
									// A parent ID ending in "f" (case-insensitive) is looked up as
									// a folder, and any other ID as a component. The result is
									// cached in pathMap.
									if (parentID.EndsWith("f", StringComparison.OrdinalIgnoreCase))
									{
										pathParent = catFolder.FindFolderPath(parentID);
									}
									else
									{
										pathParent = catComp.FindComponentPath(parentID);
									}
									pathMap.Add(parentID, pathParent);
								}

								string name = dt.GetString("Name");
								string type = dt.GetString("Type");

								// Example: with server SRV, parent \A, name x and type SM, the
								// path is \\SRV\Components\A\x.SM. With an empty parent it is
								// \\SRV\Components\x.SM.
								if ((pathParent.Length == 0) ||
									(pathParent.StartsWith(@"\")))
								{
									componentPath = @"\\" + FuncData.CalledServerName + @"\Components" + pathParent + @"\" + name + "." + type;
								}
								else
								{
									componentPath = @"\\" + FuncData.CalledServerName + @"\Components\" + pathParent + @"\" + name + "." + type;
								}
								// The built path is cached so that later rows for the same
								// component skip the lookup.
								pathMap[componentID] = componentPath;
							}

							foundComponents.SetToolSetupEntity(
								componentPath, programID, ComponentAdditionalID, dt, CsvToolSetupFoundEntity.SortType.Bend);
						}
					}
				}
			}
			// Disabled processes are filtered out only after both passes have filled
			// foundComponents.
			List<string> applyTargetProcessIdList = GetRemoveOnlyPartTargetProcessIdList(this.DBManager, disableProcessingStatus, foundComponents);
			DeleteSearchResultProcessEnable(rootCond.Conditions, foundComponents, disableProcessingStatus, applyTargetProcessIdList, false);

			return foundComponents.toCSVfs(ref LargeData);
		}

		/// <summary>
		/// Returns true if the tree holds a condition other than machine name that actually narrows
		/// the search. String conditions of the listed types whose value is exactly "*" do not
		/// count. AND/OR groups are searched recursively.
		/// </summary>
		private bool hasProcessConditionExceptMachineName(IList<PISearchCondition> conds)
		{
			foreach (PISearchCondition cond in conds)
			{
				if (cond is PIDieNameCondition
					|| cond is PIDirectModeTypeCondition
					|| cond is PIMaterialNameCondition
					|| cond is PIMaterialSizeXCondition
					|| cond is PIMaterialSizeYCondition
					|| cond is PIProgramCommentCondition
					|| cond is PIGeneratorCondition
					|| cond is PIInstanceCommentCondition
					|| cond is PILayoutNameCondition
					|| cond is PINodeNameCondition
					|| cond is PIProcessCommentCondition
					|| cond is PIProcessIDCondition
					|| cond is PIProcessNameCondition
					|| cond is PIProcessTypeCondition
					|| cond is PIProgramIDCondition
					|| cond is PIProgramNameCondition
					|| cond is PIPunchNameCondition
					|| cond is PILineCondition
					|| cond is PIObverseCondition
					|| cond is PIRotationAngleCondition
					|| cond is PISequenceIDCondition)
				{
					// The listed types are read through PIStringCondition to check for the "*"
					// wildcard.
					PIStringCondition strCond = cond as PIStringCondition;
					if (strCond.Value.Equals("*"))
					{
						continue;
					}
					return true;
				}
				// These non-string conditions count whatever their value.
				if (cond is PIProcessTimeInSecondsCondition
					|| cond is PISetupNumberCondition
					|| cond is PIProcessStatusCondition
					|| cond is PIIsMultiToolSetupsCondition
					|| cond is PICreationTimeCondition
					|| cond is PICreationTimeFromToCondition
					|| cond is PIUpdateTimeCondition
					|| cond is PIUpdateTimeFromToCondition)
				{
					return true;
				}
				if (cond is PIAndCondition || cond is PIOrCondition)
				{
					IList<PISearchCondition> subCondList = null;
					if (cond is PIAndCondition)
					{
						subCondList = ((PIAndCondition)cond).Conditions;
					}
					else
					{
						subCondList = ((PIOrCondition)cond).Conditions;
					}

					if (hasProcessConditionExceptMachineName(subCondList))
					{
						return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Builds the folder path map, queries component and process-instance rows for each
		/// folder-ID group, and adds the rows that pass the filters to founds with a null program
		/// ID. It returns every component ID read, including IDs from rows skipped by the filters.
		/// </summary>
		private List<string> GetPIList_CompAndProcInstance(ref IOrderedDictionary pathmap,
			ref CsvToolSetupFoundEntity founds, PISearchConditionRoot rootCond,
			bool DelPartOnlyFlg,
			bool CurrentOnlyFlg,
			BendingFlg bendingFlg,
			DisableProcessingStatus disableProcessingStatus)
		{
			List<string> compIds = new List<string>();
			EntityKey entkey = null;
			string folderId = "";
			IDbFolder catFolder = DBManager.GetServerHandlingFolder();
			IDbComponent catComp = DBManager.GetServerHandlingComponent();

			ComBuildFolderPathMapExceptTrashAndSch comBuildFolderPathMapExceptTrashAndSch = new ComBuildFolderPathMapExceptTrashAndSch(FuncData);

			string path = vSDDPath.GetElementPath(rootCond.TargetFolder);
			folderId = catFolder.FindFolderId(path);
			entkey = new EntityKey(folderId, path);

			// The map keys are folder IDs and the values are their paths. The worker above reuses
			// this map to resolve parents.
			pathmap = comBuildFolderPathMapExceptTrashAndSch.BuildFolderPathMapExceptTrashAndSch(true,
				entkey,
				rootCond.IncludesSubFolders
			);

			List<string> folderIds = new List<string>();
			// With subfolders, every folder in the map is queried. Otherwise only the target
			// folder is queried.
			if (rootCond.IncludesSubFolders)
			{
				foreach (System.Collections.DictionaryEntry de in pathmap)
				{
					folderIds.Add((string)de.Key);
				}
			}
			else
			{
				folderIds.Add(folderId);
			}

			List<string> folderIdsSeparate = makeIDListStrSeparate(folderIds);

			IDbPIOperator catPIOp = DBManager.GetServerHandlingPIOperator();

			foreach (string folderIdsSpr in folderIdsSeparate)
			{
				using (VSDDDataReader dt = catPIOp.GetPIList_CompAndProcInstance(rootCond, folderIdsSpr, CurrentOnlyFlg, disableProcessingStatus))
				{
					while (dt.Read())
					{
						string componentId = dt.GetString("ComponentID");
						// The ID is recorded before filtering, so the second pass queries skipped
						// components too.
						compIds.Add(componentId);

						string pathParent = null;

						string parentID = dt.GetString("ParentID");
						if (pathmap.Contains(parentID))
						{
							pathParent = (string)pathmap[parentID];
						}
						else
						{
							if (parentID.EndsWith("f", StringComparison.OrdinalIgnoreCase))
							{
								pathParent = catFolder.FindFolderPath(parentID);
							}
							else
							{
								pathParent = catComp.FindComponentPath(parentID);
							}
							pathmap.Add(parentID, pathParent);
						}

						string name = dt.GetString("Name");
						string type = dt.GetString("Type");
						string withBMF = dt.GetString("withBMF");

						// Part-only types are dropped when the caller asked for it.
						if (DelPartOnlyFlg && ("SM".Equals(type, StringComparison.OrdinalIgnoreCase) || "SEM".Equals(type, StringComparison.OrdinalIgnoreCase) || "SDD".Equals(type, StringComparison.OrdinalIgnoreCase) || "SDD-B".Equals(type, StringComparison.OrdinalIgnoreCase)))
						{
							continue;
						}

						// SDD and SDD-B rows are kept only when withBMF is "1".
						if ("SDD".Equals(type, StringComparison.OrdinalIgnoreCase) || "SDD-B".Equals(type, StringComparison.OrdinalIgnoreCase))
						{
							if (!"1".Equals(withBMF, StringComparison.OrdinalIgnoreCase))
							{
								continue;
							}
						}

						string instanceName = dt.GetString("InstanceName");

						// NonBending drops SDD types and any row that has an instance name.
						// Bending drops non-SDD rows that have no instance name.
						if (bendingFlg == BendingFlg.NonBending)
						{
							if (("SDD".Equals(type, StringComparison.OrdinalIgnoreCase)
								|| "SDD-B".Equals(type, StringComparison.OrdinalIgnoreCase)))
							{
								continue;
							}
							if (!"".Equals(instanceName, StringComparison.OrdinalIgnoreCase))
							{
								continue;
							}
						}
						else if (bendingFlg == BendingFlg.Bending)
						{
							if (("SDD".Equals(type, StringComparison.OrdinalIgnoreCase)
								|| "SDD-B".Equals(type, StringComparison.OrdinalIgnoreCase)) == false
								&& "".Equals(instanceName, StringComparison.OrdinalIgnoreCase))
							{
								continue;
							}
						}

						string componentPath = null;
						if (pathParent.Length == 0 ||
							pathParent.StartsWith(@"\"))
						{
							componentPath = @"\\" + FuncData.CalledServerName + @"\Components" + pathParent + @"\" + name + "." + type;
						}
						else
						{
							componentPath = @"\\" + FuncData.CalledServerName + @"\Components\" + pathParent + @"\" + name + "." + type;
						}

						founds.SetToolSetupEntity(
							componentPath,
							null,
							null,
							dt,
							CsvToolSetupFoundEntity.SortType.Bend);
					}
				}
			}
			// Runs after all folder groups, so it sees every entry collected in this pass.
			founds.RemoveSDDPartOnlyForBend();

			// The IDs are regrouped with the same helper used for the folder IDs.
			return makeIDListStrSeparate(compIds);
		}
	}
}
