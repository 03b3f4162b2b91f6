/*
 * Builds a CSV of bending tool-setup results for the components that match a search condition.
 * GetTargetFolderIdList first picks the folders to search and fills pathmap with folder ID to
 * folder path entries. GetPIList_CompAndProcInstance then queries those folders chunk by chunk,
 * filters part types, records part entries in founds and returns every component ID it read. A
 * second query adds the process rows, either by those component IDs or, on SQL Server with more
 * than 5000 IDs, through a temporary table filled with folder ID chunks. Processing-disabled parts
 * are then removed, full paths are blanked and founds is serialized through toCSVfs.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Entities;
using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Stores;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.MDB.SqlHandlerWrapper.Parameters;
using Fenvilin.VSDD.CommandServer.Sdd;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Components.ProcessInformation;
using Fenvilin.VSDD.Components.ProcessInformation.Serializers;
using Fenvilin.VSDD.Shell.PISearchConditions;
using Fenvilin.VSDD.Commons;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	/// <summary>
	/// 条件から曲げ加工パート情報を結合して返す
	/// </summary>
	public class FuncGetBendingDataList : BaseFunction
	{
		private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public FuncGetBendingDataList(FuncData funcData)
			: base(funcData)
		{ }

		/// <summary>
		/// Casts the int flag to BendingFlg without a range check and delegates to the private
		/// overload.
		/// </summary>
		public List<string> GetBendingDataList(CommandContext ctx, bool bIncludeNoAssign, PISearchConditionRoot rootCond, bool bCurrentOnly, int bendingFlg)
		{
			return GetBendingDataList(bIncludeNoAssign, rootCond, bCurrentOnly, (BendingFlg)bendingFlg);
		}

		private List<string> GetBendingDataList(bool bIncludeNoAssign, PISearchConditionRoot rootCond, bool bCurrentOnly, BendingFlg bendingFlg)
		{
			IDbFolder vdbfolder = DBManager.GetServerHandlingFolder();
			IDbComponent vdbcomp = DBManager.GetServerHandlingComponent();
			IDbPIOperator vdb = FuncData.DBManager.GetServerHandlingPIOperator();
			CsvToolSetupFoundEntity founds = new CsvToolSetupFoundEntity();
			founds.CsvVersion = 20200;

			ComDisableProcessing disabledProc = new ComDisableProcessing(FuncData.ApplicationName);
			// The disabled-processing status is loaded once and shared by both queries and the
			// final removal step, so all three work from the same state.
			ComDisableProcessing.DisableProcessingStatus procEnableStatus = disabledProc.LoadDisableProcessingStatus();

			// Without a machine-name condition, unassigned parts are always included, whatever the
			// caller passed.
			if (!rootCond.hasMachineNameCondition())
			{
				bIncludeNoAssign = true;
			}

			// pathmap stays null until GetTargetFolderIdList assigns it, and
			// GetPIList_CompAndProcInstance uses it without a null check, so that call order must
			// hold.
			IOrderedDictionary pathmap = null;
			bool delPartOnlyFlg = false;
			// Parts are excluded when unassigned parts are not wanted, or when any condition other
			// than machine name narrows the processes. For example, a PIProgramNameCondition with
			// value "*" alone does not set the flag, but "ABC*" does.
			if (!bIncludeNoAssign || hasProcessConditionExceptMachineName(rootCond.Conditions))
			{//部材除外フラグ
				delPartOnlyFlg = true;
			}

			//// 検索条件から検索対象フォルダのIDを取ってくる。
			List<string> targetFolderIdList = GetTargetFolderIdList(ref pathmap, rootCond);


			// Returns every component ID read, including rows the type filters skipped, so the
			// count tested below can exceed the number of entries in founds.
			List<string> vals = GetPIList_CompAndProcInstance(ref pathmap, ref founds, rootCond, delPartOnlyFlg, bCurrentOnly, bendingFlg, procEnableStatus, targetFolderIdList);

			// データ件数が多いとき(5000個？)のみ、検索してきたIDを分割して、一時テーブルを介して検索する必要がある。
			// SQLServerの制限。Oracleには本制限なしで、前者となる。(分割して検索すると処理が遅くなるので。)
			bool useTemporaryTable = false;
			List<string> strIdList;
			// Applies only on SQL Server and only above 5000 IDs, so exactly 5000 still uses
			// direct ID lists. The temporary table receives the folder ID chunks, not the
			// component IDs in vals.
			if (FuncData.DBManager.ServerType.Equals(ComponentsConst.ServerType.SqlServer) && vals != null && vals.Count > 5000)
			{
				foreach (string index in DBHandlingUtil.makeIDListStrSeparate(targetFolderIdList))
				{
					InsertIdToTmpTable(rootCond, index, bCurrentOnly, procEnableStatus);
				}
				useTemporaryTable = true;
				//// フォルダIDに対する条件は一時テーブル参照する方式へ変更するため、
				//// targetFolderIdListは
				strIdList = new List<string>() { "DUMMY" };
			}
			else
			{
				// Below the threshold, the component IDs are split by makeIDListStrSeparate and
				// one query runs per returned string.
				strIdList = DBHandlingUtil.makeIDListStrSeparate(vals);
			}

			// In the temporary-table case, the single "DUMMY" entry makes this loop run exactly
			// once.
			foreach (string index in strIdList)
			{
				if (string.IsNullOrEmpty(index))
				{// fallthrough when loop.len is 0.
					// break ends the whole loop, so an empty string also stops every chunk after
					// it.
					break;
				}
				using (VSDDDataReader reader = vdb.GetBendingDataList(rootCond, index, bCurrentOnly, bendingFlg, procEnableStatus, useTemporaryTable))
				{
					while (reader.Read())
					{
						string strComponentId = reader.GetString("ComponentID");
						string strProgramId = reader.GetString("ProgramID");
						string strComponentAdditionalId = reader.GetString("ComponentAdditionalID");
						string strPath = null;
						// Rows are added to founds only inside this check, so a null pathmap would
						// drop every process row.
						if (pathmap != null)
						{
							// A component ID is found here, for example, once an earlier row of
							// the same component stored its full path at the end of the else
							// branch; that stored value starts with a double backslash and is
							// reused as is.
							if (pathmap.Contains(strComponentId))
							{
								strPath = pathmap[strComponentId] as string;
								if (strPath.StartsWith(@"\\") == false) // リモートネットアドレスが接続しているか
								{
									// Other cached values get the server share prefix: "\A\P.SM"
									// becomes "\\SRV\Components\A\P.SM", and "A\P.SM" receives the
									// missing separator, so both give the same result.
									if (strPath.StartsWith(@"\"))
									{
										strPath = @"\\" + FuncData.CalledServerName + @"\Components" + pathmap[strComponentId] as string;
									}
									else
									{
										strPath = @"\\" + FuncData.CalledServerName + @"\Components\" + pathmap[strComponentId] as string;
									}
								}
							}
							else
							{
								string strComponentsPath = null;
								string strParentId = reader.GetString("ParentID");
								if (pathmap.Contains(strParentId))
								{
									strComponentsPath = pathmap[strParentId] as string;
								}
								else
								{
									// Parent IDs ending in f or F are resolved as folders and the
									// rest as components; the result is cached, so each parent is
									// looked up once.
									if (strParentId.EndsWith("f", StringComparison.OrdinalIgnoreCase)) // folder
									{
										strComponentsPath = vdbfolder.FindFolderPath(strParentId);
									}
									else
									{
										strComponentsPath = vdbcomp.FindComponentPath(strParentId);
									}
									pathmap.Add(strParentId, strComponentsPath);
								}

								string strComponentName = reader.GetString("Name");
								string strComponentType = reader.GetString("Type");
								// Example with CalledServerName SRV, parent path A\B, Name P and
								// Type SM: the result is \\SRV\Components\A\B\P.SM, while an empty
								// parent path gives \\SRV\Components\P.SM.
								if (strComponentsPath.Length == 0 || strComponentsPath.StartsWith(@"\"))
								{
									strPath = @"\\" + FuncData.CalledServerName + @"\Components" + strComponentsPath + @"\" + strComponentName + "." + strComponentType;
								}
								else
								{
									strPath = @"\\" + FuncData.CalledServerName + @"\Components\" + strComponentsPath + @"\" + strComponentName + "." + strComponentType;
								}
								// Caches the full path under the component ID, so later rows for
								// the same component take the first branch.
								pathmap[strComponentId] = strPath;
							}

							founds.SetToolSetupEntity(strPath, strProgramId, strComponentAdditionalId, reader, CsvToolSetupFoundEntity.SortType.Bend);
						}
					}
				}
			}

			#region 加工禁止パートを除外する

			// Removal runs only after both queries, so it sees every part and process entry
			// collected in founds.
			List<string> vDelProcList = ComDisableProcessing.GetRemoveOnlyPartTargetProcessIdList(DBManager, procEnableStatus, founds);

			ComDisableProcessing.DeleteSearchResultProcessEnable(rootCond.Conditions, founds, procEnableStatus, vDelProcList, false);

			#endregion

			// フルパスを空文字で上書き
			foreach (KeyValuePair<string, CsvToolSetup> val in founds)
			{
				// Every entry's fullPath is overwritten after the paths were used to place
				// entries, so no entry carries a full path into serialization.
				val.Value.setVal("fullPath", string.Empty);
			}

			// Serialization receives the inherited LargeData field by reference and may assign it.
			return founds.toCSVfs(ref this.LargeData);
		}

		/// <summary>
		/// マシン名を除いた条件に
		///   ・製品名は "*" 以外
		///   ・またはプロセスの付属情報
		/// があれば true を返す。
		/// </summary>
		/// <param name="conds"></param>
		/// <returns></returns>
		private bool hasProcessConditionExceptMachineName(IList<PISearchCondition> conds)
		{
			// Scans conditions in order and returns at the first one that narrows processes;
			// conditions of any type not listed, such as machine name, are ignored.
			foreach (PISearchCondition cond in conds)
			{
				// マシン名への条件以外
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
					|| cond is PISequenceIDCondition

					)
				{// 文字列系条件でデフォルトの "*" 以外
					// Each listed type is cast to PIStringCondition, and only the exact value "*"
					// counts as no restriction, so "**" or " *" return true.
					if (((PIStringCondition)cond).Value.Equals("*"))
					{
						continue;
					}
					return true;
				}
				else if (
						cond is PIProcessTimeInSecondsCondition
					 || cond is PISetupNumberCondition
					 || cond is PIProcessStatusCondition
					 || cond is PIIsMultiToolSetupsCondition
					 || cond is PICreationTimeCondition
					 || cond is PICreationTimeFromToCondition
					 || cond is PIUpdateTimeCondition
					 || cond is PIUpdateTimeFromToCondition
					)
				{
					// Time, setup-number, status and multi-setup conditions always count as
					// process conditions, whatever their values.
					return true;
				}

				else if (cond is PIAndCondition || cond is PIOrCondition)
				{
					// And and Or groups are searched recursively, and a group with no qualifying
					// member falls through to the next condition.
					IList<PISearchCondition> vconds = null;
					if (cond is PIAndCondition)
					{
						vconds = ((PIAndCondition)cond).Conditions;
					}
					else
					{
						vconds = ((PIOrCondition)cond).Conditions;
					}

					// 再帰的な意味合いで、プロセスへの条件を含んでいるならば true
					if (hasProcessConditionExceptMachineName(vconds))
					{
						return true;
					}
				}
			}

			// An empty list also returns false.
			return false;
		}

		/// <summary>
		/// 加工部品検索を行う。
		/// </summary>
		/// <param name="pathmap">[OUT]部品IDをキーに部品ファイル名を格納するマップ</param>
		/// <param name="founds">[OUT]: 結果格納用箱</param>
		/// <param name="rootCond">[IN]: 検索条件</param>
		/// <param name="DelPartOnlyFlg">[IN]: 部材を除外するか</param>
		/// <param name="CurrentOnlyFlg">[IN]: 最新インスタンスのみであるか</param>
		/// <param name="bendingFlg">[IN]: 曲げ部品のみであるか</param>
		/// <param name="disableProcessingStatus">[IN]: 加工無効部品情報</param>
		/// <param name="targetFolderIdList">[IN]: 検索対象フォルダのIDリスト</param>
		/// <returns>検索された部品IDのリスト</returns>
		private List<string> GetPIList_CompAndProcInstance(ref IOrderedDictionary pathmap, ref CsvToolSetupFoundEntity founds, PISearchConditionRoot rootCond, bool DelPartOnlyFlg, bool CurrentOnlyFlg, BendingFlg bendingFlg, ComDisableProcessing.DisableProcessingStatus disableProcessingStatus, List<string> targetFolderIdList)
		{
			// Collects every ComponentID read before any filter, so skipped rows and duplicates
			// are included.
			List<string> res = new List<string>();
			#region 加工部品検索を行う

			IDbFolder vdbfolder = DBManager.GetServerHandlingFolder();
			IDbComponent vdbcomp = DBManager.GetServerHandlingComponent();

			// One query runs per folder ID string, and parent paths resolved here are cached in
			// the shared pathmap for the second pass.
			List<string> strIdList = DBHandlingUtil.makeIDListStrSeparate(targetFolderIdList);

			IDbPIOperator vdb = DBManager.GetServerHandlingPIOperator();
			foreach (string index in strIdList)
			{
				using (VSDDDataReader reader = vdb.GetBendingDataList(rootCond, index, CurrentOnlyFlg, disableProcessingStatus))
				{
					while (reader.Read())
					{
						string strComponentId = reader.GetString("ComponentID");
						res.Add(strComponentId);

						string strComponentsPath = null;
						string strParentId = reader.GetString("ParentID");
						if (pathmap.Contains(strParentId))
						{
							strComponentsPath = pathmap[strParentId] as string;
						}
						else
						{
							if (strParentId.EndsWith("f", StringComparison.OrdinalIgnoreCase)) // folder
							{
								strComponentsPath = vdbfolder.FindFolderPath(strParentId);
							}
							else
							{
								strComponentsPath = vdbcomp.FindComponentPath(strParentId);
							}
							pathmap.Add(strParentId, strComponentsPath);
						}

						string strComponentName = reader.GetString("Name");
						string strComponentType = reader.GetString("Type");
						string strWithBMF = reader.GetString("withBMF");

						// When DelPartOnlyFlg is set, rows of type SM, SEM, SDD and SDD-B
						// (compared ignoring case) are skipped.
						if (!DelPartOnlyFlg ||
								!(
								   string.Compare(strComponentType, "SM", true) == 0
								|| string.Compare(strComponentType, "SEM", true) == 0
								|| string.Compare(strComponentType, "SDD", true) == 0
								|| string.Compare(strComponentType, "SDD-B", true) == 0
							   )
							)
						{
							// && binds before ||, so non-SDD types always pass, while SDD and
							// SDD-B pass only when withBMF is "1".
							if (string.Compare(strComponentType, "SDD", true) != 0
								&& string.Compare(strComponentType, "SDD-B", true) != 0
								|| string.Compare(strWithBMF, "1", true) == 0)
							{

								string strInstanceName = reader.GetString("InstanceName");
								// With BendingFlg.only, SDD and SDD-B rows and rows with a
								// non-empty instance name are skipped. With BendingFlg.not,
								// non-SDD rows with an empty instance name are skipped. Other flag
								// values skip nothing here.
								if (bendingFlg == BendingFlg.only) //フレームフォルダのみ
								{
									if (string.Compare(strComponentType, "SDD", true) == 0 || string.Compare(strComponentType, "SDD-B", true) == 0)
									{
										continue;
									}
									else if (string.Compare(strInstanceName, "", true) != 0)
									{
										continue;
									}
								}
								else if (bendingFlg == BendingFlg.not)  //フレームフォルダ除く
								{
									if (string.Compare(strComponentType, "SDD", true) != 0 && string.Compare(strComponentType, "SDD-B", true) != 0)
									{
										if (string.Compare(strInstanceName, "", true) == 0)
										{
											continue;
										}
									}
								}

								string strPath = null;
								if (strComponentsPath.Length == 0 || strComponentsPath.StartsWith(@"\"))
								{
									strPath = @"\\" + FuncData.CalledServerName + @"\Components" + strComponentsPath + @"\" + strComponentName + "." + strComponentType;
								}
								else
								{
									strPath = @"\\" + FuncData.CalledServerName + @"\Components\" + strComponentsPath + @"\" + strComponentName + "." + strComponentType;
								}

								// Part rows are stored without program and additional IDs; the
								// second query supplies those.
								founds.SetToolSetupEntity(strPath, null, null, reader, CsvToolSetupFoundEntity.SortType.Bend);
							}
						}


					}
				}

			}

			#endregion

			// Runs after all chunks, so the removal sees every part entry.
			founds.RemoveSDDPartOnlyForBend();

			return res;
		}

		// 一時テーブルにIDを登録
		private void InsertIdToTmpTable(PISearchConditionRoot rootCond, string strIdList, bool CurrentOnlyFlg, ComDisableProcessing.DisableProcessingStatus disableProcessingStatus)
		{
			// A null or empty chunk is skipped, so no insert is sent for it.
			if (string.IsNullOrEmpty(strIdList))
			{
				// 一時テーブルに突っ込むwherein式がない場合がある。
				return;
			}
			FuncData.DBManager.GetServerHandlingPIOperator().InsertIdToTmpTable(rootCond, strIdList, CurrentOnlyFlg, disableProcessingStatus);
		}

		private List<string> GetTargetFolderIdList(ref IOrderedDictionary pathmap, PISearchConditionRoot rootCond)
		{
			EntityKey targetKey = null;
			string strTargetFolderId = "";
			IDbFolder vdbfolder = DBManager.GetServerHandlingFolder();
			IDbComponent vdbcomp = DBManager.GetServerHandlingComponent();

			#region 検索する系の作成

			ComBuildFolderPathMapExceptTrashAndSch bf = new ComBuildFolderPathMapExceptTrashAndSch(FuncData);

			string vaultFolderPath = rootCond.TargetFolder;

			// The target folder is converted to an element path before its ID is looked up.
			vaultFolderPath = vSDDPath.GetElementPath(vaultFolderPath);

			// get folderId from folderpath
			strTargetFolderId = vdbfolder.FindFolderId(vaultFolderPath);
			targetKey = new EntityKey(strTargetFolderId, vaultFolderPath);
			// The map, built by ComBuildFolderPathMapExceptTrashAndSch, holds folder ID keys and
			// folder path values, and it replaces the caller's pathmap through ref.
			pathmap = bf.BuildFolderPathMapExceptTrashAndSch(true, targetKey, rootCond.IncludesSubFolders);

			// 検索する系の取得・検索のためのIDのために取得・設定します。
			List<string> targetFolderIdList = new List<string>();

			// With subfolders, every key of the map is searched; otherwise only the target folder
			// ID is, even though the map is still built and used as a path cache.
			if (rootCond.IncludesSubFolders)
			{// サブフォルダをも検索する場合
				foreach (DictionaryEntry entry in pathmap)
				{
					targetFolderIdList.Add(entry.Key as string);
				}
			}
			else
			{// サブフォルダ検索を含まない場合
				//// 検索対象は選択しているフォルダのみ
				targetFolderIdList.Add(strTargetFolderId);
			}
			#endregion

			return targetFolderIdList;
		}
	}
}
