/*
 * Collects tool setup entries for one component and the IDs related to it, and returns them as CSV
 * text lines. GetPIListByComponentID resolves the real ID, gets the related ID list and hands it
 * to GetPIListByComponentID_CompAndProcInstance. That helper builds the folder path map, adds a
 * path-only entry for each qualifying component row and returns the component IDs it saw,
 * regrouped by DBHandlingUtil.makeIDListStrSeparate. The public method then queries process
 * information for each of those groups, adds an entry per row with its program and additional IDs,
 * and filters the result by the loaded disable-processing status. The path map and the result
 * collection pass between the two methods by ref, so the helper must run first: it replaces the
 * caller's map with the one it builds.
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
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncGetPIListByComponentID : BaseFunction
    {
    #region CONSTRUCTOR

        public FuncGetPIListByComponentID(FuncData funcData)
            : base(funcData)
        {
        }

    #endregion CONSTRUCTOR

    #region PUBLIC METHOD

        /// <summary>
        /// The command context is not used; this overload only forwards the component ID, so both
        /// entry points give the same result.
        /// </summary>
        public List<string> GetPIListByComponentID(CommandContext dummy, string componentID)
        {
            return GetPIListByComponentID( componentID );
        }

        public List<string> GetPIListByComponentID( string componentID )
        {
            // コンポーネントIDを取得する
            string compId = Component.GetRealId(componentID);

            // The folder and component handlers resolve parent paths that are not yet in pathMap;
            // the PI operator runs the per-group queries.
            IDbFolder dbFolder = DBManager.GetServerHandlingFolder();
            IDbComponent dbComponent = DBManager.GetServerHandlingComponent();

            IDbPIOperator dbPI = FuncData.DBManager.GetServerHandlingPIOperator();

            CsvToolSetupFoundEntity streamFounds = new CsvToolSetupFoundEntity();
            // The helper replaces this map through its ref parameter before reading it, so this
            // empty instance only serves as the initial argument.
            IOrderedDictionary pathMap = new OrderedDictionary();

            FuncRelatedPart part = new FuncRelatedPart(FuncData);
            // 展開図以外のコンポーネントIDのリストを取得する
            List<string> listCompId = part.GetRelatedIDwithOwn(compId);

            // When no related IDs come back, the whole search is skipped and the result is an
            // empty conversion of streamFounds.
            if( (listCompId != null) && (listCompId.Count > 0) )
            {
                // コンポーネントIDのリストをツールセットアップ情報の取得元2つに渡し、
                // 処理順Noで並び替えた工程情報の配列を取得
                List<string> processIdList = GetPIListByComponentID_CompAndProcInstance(ref pathMap, ref streamFounds, listCompId);

                // The status is loaded once and passed to every group query and to the final
                // filter, so all groups are judged by the same settings.
                ComDisableProcessing comDisableProcessing = new ComDisableProcessing(FuncData.ApplicationName);
                ComDisableProcessing.DisableProcessingStatus processingStatus = comDisableProcessing.LoadDisableProcessingStatus();

                // 工程情報ファイルを取得
                foreach(string processStr in processIdList)
                {
                    // The loop stops at the first null or empty entry, so no group after it is
                    // queried.
                    if(String.IsNullOrEmpty(processStr))
                    {
                        break;
                    }

                    // Each entry is a group of component IDs regrouped by the helper and goes to
                    // the query as one argument; the reader is disposed at the end of each group.
                    using (VSDDDataReader reader = dbPI.GetPIListByComponentID(processStr, processingStatus))
                    {
                        while (reader.Read())
                        {
                            string cmpId = reader.GetString("ComponentID");
                            string pgmId = reader.GetString("ProgramID");
                            string cmpAddId = reader.GetString("ComponentAdditionalID");

                            string foundCmpPath = null;

                            // ｺﾝﾎﾟｰﾈﾝﾄ・ﾌｫﾙﾀﾞパス情報を取得
                            if ( pathMap != null )
                            {
                                // pathMap holds three kinds of keys: folder IDs from the built
                                // map, parent IDs looked up below, and component IDs whose value
                                // is the full path set further down. A component already seen
                                // reuses its cached value without reading its name or type again.
                                if ( pathMap.Contains(cmpId) )
                                {
                                    // 既に取得済ならそれを使う
                                    foundCmpPath = (string)pathMap[cmpId];
                                    // A value already starting with two backslashes is a full UNC
                                    // path and is used as it is; any other cached value gets the
                                    // server prefix. Example with server SRV: cached \Jobs\A gives
                                    // \\SRV\Components\Jobs\A, and cached Jobs\A gives the same
                                    // string, because only the no-backslash case adds a separator.
                                    if ( !foundCmpPath.StartsWith("\\\\") )
                                    {
                                        if ( foundCmpPath.StartsWith("\\") )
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
                                    // Parent paths are cached by parent ID, so components that
                                    // share a parent need one lookup. The Contains check keeps Add
                                    // from meeting a duplicate key, which OrderedDictionary
                                    // rejects with an exception.
                                    if ( pathMap.Contains(cmpParentId) )
                                    {
                                        cmpParentPath = (string)pathMap[cmpParentId];
                                    } 
                                    else
                                    {
                                        // A parent ID ending in f or F is looked up as a folder;
                                        // any other ID is looked up as a component, so a component
                                        // can sit under another component.
                                        if ( cmpParentId.EndsWith("f", StringComparison.OrdinalIgnoreCase) )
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
                                    cmpExt = reader.GetString("Type");

                                    // フルパスを生成
                                    if ( cmpParentPath.Length == 0 || cmpParentPath.StartsWith("\\") )
                                    {
                                        // The separator after Components is added only when the
                                        // parent path is non-empty and lacks a leading backslash.
                                        // Example with server SRV, name P1, type SDD: an empty
                                        // parent gives \\SRV\Components\P1.SDD, and \Jobs or Jobs
                                        // gives \\SRV\Components\Jobs\P1.SDD. The parent path must
                                        // not be null here, and the full path is then cached under
                                        // the component ID for later rows.
                                        foundCmpPath = "\\\\" + FuncData.CalledServerName + "\\Components" + cmpParentPath + "\\" + cmpName + "." + cmpExt;
                                    } 
                                    else
                                    {
                                        foundCmpPath = "\\\\" + FuncData.CalledServerName + "\\Components\\" + cmpParentPath + "\\" + cmpName + "." + cmpExt;
                                    }

                                    // 検出対象に含める
                                    pathMap[cmpId] = foundCmpPath;
                                }

                                // These entries carry the program and additional IDs, unlike the
                                // path-only entries the helper adds; the reader is passed so the
                                // entity can take its other columns.
                                streamFounds.SetToolSetupEntity(foundCmpPath, pgmId, cmpAddId, reader, CsvToolSetupFoundEntity.SortType.Bend);
                            }
                        }// while(reader)
                    }// using(reader)
                }// foreach

                // Filtering runs only after every group is read, because the process ID list is
                // computed from the whole collected set; the filter here gets no search conditions
                // and false as its last argument.
                List<string> removeList = ComDisableProcessing.GetRemoveOnlyPartTargetProcessIdList(DBManager, processingStatus, streamFounds);
                ComDisableProcessing.DeleteSearchResultProcessEnable(null, streamFounds, processingStatus, removeList, false);
            }

            // LargeData is passed by ref, so the conversion can replace the inherited field as
            // well as return the lines.
            return streamFounds.toCSVfs(ref LargeData);
        }

        /// <summary>
        /// Builds the folder path map and hands it back through pathmap. Then, for each group of
        /// the given IDs, it adds one path-only entry per returned row whose type is not SDD or
        /// whose withBMF is 1. Every returned component ID is collected, including rows that were
        /// not added, and the list is regrouped for the caller's queries.
        /// </summary>
        private List<string> GetPIListByComponentID_CompAndProcInstance(ref IOrderedDictionary pathmap, ref CsvToolSetupFoundEntity founds, List<string> listCompID )
        {
            List<string> compidlist = new List<string>();
            EntityKey folderKey = null;

            string folderid = "";
            string folderPath = "";

            IDbFolder dbfolder = DBManager.GetServerHandlingFolder();
            IDbComponent dbcomponent = DBManager.GetServerHandlingComponent();

            ComBuildFolderPathMapExceptTrashAndSch buildPathMap = new ComBuildFolderPathMapExceptTrashAndSch(FuncData);

            folderid = dbfolder.FindFolderId(folderPath);
            // The key pairs the folder ID found for folderPath with the path itself; the builder's
            // third argument, true, asks for subfolders to be included.
            folderKey = new EntityKey(folderid, folderPath);


            // Assigning through the ref parameter replaces the caller's map, so the caller's later
            // lookups see the built map plus the parent paths added below.
            pathmap = buildPathMap.BuildFolderPathMapExceptTrashAndSch(true, folderKey, true);

            // コンポーネントIDのリストを分割する
            List<string> listCompIDs = DBHandlingUtil.makeIDListStrSeparate(listCompID);

            // 工程情報ファイルを取得
            IDbPIOperator dbPIOper = DBManager.GetServerHandlingPIOperator();

            // The input IDs are regrouped before querying, and each regrouped entry is sent to one
            // query.
            foreach (string compID in listCompIDs)
            {
                using (VSDDDataReader reader = dbPIOper.GetPIListByComponentID_CompAndProcInstance(compID))
                {
                    while (reader.Read())
                    {
                        string cmpId = reader.GetString("ComponentID");
                        // Every row's ID is kept even when the row is filtered out below, and the
                        // same ID is added again if several rows return it.
                        compidlist.Add(cmpId);

                        string foundCmpPath = null;

                        // 未取得のコンポーネント位置情報の取得
                        string cmpParentId = reader.GetString("ParentID");
                        if (pathmap.Contains(cmpParentId))
                        {
                            // Here foundCmpPath holds the parent path, not yet the full path; a
                            // cached value may start with a backslash or not, and the prefix step
                            // below handles both.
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
                        string cmpExt = reader.GetString("Type");
                        // withBMF is read for the filter below: a row is kept when its type is
                        // anything other than SDD, compared case-insensitively, or when withBMF is
                        // 1. Example: type SDD with withBMF 0 is dropped, while type SDD-B is kept
                        // because it does not equal SDD.
                        string withBMF = reader.GetString("withBMF");

                        // コンポーネントの拡張子が"SDD"でない場合 or コンポーネントが留められている場合
                        if (string.Compare(cmpExt, "SDD", true) != 0 ||
                            string.Compare(withBMF, "1", true) == 0)
                        {
                            // フルパスを生成
                            string newCmpPath;
                            // This uses the same prefix rule as the public method; entries added
                            // here get null program and additional IDs.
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
                }// using
            }//end foreach

            // SDDパーツを単体で使用していないパーツを削除。
            founds.RemoveSDDPartOnlyForBend();

            // RemoveSDDPartOnlyForBend runs once after all groups, so it sees every entry added
            // here; the returned list is regrouped the same way as the input so it can serve as
            // query arguments.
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
