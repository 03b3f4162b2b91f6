/*
 * Runs a process information search described by a PISearchConditionRoot and returns the matching
 * tool setup entries as CSV text lines. GetPIList first uses hasProcessConditionExceptMachineName
 * and the no-assign flag to decide whether lone SDD and SDD-B parts are left out. It then calls
 * GetPIList_CompAndProcInstance, which builds the folder path map for the target folder, queries
 * components in the chosen folders, adds path-only entries and returns the component IDs it found,
 * regrouped by DBHandlingUtil.makeIDListStrSeparate. GetPIList next queries process rows for each
 * group with the same conditions, adds an entry per row, and applies the disable-processing filter
 * together with the search conditions. The path map and the result collection pass between the two
 * methods by ref, so the helper must run before the main loop.
 */
using System.Web;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Text;

using log4net;

using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Logging;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Shell.PISearchConditions;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.ZipItemArchiver;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncGetPIListSelsavikV5 : BaseFunction
        {
    #region CONSTRUCTOR

        public FuncGetPIListSelsavikV5(FuncData funcData)
            : base(funcData)
        {
        }

    #endregion CONSTRUCTOR

    #region PUBLIC METHOD

        /// <summary>
        /// Searches without limiting to current instances; bCurrentOnly false is passed on to both
        /// query steps.
        /// </summary>
        public List<string> GetPIList(CommandContext ctx, bool bIncludeNoAssign, PISearchConditionRoot rootCond)
        {
            return GetPIList(ctx, bIncludeNoAssign, rootCond, false);
        }

        public List<string> GetPIList(CommandContext ctx, bool bIncludeNoAssign, PISearchConditionRoot rootCond ,bool bCurrentOnly)
        {
            IDbFolder dbFolder = DBManager.GetServerHandlingFolder();
            IDbComponent dbComponent = DBManager.GetServerHandlingComponent();
            IDbPIOperator dbPIOper = FuncData.DBManager.GetServerHandlingPIOperator();
            CsvToolSetupFoundEntity streamFounds = new CsvToolSetupFoundEntity();

            ComDisableProcessing comDisableProcessing = new ComDisableProcessing(FuncData.ApplicationName);
            ComDisableProcessing.DisableProcessingStatus processingStatus = comDisableProcessing.LoadDisableProcessingStatus();

            // Without a machine name condition, the caller's bIncludeNoAssign is ignored and
            // treated as true.
            if (!rootCond.hasMachineNameCondition())
            {
                bIncludeNoAssign = true;
            }

            // Stays null until the helper assigns the built map through its ref parameter.
            IOrderedDictionary pathMap = null;

            // Lone SDD and SDD-B parts are dropped from the helper's entries when unassigned
            // results are excluded or a process condition other than machine name is present.
            // Example: a machine name condition with bIncludeNoAssign false sets the flag; with no
            // machine name condition and only wildcard string conditions, it stays false.
            bool bDelPartonlyFlg = false;
            // 工程情報検索条件(機械名以外)が存在する場合
            if ((!bIncludeNoAssign) || (hasProcessConditionExceptMachineName(rootCond.Conditions)))
            {
                bDelPartonlyFlg = true;
            }

            // The helper must run first: it fills pathMap and adds the path-only entries, and its
            // returned list drives the loop below.
            List<string> compidList = GetPIList_CompAndProcInstance(ctx, ref pathMap, ref streamFounds, rootCond, bDelPartonlyFlg, bCurrentOnly, processingStatus);


            foreach (string compid in compidList)
            {
                // The loop stops at the first null or empty group, so later groups are not
                // queried.
                if (string.IsNullOrEmpty(compid))
                {
                    break;
                }

                // The same search conditions, current-only flag and status are applied to each
                // group; the reader is disposed after each group.
                using (VSDDDataReader reader = dbPIOper.GetPIListSelsavikV5(rootCond, compid, bCurrentOnly, processingStatus))
                {
                    while (reader.Read())
                    {
                        string cmpId = reader.GetString("ComponentID");
                        string pgmId = reader.GetString("ProgramID");
                        string cmpAddId = reader.GetString("ComponentAdditionalID");

                        string foundCmpPath = null;

                        // ｺﾝﾎﾟｰﾈﾝﾄ・ﾌｫﾙﾀﾞパス情報を取得
                        if (pathMap != null)
                        {
                            // If pathMap were null, rows would be read but nothing added, since
                            // the add call sits inside the null check. Cached component IDs reuse
                            // the full path set below, and other cached values get the server
                            // prefix; with server SRV, \A and A both become \\SRV\Components\A.
                            if (pathMap.Contains(cmpId))
                            {   // 既に取得済ならそれを使う。
                                foundCmpPath = (string)pathMap[cmpId];
                                if (!foundCmpPath.StartsWith("\\\\"))
                                {
                                    if (foundCmpPath.StartsWith("\\"))
                                    {
                                        foundCmpPath = "\\\\" + FuncData.CalledServerName + "\\Components" + (string)pathMap[cmpId];
                                    }
                                    else
                                    {
                                        foundCmpPath = "\\\\" + FuncData.CalledServerName + "\\Components\\" + (string)pathMap[cmpId];
                                    }
                                }
                            }
                            else
                            {
                                string cmpParentId = null;
                                string cmpParentPath = null;
                                string cmpName = null;
                                string cmpExt = null;

                                // まだ取得していない場合は取得する
                                cmpParentId = reader.GetString("ParentID");
                                // Parent IDs ending in f or F are looked up as folders and others
                                // as components, then cached; the Contains check prevents a
                                // duplicate Add.
                                if (pathMap.Contains(cmpParentId))
                                {
                                    cmpParentPath = (string)pathMap[cmpParentId];
                                }
                                else
                                {
                                    if (cmpParentId.EndsWith("f", StringComparison.OrdinalIgnoreCase))
                                    {
                                        cmpParentPath = dbFolder.FindFolderPath(cmpParentId);
                                    }
                                    else
                                    {
                                        cmpParentPath = dbComponent.FindComponentPath(cmpParentId);
                                    }

                                    // 位置情報をキャッシュする
                                    pathMap.Add(cmpParentId, cmpParentPath);
                                }

                                // コンポーネント名・拡張子を取得
                                cmpName = reader.GetString("Name");
                                // Example with server SRV, parent Jobs, name P1, type SDD:
                                // \\SRV\Components\Jobs\P1.SDD, while an empty parent gives
                                // \\SRV\Components\P1.SDD. The full path is then cached under the
                                // component ID.
                                cmpExt = reader.GetString("Type");

                                // フルパスを生成
                                if (cmpParentPath.Length == 0 || cmpParentPath.StartsWith("\\"))
                                {
                                    foundCmpPath = "\\\\" + FuncData.CalledServerName + "\\Components" + cmpParentPath + "\\" + cmpName + "." + cmpExt;
                                }
                                else
                                {
                                    foundCmpPath = "\\\\" + FuncData.CalledServerName + "\\Components\\" + cmpParentPath + "\\" + cmpName + "." + cmpExt;
                                }


                                // 検出対象に含める
                                pathMap[cmpId] = foundCmpPath;
                            }

                            streamFounds.SetToolSetupEntity(foundCmpPath, pgmId, cmpAddId, reader, CsvToolSetupFoundEntity.SortType.Bend);
                        }
                    }
                }// using(reader)
            }// end foreach

            // Filtering runs after all groups are read, because the process ID list is computed
            // from the whole collected set; this filter call receives the search conditions and
            // true.
            List<string> processIdList = ComDisableProcessing.GetRemoveOnlyPartTargetProcessIdList(DBManager, processingStatus, streamFounds);
            ComDisableProcessing.DeleteSearchResultProcessEnable(rootCond.Conditions, streamFounds, processingStatus, processIdList, true);

            return streamFounds.toCSVfs(ref LargeData);
        }

        /// <summary>
        /// Returns true if any condition, searched recursively through AND and OR groups, restricts
        /// process data by something other than machine name; condition types not listed are
        /// ignored.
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
                 || cond is PISequenceIDCondition
                 )
                {
                    // String conditions count only when their value is not exactly *, and the cast
                    // relies on each listed type being a PIStringCondition. Example: ProgramName *
                    // is skipped, while ProgramName P1 returns true.
                    if (((PIStringCondition)cond).Value.Equals("*"))
                    {
                        continue;
                    }
                    return true;
                }
                else if (cond is PIProcessTimeInSecondsCondition
                        || cond is PISetupNumberCondition
                        || cond is PIProcessStatusCondition
                        || cond is PIIsMultiToolSetupsCondition
                        || cond is PICreationTimeCondition
                        || cond is PICreationTimeFromToCondition
                        || cond is PIUpdateTimeCondition
                        || cond is PIUpdateTimeFromToCondition
                        || cond is PIBetweenCondition)
                {
                    // These time, number, status and range conditions count whatever their value.
                    return true;
                }
                else if( cond is PIAndCondition || cond is PIOrCondition)
                {
                    IList<PISearchCondition> conditions = null;
                    if( cond is PIAndCondition )
                    {
                        conditions = ((PIAndCondition)cond).Conditions;
                    }
                    else
                    {
                        conditions = ((PIOrCondition)cond).Conditions;
                    }

                    // A nested group counts if any condition inside it counts, so a group holding
                    // only machine name or wildcard conditions does not.
                    if( hasProcessConditionExceptMachineName(conditions))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// Builds the folder map for the target folder, picks the folders to search, and adds a
        /// path-only entry for each returned component row, except lone SDD and SDD-B parts when
        /// DelPartOnlyFlg is set. Every returned component ID is collected and regrouped for the
        /// caller's queries.
        /// </summary>
        private List<string> GetPIList_CompAndProcInstance(CommandContext ctx, ref IOrderedDictionary pathmap, ref CsvToolSetupFoundEntity founds, PISearchConditionRoot rootCond, bool DelPartOnlyFlg, bool CurrentOnlyFlg, ComDisableProcessing.DisableProcessingStatus disableProcessingStatus)
        {
            List<string> compidlist = new List<string>();
            EntityKey folderKey = null;

            string folderid = "";
            string folderPath = null;

            IDbFolder dbfolder = DBManager.GetServerHandlingFolder();
            IDbComponent dbcomponent = DBManager.GetServerHandlingComponent();

            ComBuildFolderPathMapExceptTrashAndSch buildPathMap = new ComBuildFolderPathMapExceptTrashAndSch(FuncData);

            // The target folder is turned into a path, and the folder key pairs that path with its
            // folder ID.
            folderPath = vSDDPath.GetElementPath(rootCond.TargetFolder);

            folderid = dbfolder.FindFolderId(folderPath);
            folderKey = new EntityKey(folderid, folderPath);

            // Assigning through ref hands the built map to the caller; IncludesSubFolders decides
            // whether subfolders are in it.
            pathmap = buildPathMap.BuildFolderPathMapExceptTrashAndSch(true, folderKey, rootCond.IncludesSubFolders);

            List<string> folderIdList = new List<string>();

            // 配下のすべてのフォルダを指定する場合
            if (rootCond.IncludesSubFolders)
            {
                // フォルダ情報の集合体（フォルダパスマップ）内の、
                // フォルダIDのリストを作成する
                foreach (System.Collections.DictionaryEntry entry in pathmap)
                {
                    // With subfolders, every key already in the map is searched; this runs before
                    // any parent paths are added below, so only the builder's keys are used.
                    folderIdList.Add((string)entry.Key);
                }
            }
            // 指定したフォルダのみの場合
            else
            {
                // Without subfolders, only the target folder is searched, although the map is
                // still used for path lookups.
                folderIdList.Add(folderid);
            }

            // フォルダIDのリストを分割する
            List<string> folderIdLists = DBHandlingUtil.makeIDListStrSeparate(folderIdList);

            // 工程情報ファイルを取得
            IDbPIOperator operatorPI = DBManager.GetServerHandlingPIOperator();
            foreach (string folderString in folderIdLists)
            {
                // Each regrouped folder entry is one query, filtered by the search conditions,
                // current-only flag and status.
                using (VSDDDataReader reader = operatorPI.GetPIList_CompAndProcInstanceSelsavikV5(rootCond, folderString, CurrentOnlyFlg, disableProcessingStatus))
                {
                    while (reader.Read())
                    {
                        string cmpId = reader.GetString("ComponentID");
                        // The ID is kept even when the entry is skipped below, so the caller still
                        // queries process rows for lone SDD parts.
                        compidlist.Add(cmpId);

                        string foundCmpPath = null;

                        // 未取得のコンポーネント位置情報の取得
                        string cmpParentId = reader.GetString("ParentID");
                        if (pathmap.Contains(cmpParentId))
                        {
                            foundCmpPath = (string)pathmap[cmpParentId];
                        }
                        else
                        {
                            if (cmpParentId.EndsWith("f", StringComparison.OrdinalIgnoreCase))
                            {
                                foundCmpPath = dbfolder.FindFolderPath(cmpParentId);
                            }
                            else
                            {
                                foundCmpPath = dbcomponent.FindComponentPath(cmpParentId);
                            }

                            pathmap.Add(cmpParentId, foundCmpPath);
                        }

                        // コンポーネント名・拡張子を取得
                        string cmpName = reader.GetString("Name");
                        // When DelPartOnlyFlg is set, types SDD and SDD-B, compared
                        // case-insensitively, get no path-only entry; other types always do.
                        // Example: type sdd-b is skipped with the flag set and kept without it.
                        string cmpExt = reader.GetString("Type");

                        // フルパスを生成
                        if (DelPartOnlyFlg && (string.Compare(cmpExt, "SDD", true) == 0 || string.Compare(cmpExt, "SDD-B", true) == 0))
                        {
                            // ﾃﾞｰﾀ過多の削減の為、単独板金ﾊﾟｰﾄは対象外
                        }
                        else
                        {
                            // This uses the same prefix rule as above; entries added here have
                            // null program and additional IDs.
                            string newCmpPath;
                            if (foundCmpPath.Length == 0 || foundCmpPath.StartsWith("\\"))
                            {
                                newCmpPath = "\\\\" + FuncData.CalledServerName + "\\Components" + foundCmpPath + "\\" + cmpName + "." + cmpExt;
                            }
                            else
                            {
                                newCmpPath = "\\\\" + FuncData.CalledServerName + "\\Components\\" + foundCmpPath + "\\" + cmpName + "." + cmpExt;
                            }

                            // 検出対象に含める
                            founds.SetToolSetupEntity(newCmpPath, null, null, reader, CsvToolSetupFoundEntity.SortType.Bend);
                        }
                    }//end while
                }//end using
            }//end foreach

            // The collected IDs repeat if several rows return the same component, and they are
            // regrouped the same way as the folder IDs before being returned.
            return DBHandlingUtil.makeIDListStrSeparate(compidlist);
        }



    #endregion PUBLIC METHOD

    #region PRIVATE MEMBER VARIABLE
        /// <summary>
        /// Static log4net logger named after the declaring type and shared by all instances.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    #endregion PRIVATE MEMBER VARIABLE

    }
}
