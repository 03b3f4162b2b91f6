/*
 * Runs the extended search over one or more target folders and returns the hits as CSV lines.
 * First it builds a map from folder ID to path that skips trash, and splits the folder IDs into
 * chunks for IN clauses. It then turns the search conditions into a WHERE clause and queries each
 * chunk, adding each component to a CsvFoundEntity. The folderPathMap grows during the search with
 * the paths of parent components and hits, and FillCsv passes it on so child paths can be resolved
 * before the CSV is produced. ExtendSearchCount repeats the folder and condition steps but only
 * adds up counts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reflection;
using log4net;

using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.Shell.SearchCondition;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// 拡張検索（データ検索）処理
    /// </summary>
    public class FuncExtendSearch : BaseFunction
    {
        /// <summary>
        /// Logs entry, exit, the generated WHERE clause and any error.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="funcData">共通データクラス</param>
        public FuncExtendSearch(FuncData funcData)
            : base(funcData)
        {
        }

        #endregion

        #region メソッド

        /// <summary>
        /// 拡張検索を行います。
        /// </summary>
        /// <param name="ctx">DBログ出力用（も）</param>
        /// <param name="rootCond">検索条件</param>
        /// <param name="CsvVersionNo">CSVバージョン番号</param>
        /// <param name="mode">表示対象（<see cref="DXDisplayTarget"/>）</param>
        /// <returns>検索結果のCSV行リスト（検索対象フォルダが無いときは null）</returns>
        public IList<string> ExtendSearch(CommandContext ctx, WcfSearchConditionRoot rootCond, int CsvVersionNo, int mode)
        {
            logger.Debug("Before ExtendSearch();");

            CsvFoundEntity csvFound = null;
            try
            {
                // Both the component handler and the search handler are required. If either is
                // missing, a plain Exception is thrown, which the catch below logs and rethrows.
                IDbComponent dbComponent = FuncData.DBManager.GetServerHandlingComponent();
                IDbSearch dbSearch = FuncData.DBManager.GetServerHandling("Search") as IDbSearch;
                if (dbComponent == null || dbSearch == null)
                {
                    // DBが設定または実装されていない場合はエラー
                    throw new Exception();
                }

                // The disabled-processing status is loaded once and passed unchanged to every
                // chunk query.
                ComDisableProcessing.DisableProcessingStatus status =
                    new ComDisableProcessing(FuncData.ApplicationName).LoadDisableProcessingStatus();

                // 検索対象フォルダのマップ（key:フォルダ/部品ID, value:パス、ゴミ箱配下は検索対象外）
                IOrderedDictionary folderPathMap = BuildTargetFolderPathMap(rootCond);
                if (folderPathMap.Count < 1)
                {
                    return null;
                }
                // Each string in the list holds one chunk of folder IDs for an IN clause. The
                // search runs once per chunk.
                List<string> folderIdListSeparate = GetFolderIdListSeparate(folderPathMap);

                // 条件画面の状況を基に、SQLの抽出条件を生成する
                bool hasDocuments;
                bool hasPIMachineName;
                // ExtendSearchCount uses the same three alias strings, so both queries get the
                // same WHERE clause. The two out flags are passed straight on to the search call.
                string whereFromCondition = new ComExtendSearch(FuncData).GetWhereFromConditions(
                    rootCond, "CC", "DC", "z", out hasDocuments, out hasPIMachineName);
                logger.Info(whereFromCondition);

                // Created before the loop so that the finally block can dispose it whether the
                // method succeeds or fails.
                csvFound = new CsvFoundEntity(FuncData, CsvVersionNo);

                // UIへ返却するComponentIDのリスト
                IList<string> uiDispComponentIdList = new List<string>();
                foreach (string folderIds in folderIdListSeparate)
                {
                    // 検索条件に該当するコンポーネントを取得する（部品IDでの絞り込みなし）
                    using (VSDDDataReader dataReader = dbSearch.ExtendSearch(folderIds, hasDocuments, hasPIMachineName,
                        whereFromCondition, rootCond.SortOrders, status, (DXDisplayTarget)mode, null))
                    {
                        while (dataReader.Read())
                        {
                            string componentId = dataReader.GetString("ComponentID");
                            // A component found in more than one row or chunk is added only once,
                            // and its first row wins. Contains does a linear scan of the list.
                            if (uiDispComponentIdList.Contains(componentId))
                            {
                                continue;
                            }

                            string parentId = dataReader.GetString("ParentID");
                            // The OrderedDictionary indexer returns null for a missing key, so
                            // path is empty when the parent is not a target folder.
                            string path = (string)folderPathMap[parentId];
                            // A parent ID that ends in "c" is treated as a component parent, and
                            // its path is worked out from the grandparent or from the component
                            // tree.
                            if (string.IsNullOrEmpty(path) && parentId.EndsWith("c"))
                            {
                                // 親が部品の場合、親の親のパスに親の名前＋Typeを付ける（親の親がフォルダに無い、または2階層以上下なら部品ツリーから求める）
                                string ppPath = (string)folderPathMap[dataReader.GetString("ParentParentID")];
                                int hop = int.Parse(dataReader.GetValue("Hop").ToString());
                                // Example: with hop 1 and the grandparent in the map, the path is
                                // the grandparent path plus the parent name, the type separator
                                // and its type. With hop 2, or when the grandparent is missing,
                                // FindComponentPath is asked instead.
                                if (string.IsNullOrEmpty(ppPath) || hop > 1)
                                {
                                    path = dbComponent.FindComponentPath(parentId);
                                }
                                else
                                {
                                    path = vSDDPath.Combine(ppPath, dataReader.GetString("TopComponentName") + vSDDPath.TypeSeparatorChar +
                                           dataReader.GetString("TopComponentType"));
                                }
                                // The parent path is cached, so later rows with the same parent
                                // find it in the map and skip this lookup.
                                folderPathMap.Add(parentId, path);
                            }

                            string componentPath = vSDDPath.Combine(path, dataReader.GetString("Name") + vSDDPath.TypeSeparatorChar +
                                                   dataReader.GetString("Type"));
                            // Each hit's own path is stored so that its children, collected later
                            // in FillCsv, can be resolved against it.
                            if (!folderPathMap.Contains(componentId))
                            {
                                folderPathMap.Add(componentId, componentPath);
                            }

                            // 検索結果をCsvEntityに格納する
                            CsvComponent csvComponent = csvFound.SetCsvComponent(componentId, dataReader, componentPath);
                            // Every row returned here is marked as a direct hit.
                            csvComponent.setVal("IsHit", "1");
                            // プロダクションデザイナ起動可否判定
                            csvComponent["allowStartForProductionDesigner"] = csvFound.GetAllowProductionDesignerLaunchingStatus(csvComponent);
                            uiDispComponentIdList.Add(componentId);
                        }
                    }
                }

                // FillCsv runs only when at least one component was found.
                if (uiDispComponentIdList.Count > 0)
                {
                    FillCsv(csvFound, uiDispComponentIdList, folderPathMap, CsvVersionNo);
                }

                // The CSV lines are built before the finally block disposes csvFound.
                return csvFound.toCSVList();
            }
            catch (Exception thrown)
            {
                // The error is logged at Info level, then rethrown unchanged so the original stack
                // trace is kept.
                logger.Info(thrown.ToString());
                throw;
            }
            finally
            {
                // csvFound stays null when the failure happens before it is created, for example
                // when a handler is missing or the folder map fails.
                if (csvFound != null)
                {
                    csvFound.Dispose();
                }
                logger.Debug("After ExtendSearch();");
            }
        }

        /// <summary>
        /// 拡張検索の検索結果件数を返します。
        /// </summary>
        /// <param name="ctx">DBログ出力用（も）</param>
        /// <param name="rootCond">検索条件</param>
        /// <returns>検索結果件数</returns>
        public int ExtendSearchCount(CommandContext ctx, WcfSearchConditionRoot rootCond)
        {
            // Unlike ExtendSearch, no component handler, disabled status, display mode or sort
            // order is needed here.
            IDbSearch dbSearch = FuncData.DBManager.GetServerHandling("Search") as IDbSearch;
            if (dbSearch == null)
            {
                throw new Exception();
            }

            IOrderedDictionary folderPathMap = BuildTargetFolderPathMap(rootCond);
            if (folderPathMap.Count < 1)
            {
                // Returns 0 when there are no target folders. ExtendSearch returns null in the
                // same case.
                return 0;
            }

            bool hasDocuments;
            bool hasPIMachineName;
            string whereFromCondition = new ComExtendSearch(FuncData).GetWhereFromConditions(
                rootCond, "CC", "DC", "z", out hasDocuments, out hasPIMachineName);

            // フォルダIDの分割単位ごとの件数を合計する
            int count = 0;
            foreach (string folderIds in GetFolderIdListSeparate(folderPathMap))
            {
                using (VSDDDataReader dataReader = dbSearch.ExtendSearchCount(folderIds, hasDocuments, hasPIMachineName, whereFromCondition))
                {
                    while (dataReader.Read())
                    {
                        // Each chunk query may return several CNT rows, and all of them across all
                        // chunks are added together.
                        count += Convert.ToInt32(dataReader.GetValue("CNT"));
                    }
                }
            }
            return count;
        }

        #endregion

        #region 内部処理

        /// <summary>
        /// 検索対象フォルダ（複数指定時はその全て）のIDとパスのマップを作ります。ゴミ箱配下は含みません。
        /// </summary>
        /// <param name="rootCond">検索条件</param>
        /// <returns>key:フォルダID, value:パス</returns>
        private IOrderedDictionary BuildTargetFolderPathMap(WcfSearchConditionRoot rootCond)
        {
            IDbFolder dbFolder = FuncData.DBManager.GetServerHandlingFolder();
            // A non-empty TargetFolders list takes priority. Otherwise the single TargetFolder is
            // wrapped in a list of one.
            List<string> folderFullPathList = (rootCond.TargetFolders != null && rootCond.TargetFolders.Count > 0)
                ? rootCond.TargetFolders : new List<string> { rootCond.TargetFolder };

            IOrderedDictionary folderPathMap = new OrderedDictionary();
            foreach (string strFolderFullPath in folderFullPathList)
            {
                // Any null or empty entry stops the whole search with ArgumentException.
                if (string.IsNullOrEmpty(strFolderFullPath))
                {
                    throw new ArgumentException(" WcfSearchConditionRoot TargetFolder IsNullOrEmpty.");
                }

                string searchPath = vSDDPath.GetElementPath(strFolderFullPath);
                // The element path from GetElementPath is used both to look up the folder ID and
                // as the path stored in the key.
                EntityKey key = new EntityKey(dbFolder.FindFolderId(searchPath), searchPath);
                foreach (DictionaryEntry folder in new ComBuildFolderPathMapExceptTrash(FuncData)
                    .BuildFolderPathMapExceptTrash(true, key, rootCond.IncludesSubFolders, rootCond.FolderNameCondition))
                {
                    // When target folders overlap, for example a folder and one of its subfolders,
                    // each ID is kept once with its first path, and insertion order is preserved.
                    if (!folderPathMap.Contains(folder.Key))
                    {
                        folderPathMap.Add(folder.Key, folder.Value);
                    }
                }
            }
            return folderPathMap;
        }

        /// <summary>
        /// フォルダマップのIDをIN句用に分割した文字列のリストにします。
        /// </summary>
        /// <param name="folderPathMap">key:フォルダID, value:パス</param>
        /// <returns>IN句用のフォルダIDリスト</returns>
        private static List<string> GetFolderIdListSeparate(IOrderedDictionary folderPathMap)
        {
            List<string> folderIdList = new List<string>();
            foreach (DictionaryEntry record in folderPathMap)
            {
                // The keys are taken in insertion order, so the chunks follow the order of the
                // map.
                folderIdList.Add((string)record.Key);
            }
            return DBHandlingUtil.makeIDListStrSeparate(folderIdList);
        }

        /// <summary>
        /// 検索結果に属性・パイプ情報・図書（旧CSVバージョン）・稼働機械名・SDD有無・プロセス情報を設定します。
        /// </summary>
        /// <param name="csvFound">検索結果</param>
        /// <param name="uiDispComponentIdList">検索結果のComponentIDリスト</param>
        /// <param name="folderPathMap">key:フォルダ/部品ID, value:パス（子部品のパスが追加されます）</param>
        /// <param name="CsvVersionNo">CSVバージョン番号</param>
        private void FillCsv(CsvFoundEntity csvFound, IList<string> uiDispComponentIdList, IOrderedDictionary folderPathMap, int CsvVersionNo)
        {
            // 子構造フラグ設定のために、csvで収集する予定のないコンポーネントを保持しておく。
            Dictionary<string, object> dataMap = new ComGetChildrenByIDs(FuncData).GetChildrenByIDs(uiDispComponentIdList, ref folderPathMap);

            // The map is copied into a generic dictionary because the fill helpers below take one
            // by ref. From here on they update this copy, not folderPathMap. The keys are unique,
            // so Add cannot hit a duplicate.
            IDictionary<string, string> parentChildrenFullPathMap = new Dictionary<string, string>();
            foreach (DictionaryEntry item in folderPathMap)
            {
                parentChildrenFullPathMap.Add(item.Key as string, item.Value as string);
            }

            // 属性
            new ComfillComponentWithAttributesCsv(FuncData).fillComponentWithAttributesCsv(csvFound);

            // コンポーネントが持ちうるhopの情報（パイプ情報）
            new ComfillComponentWithTubeInfoCsv(FuncData).fillComponentWithTubeInfoCsv(csvFound, uiDispComponentIdList, ref parentChildrenFullPathMap);

            // 図書情報（旧CSVバージョンのみ）
            if (CsvVersionNo < 20140225)
            {
                // The thresholds are compared as plain integers. Example: version 20140401 gets no
                // documents (it is not below 20140225) and no process information (it is below
                // 20140522).
                new ComfillComponentWithDocumentsCsv(FuncData).fillComponentWithDocumentsCsv(csvFound, uiDispComponentIdList, ref parentChildrenFullPathMap);
            }

            // 稼働機械名（検索結果と、その子部品）
            ComfillComponentWithMachineNamesCsv cmnFillComponentWithMachineNamesCsv = new ComfillComponentWithMachineNamesCsv(FuncData);
            cmnFillComponentWithMachineNamesCsv.fillComponentWithMachineNamesCsv(csvFound, uiDispComponentIdList, ref parentChildrenFullPathMap);
            if (dataMap.Count > 0)
            {
                // Machine names are filled a second time for the children in dataMap, using the
                // same path map, so that child rows are also covered.
                cmnFillComponentWithMachineNamesCsv.fillComponentWithMachineNamesCsv(csvFound, new List<string>(dataMap.Keys), ref parentChildrenFullPathMap);
            }

            // SDD属性（「存在するSDDを表示」設定がONで、CSVバージョンが20181201以上のとき）
            vSDDIntegratedSDDServerSetting sddSetting = new vSDDSystem().LoadIntegratedSDDServerSetting();
            // The server setting is loaded on every call. Both the display flag and the version
            // check must pass.
            if (sddSetting.IsDisplayExistSdd && CsvVersionNo >= 20181201)
            {
                new ComfillComponentExistSddCsv().fillComponentExistSddCsv(csvFound, sddSetting);
            }

            // コンポーネントのプロセス情報（KPD）
            if (CsvVersionNo >= 20140522)
            {
                // Process information runs last and reuses the path map that the earlier fill
                // steps may have extended.
                new ComfillComponentWithProcessInstancesCsv(FuncData).fillComponentWithProcessInstancesCsv(csvFound, uiDispComponentIdList, ref parentChildrenFullPathMap);
            }
        }

        #endregion
    }
}
