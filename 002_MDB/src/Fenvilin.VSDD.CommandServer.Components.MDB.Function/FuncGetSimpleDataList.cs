/*
 * Searches tool-setup data with GetWeldingDataList under a target folder and returns it as CSV
 * text. Which folders feed the path map depends on the recycler and schedule flags. The folder IDs
 * are grouped into strings with makeIDListStrSeparate and queried group by group. Each row gets a
 * full \\server\Components path built from the map or from its parent, and the path is cached in
 * the map. Rows go into CsvToolSetupFoundEntity with the default sort.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Collections.Specialized;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Shell.PISearchConditions;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using log4net;
using static Fenvilin.VSDD.CommandServer.Components.MDB.Common.DBHandlingUtil;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	public class FuncGetSimpleDataList : BaseFunction
	{
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public FuncGetSimpleDataList(FuncData funcData)
			: base(funcData)
		{
		}

		public List<string> GetSimpleDataList(CommandContext ctx, PISearchConditionRoot rootCond)
		{
			// Default overload: no multi-tool setups, no recycler and no schedule folders.
			return GetSimpleDataList(ctx, rootCond, false, false, false);
		}
		public List<string> GetSimpleDataList(
			CommandContext ctx,
			PISearchConditionRoot rootCond,
			bool withMultiToolSetups,
			bool withRecycler,
			bool withSchedule)
		{
			CsvToolSetupFoundEntity founds = new CsvToolSetupFoundEntity();

			IOrderedDictionary pathmap = null;
			string folderId = " ";
			IDbFolder catFolder = FuncData.DBManager.GetServerHandlingFolder();
			IDbPIOperator catPIOp = FuncData.DBManager.GetServerHandlingPIOperator();
			IDbComponent catComp = DBManager.GetServerHandlingComponent();
			// Any missing handler aborts with a plain Exception before any query runs.
			if (catFolder == null ||
				catPIOp == null ||
				catComp == null)
			{
				throw new Exception();
			}

			EntityKey entkey=null;
			string path= vSDDPath.GetElementPath(rootCond.TargetFolder);
			folderId= catFolder.FindFolderId(path);
			entkey = new EntityKey(folderId, path);

			// Both flags use the full folder map. Recycler alone is not supported and throws.
			// Schedule alone excludes only trash, and neither flag excludes trash and schedule.
			if (withRecycler & withSchedule)
			{
				ComBuildFolderPathMap comBuildFolderPathMap = new ComBuildFolderPathMap(FuncData);
				pathmap = comBuildFolderPathMap.BuildFolderPathMap(true,
					entkey,
					rootCond.IncludesSubFolders);
			}
			else if (withRecycler)
			{
				throw new NotImplementedException("GetSimpleDataList_withRecycler");
			}
			else if (withSchedule)
			{
				ComBuildFolderPathMapExceptTrash comBuildFolderPathMapExceptTrash = new ComBuildFolderPathMapExceptTrash(FuncData);
				pathmap = comBuildFolderPathMapExceptTrash.BuildFolderPathMapExceptTrash(true,
					entkey,
					rootCond.IncludesSubFolders);
			}
			else
			{
				ComBuildFolderPathMapExceptTrashAndSch comBuildFolderPathMapExceptTrashAndSch = new ComBuildFolderPathMapExceptTrashAndSch(FuncData);
				pathmap = comBuildFolderPathMapExceptTrashAndSch.BuildFolderPathMapExceptTrashAndSch(true,
					entkey,
					rootCond.IncludesSubFolders
				);
			}

			List<string> folderIds = new List<string>();
			// With subfolders, every key in the map is queried as a folder ID. Otherwise only the
			// target folder is queried.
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

			foreach (string folderIdsSpr in folderIdsSeparate)
			{
				using (VSDDDataReader dt = catPIOp.GetWeldingDataList(rootCond, folderIdsSpr, withMultiToolSetups))
				{
					while (dt.Read())
					{
						string componentID = dt.GetString("ComponentID");
						string programID = dt.GetString("ProgramID");
						string subProgramID = string.Empty;
						string componentPath = null;

						if (pathmap.Contains(componentID))
						{
							// A mapped path that already starts with \\ is used unchanged. Any
							// other mapped path gets the \\server\Components prefix.
							if (((string)pathmap[componentID]).StartsWith(@"\\"))
							{
								componentPath = (string)pathmap[componentID];
							}
							else
							{
								componentPath = (string)pathmap[componentID];
								if (componentPath.StartsWith(@"\"))
								{
									componentPath = @"\\" + FuncData.CalledServerName + @"\Components" + componentPath;
								}
								else
								{
									componentPath = @"\\" + FuncData.CalledServerName + @"\Components\" + componentPath;
								}
							}
						}
						else
						{
							string pathParent = null;
							string parentID = dt.GetString("ParentID");
							if (pathmap.Contains(parentID))
							{
								pathParent = (string)pathmap[parentID];
							}
							else
							{
								// A parent ID ending in "f" is resolved as a folder, and any other
								// ID as a component. The result is cached in pathmap.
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

							// A parent path that is already a full \\ path is extended directly.
							// For example, \\S\Components\A becomes \\S\Components\A\x.SM.
							if (pathParent.StartsWith(@"\\"))
							{
								componentPath = pathParent + @"\" + name + "." + type;
							}
							else if ((pathParent.Length == 0) ||
								(pathParent.StartsWith(@"\")))
							{
								componentPath = @"\\" + FuncData.CalledServerName + @"\Components" + pathParent + @"\" + name + "." + type;
							}
							else
							{
								componentPath = @"\\" + FuncData.CalledServerName + @"\Components\" + pathParent + @"\" + name + "." + type;
							}
							// The path is cached under the component ID so that later rows reuse
							// it through the branch above.
							pathmap[componentID] = componentPath;
						}
						// The sub-program ID is always empty in this search.
						founds.SetToolSetupEntity(
							componentPath,
							programID,
							subProgramID,
							dt,
							CsvToolSetupFoundEntity.SortType.Default);
					}
				}
			}
			return founds.toCSVfs(ref LargeData);
		}
	}
}
