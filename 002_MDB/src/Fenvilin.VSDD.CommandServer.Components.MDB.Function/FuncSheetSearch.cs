/*
 * Runs a sheet search that combines a database query over selected folders with a content check of
 * CAM files, and returns the hits as CSV rows. Requests without a data-name condition, or with
 * mode 2, go to FuncExtendSearch instead. Otherwise the target folders are resolved to ids and
 * expanded by ComBuildFolderPathMapExceptTrash into an ordered id-to-path map. Each id batch is
 * then queried, and every component row gets its full path from that map, which keeps growing as
 * new parent and component paths are found. Components that match only through a CAM file are
 * downloaded into a per-call temporary folder and kept only when CamInfoUtil accepts them. The
 * surviving ids then drive fill steps that add attribute, tube, document, machine, SDD and process
 * columns to the CsvFoundEntity before it is serialized.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.IO;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Stores;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Persistences;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Sdd;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.Shell.SearchCondition;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// Holds no per-search state apart from isDebug; each SheetSearch call creates its own maps,
    /// temporary folder and CsvFoundEntity.
    /// </summary>
    public class FuncSheetSearch : BaseFunction
    {
        private static readonly log4net.ILog logger =
            log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Only gates the Info log line written when a downloaded CAM file is missing or empty.
        /// </summary>
        bool isDebug = false;

        public FuncSheetSearch(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// Convenience overload that searches in mode 0, so the mode-2 delegation branch is not
        /// taken unless there is no data-name condition.
        /// </summary>
        public IList<string> SheetSearch(CommandContext ctx, WcfSearchConditionRoot rootCond, int CsvVersionNo)
        {
            return SheetSearch(ctx,rootCond,CsvVersionNo,0);
        }

        /// <summary>
        /// When mode is 2 the search is delegated; any other mode is cast to DXDisplayTarget for
        /// the query. Returns the CSV rows, or null when no searchable folder is found; exceptions
        /// are logged and rethrown.
        /// </summary>
        public IList<string> SheetSearch(CommandContext ctx, WcfSearchConditionRoot rootCond, int CsvVersionNo,int mode)
        {
            string dataNameCondition = null; // Data Name 検索条件
            // hasDataNameCondition fills dataNameCondition through ref. Without a data-name
            // condition, or in mode 2 regardless of it, the whole search is handed to
            // FuncExtendSearch before any temporary folder or entity exists.
            if (!rootCond.hasDataNameCondition(ref dataNameCondition) || mode == 2)
            {
                FuncExtendSearch funcExtendSearch = new FuncExtendSearch(FuncData);
                return funcExtendSearch.ExtendSearch(ctx, rootCond, CsvVersionNo, mode);
            }
            // どの条件にも合致しなかったファイルを入れておく一時フォルダ名
            string tmpFileDir = null;
            // 検索結果の行データを保持する構造
            CsvFoundEntity csvFound = null;
            try
            {
                logger.Debug("Before SheetSearch();");
                // DBへのアクセスを取得する

                // IDBFolderインターフェースを実装
                IDbFolder dbFolder = FuncData.DBManager.GetServerHandlingFolder();
                // IDBComponentインターフェースを実装
                IDbComponent dbComponent = FuncData.DBManager.GetServerHandlingComponent();
                // DB検索を行うIDbSearchインターフェースを実装
                IDbSearch dbSearch = FuncData.DBManager.GetServerHandling("Search") as IDbSearch;
                // All three handlers are used later: the folder handler resolves target ids, the
                // component handler looks up paths, and the search handler runs the query.
                if (dbFolder == null || dbComponent == null || dbSearch == null)
                {
                    // DBが設定または実装されていない場合はエラー
                    throw new Exception();
                }

                ComExtendSearch cmnExtendSearch = new ComExtendSearch(FuncData);
                ComDisableProcessing cmnDisableProcessing = new ComDisableProcessing(FuncData.ApplicationName);
                // The loaded status is passed unchanged into every SheetSearch query in the batch
                // loop.
                ComDisableProcessing.DisableProcessingStatus status =
                    cmnDisableProcessing.LoadDisableProcessingStatus();

                // 検索対象フォルダのフルパスリスト
                List<string> folderFullPathList = new List<string>();
                // A non-empty TargetFolders list takes precedence over the single TargetFolder;
                // the list object itself is used, not a copy of it.
                if (rootCond.TargetFolders != null && rootCond.TargetFolders.Count > 0)
                {
                    folderFullPathList = rootCond.TargetFolders;
                }
                else
                {
                    folderFullPathList.Add(rootCond.TargetFolder);
                }

                // 検索対象フォルダのフルパスの空チェック
                foreach (string strFolderFullPath in folderFullPathList)
                {
                    // A null or empty entry, including a missing single TargetFolder, aborts the
                    // search before the temporary folder is created; the catch block logs the
                    // error and rethrows it.
                    if (string.IsNullOrEmpty(strFolderFullPath))
                    {
                        throw new ArgumentException(" WcfSearchConditionRoot TargetFolder IsNullOrEmpty.");
                    }
                }

                // 検索結果 の行データを保持する構造
                csvFound = new CsvFoundEntity(FuncData, CsvVersionNo);
                // 画面表示される条件に最終的に合致したファイルリスト（このリストの順番通りにCSVが作成される）
                IList<string> resultCsvFoundEntityCollection = new List<string>();
                // 条件には合致した（がDataNameCondition条件以外の場合があり得るので表示可否は未確定）ファイルリスト
                Dictionary<string, object> dataMap = new Dictionary<string, object>();
                // VCS操作用マネジャー
                VaultOperator vaultOpe = FuncData.VaultOperator;
                // 一時フォルダ（ファイルの内容のKey情報でしかない）
                tmpFileDir = Path.Combine(vSDDInfo.TempDirectoryPath, DateTime.Now.ToString("Gmmssfff"));
                // The folder name is derived from the current time. Any leftover folder with the
                // same name is removed first, so downloads always start in an empty directory.
                if (Directory.Exists(tmpFileDir))
                {
                    Directory.Delete(tmpFileDir, true);
                }

                Directory.CreateDirectory(tmpFileDir);
                // key:parentid, value:path
                IOrderedDictionary folderPathMap = new OrderedDictionary();
                IDictionary<string, string> parentChildrenFullPathMap = new Dictionary<string, string>();

                List<EntityKey> pathIdList = new List<EntityKey>();
                foreach (string strFolderFullPath in folderFullPathList)
                {
                    // search対象フォルダのパスとあるものを検索する（複数兄弟）
                    String searchPath1 = vSDDPath.GetElementPath(strFolderFullPath);
                    // FindFolderId resolves the element path to a folder id, and the key carries
                    // both the id and the path into the map builder.
                    EntityKey key = new EntityKey(dbFolder.FindFolderId(searchPath1), searchPath1);
                    pathIdList.Add(key);
                }

                // 常にゴミ箱配下は検索対象外のMapを取得する
                // の件数分ループする(複数兄弟対応).
                foreach (EntityKey id in pathIdList)
                {
                    ComBuildFolderPathMapExceptTrash cmnBuildFolderPathMapExceptTrash =
                        new ComBuildFolderPathMapExceptTrash(FuncData);
                    // Maps from several target folders are merged in order. When sibling targets
                    // overlap, the first path stored for an id is kept, so each folder id is
                    // queried only once.
                    foreach (DictionaryEntry folder in cmnBuildFolderPathMapExceptTrash
                        .BuildFolderPathMapExceptTrash(true, id, rootCond.IncludesSubFolders,
                            rootCond.FolderNameCondition))
                    {
                        if (!folderPathMap.Contains(folder.Key))
                        {
                            folderPathMap.Add(folder.Key, folder.Value);
                        }
                    }
                }

                // No folder survived the filters, so the method returns null rather than an empty
                // list; the finally block still removes the temporary folder.
                if (folderPathMap.Count < 1)
                {
                    return null;
                }

                List<string> folderIdList = new List<string>();
                foreach (DictionaryEntry record in folderPathMap)
                {
                    folderIdList.Add((string) record.Key);
                }

                // makeIDListStrSeparate groups the ordered folder ids, and each resulting string
                // is passed whole as folderIds to one query in the loop below.
                List<string> folderIdListSepareate = DBHandlingUtil.makeIDListStrSeparate(folderIdList);

                // 条件画面の状況を基に、SQLの抽出条件を生成する
                bool isIncludesHierarchyCanvasName = false;
                bool isIncludesHierarchyFrameName = false;
                string whereFromCondition = null;
                // Builds the WHERE/FROM text using the table aliases CC, DC and z. The out flags
                // report whether hierarchy canvas or frame names are involved, and both flags are
                // passed on to every query.
                whereFromCondition = cmnExtendSearch.GetWhereFromConditions(rootCond, "CC", "DC", "z", out isIncludesHierarchyCanvasName,out isIncludesHierarchyFrameName);
                           
                logger.Info(whereFromCondition);
                // 最終的にUIへ返却するComponentIDのリスト。
                IList<string> uiDispComponentIdList = new List<string>();
                // 見た目を伴う条件に合致したComponentIDの一時的なリスト。
                IList<string> appearanceComponentIdList = new List<string>();
                // key:ComponentID value:P:dxf file path
                Dictionary<string, string> pCamFileDic = new Dictionary<string, string>();

                {
                    // One reader is opened per id batch. The same component can come back in
                    // several rows, within a batch or across batches, so each branch below checks
                    // before it adds anything.
                    for (int foldersIndex = 0; foldersIndex < folderIdListSepareate.Count; foldersIndex++)
                    {
                        string folderIds = folderIdListSepareate[foldersIndex];
                        // 検索条件に該当するコンポーネントを取得する
                        using (
                            VSDDDataReader dataReader =
                                dbSearch.SheetSearch(folderIds, isIncludesHierarchyCanvasName, isIncludesHierarchyFrameName, whereFromCondition, status, (DXDisplayTarget)mode))
                        {
                            while (dataReader.Read())
                            {
                                string componentId = dataReader.GetString("ComponentID");
                                // コンポーネントの結果がなければ
                                if (!uiDispComponentIdList.Contains(componentId))
                                {
                                    // コンポーネントの親IDを取得
                                    string parentId = dataReader.GetString("ParentID");
                                    // 親ID以下のパスがなければ
                                    string path = null;
                                    // The parent's path is first taken from the map. For a parent
                                    // id ending in "c" that has no path yet, the path is rebuilt
                                    // below and cached under the parent id, so later rows with the
                                    // same parent skip this work.
                                    path = (string) folderPathMap[parentId];
                                    // 親以下のフルパスが取得できなかった場合
                                    if (string.IsNullOrEmpty(path) && parentId.EndsWith("c"))
                                    {
                                        // 親の親IDを取得
                                        string parentParentId = dataReader.GetString("ParentParentID");
                                        // 親の親以下のパスがなければ
                                        string ppPath = (string) folderPathMap[parentParentId];
                                        // 親IDのチェック 注）階層ごとに結果を出す場合 hop=0 or 1
                                        int hop = int.Parse(dataReader.GetValue("Hop").ToString());
                                        // 親の親以下のフルパスが取得できなかった（フォルダにある）場合、もしくはhopが2以上の場合
                                        if (string.IsNullOrEmpty(ppPath) || hop > 1)
                                        {
                                            // 親IDからコンポーネントのフルパスを取得（ComponentTreeからなので過去の配置図も反映される)
                                            path = dbComponent.FindComponentPath(parentId);
                                        }
                                        else
                                        {
                                            // 親の親以下のフルパスへ親名＋親Typeを追加
                                            // コンポーネント名取得
                                            string strTopComponentName = dataReader.GetString("TopComponentName");
                                            // コンポーネントType取得
                                            String strTopComponentType =
                                                dataReader.GetString("TopComponentType");
                                            // This branch is reached only when the grandparent
                                            // path is in the map and hop is at most 1. For
                                            // example, ppPath P, name N and type T give
                                            // vSDDPath.Combine(P, N + TypeSeparatorChar + T), with
                                            // no lookup through dbComponent.
                                            path = vSDDPath.Combine(ppPath, strTopComponentName + vSDDPath.TypeSeparatorChar +
                                                   strTopComponentType);
                                        }

                                        // コンポーネントのフルパスをリストに追加
                                        folderPathMap.Add(parentId, path);
                                    }

                                    // コンポーネント名取得
                                    String componentName = dataReader.GetString("Name");
                                    // コンポーネントType取得
                                    String componentType = dataReader.GetString("Type");
                                    // コンポーネントのフルパスへコンポーネント名＋Typeを追加

                                    String componentPath = vSDDPath.Combine(path, componentName + vSDDPath.TypeSeparatorChar + componentType);
                                    // The component path is cached so that the CAM download step
                                    // can read it back as the file key, and so that the CSV row
                                    // can later be removed by that path.
                                    if (!folderPathMap.Contains(componentId))
                                    {
                                        folderPathMap.Add(componentId, componentPath);
                                    }

                                    // 検索結果をCsvEntityに格納する
                                    CsvComponent csvComponent = csvFound.SetCsvComponent(componentId, dataReader,
                                        componentPath);
                                    // IsHit=1を設定しているが、0を設定した場合はCSVに吐き出さないのかもしれない
                                    csvComponent.setVal("IsHit", "1");
                                    // プロダクションデザイナ起動可否判定
                                    csvComponent["allowStartForProductionDesigner"] =
                                        csvFound.GetAllowProductionDesignerLaunchingStatus(csvComponent);
                                    // Marks the component as handled. Later rows for the same id
                                    // skip the CSV step and take part only in the appearance and
                                    // CAM checks below.
                                    uiDispComponentIdList.Add(componentId);
                                }

                                // 見た目の検索条件にヒットしていたら
                                if (!string.IsNullOrEmpty(dataReader.GetString("ThisIsConditionHit")))
                                {
                                    // An appearance hit settles the component as a result. It is
                                    // recorded here, and any CAM file queued for it by an earlier
                                    // row is dropped, so the data-name check below can no longer
                                    // remove it.
                                    appearanceComponentIdList.Add(componentId);
                                    // winの条件にヒットしたら、prodの情報は不要なので削除する
                                    if (pCamFileDic.ContainsKey(componentId))
                                    {
                                        pCamFileDic.Remove(componentId);
                                    }
                                }
                                else if (!appearanceComponentIdList.Contains(componentId) && !pCamFileDic.ContainsKey(componentId))
                                {
                                    // CAMファイルの条件のためCAMファイルを取得する
                                    string sheetvCamName = dataReader.GetString("SheetvCamName");
                                    string sheetvCamType = dataReader.GetString("SheetvCamType");
                                    // Only rows that name both a CAM name and a CAM type are
                                    // downloaded, and at most once per component, because the
                                    // else-if skips ids that already have an appearance hit or a
                                    // queued file.
                                    if (!string.IsNullOrEmpty(sheetvCamName) && !string.IsNullOrEmpty(sheetvCamType))
                                    {
                                        string fileKey = (string) folderPathMap[componentId];
                                        // Each download gets a random file name inside the
                                        // temporary folder, so components whose CAM names are
                                        // equal cannot overwrite each other's files.
                                        string cadFile = Path.Combine(tmpFileDir, Path.GetRandomFileName());
                                        logger.DebugFormat("Path.GetRandomFileName 112 START value = {0}", cadFile);
                                        // ここでファイルの内容をVCSからダウンロードして対象ファイルの条件検索の準備する
                                        vaultOpe.GetFile(fileKey, sheetvCamName, sheetvCamType, cadFile);
                                        FileInfo dxfFileInfo = new FileInfo(cadFile);
                                        // A missing or zero-length file is not queued. The
                                        // component then stays in the result, because only queued
                                        // components can be removed after the data-name check.
                                        if (!dxfFileInfo.Exists || dxfFileInfo.Length < 1)
                                        {
                                            // dxfContentが同品異名で破損した保存データの場合
                                            if (isDebug)
                                            {
                                                logger.InfoFormat(
                                                    "SheetSearch::{0} size=0; continued.", fileKey);
                                            }
                                        }
                                        else
                                        {
                                            pCamFileDic.Add(componentId, cadFile);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // P:CAM取得
                    IList<string> retPCamFiles = null;
                    try
                    {
                        // retPCamFiles is read below as the list of component ids whose queued
                        // files are kept under dataNameCondition; any failure is logged at Error
                        // level and rethrown.
                        CamInfoUtil.ExecSheetSearch(dataNameCondition, pCamFileDic, ref retPCamFiles);
                    }
                    catch (Exception ex1)
                    {
                        logger.Error(ex1.ToString());
                        throw;
                    }
                    finally
                    {
                        // Every queued component whose id is not in retPCamFiles is removed from
                        // the CSV entity, using its cached path, and from the UI id list. Example:
                        // if A and B were queued and retPCamFiles holds only A, B's row is dropped
                        // and A stays.
                        foreach (string componentId in pCamFileDic.Keys)
                        {
                            if (!retPCamFiles.Contains(componentId))
                            {
                                string path = (string) folderPathMap[componentId];
                                csvFound.Remove(path);
                                uiDispComponentIdList.Remove(componentId);
                            }
                        }
                    }

                    /******* END for データ抽出条件 ********/
                }

                #region フラグを設定するためのオブジェクト

                // GetChildrenByIDs receives folderPathMap by ref, so the map is copied into
                // parentChildrenFullPathMap only after this call returns.
                ComGetChildrenByIDs cmnGetChildrenByIDs = new ComGetChildrenByIDs(FuncData);

                #endregion

                // 子構造フラグ設定のために、csvで収集する予定のないコンポーネントを保持しておく。
                dataMap = cmnGetChildrenByIDs.GetChildrenByIDs(uiDispComponentIdList, ref folderPathMap);

                #region csvの属性をまとめてセットする

                // Copies the id-to-path map into the typed dictionary that the fill helpers take
                // by ref. Keys in the ordered map are unique, so these Add calls meet no
                // duplicates.
                foreach (DictionaryEntry item in folderPathMap)
                {
                    parentChildrenFullPathMap.Add(item.Key as string, item.Value as string);
                }

                ComfillComponentWithAttributesCsv cmnFillComponentWithAttributesCsv =
                    new ComfillComponentWithAttributesCsv(FuncData);
                ComfillComponentWithMachineNamesCsv cmnFillComponentWithMachineNamesCsv =
                    new ComfillComponentWithMachineNamesCsv(FuncData);
                // The fill steps for matched components run only if at least one component
                // survived the CAM check; attributes are filled first, for the whole entity.
                if (uiDispComponentIdList.Count > 0)
                {
                    // 画面、dtoに対象ファイルの属性情報を詰めます
                    cmnFillComponentWithAttributesCsv.fillComponentWithAttributesCsv(csvFound);

                    #region コンポーネントが持ちうるhopの情報をセットする

                    {
                        ComfillComponentWithTubeInfoCsv cmnFillComponentWithTubeInfoCsv =
                            new ComfillComponentWithTubeInfoCsv(FuncData);

                        cmnFillComponentWithTubeInfoCsv.fillComponentWithTubeInfoCsv(csvFound, uiDispComponentIdList,
                            ref parentChildrenFullPathMap);
                    }

                    #endregion

                    #region 図書情報設定する

                    // Document columns are filled only for CSV version numbers below this
                    // threshold.
                    if (CsvVersionNo < 20140225)
                    {
                        ComfillComponentWithDocumentsCsv cmnFillComponentWithDocumentsCsv =
                            new ComfillComponentWithDocumentsCsv(FuncData);
                        cmnFillComponentWithDocumentsCsv.fillComponentWithDocumentsCsv(csvFound, uiDispComponentIdList,
                            ref parentChildrenFullPathMap);
                    }

                    #endregion

                    #region 稼働機械名情報設定

                    cmnFillComponentWithMachineNamesCsv.fillComponentWithMachineNamesCsv(csvFound, uiDispComponentIdList,
                        ref parentChildrenFullPathMap);

                    #endregion

                    #region SDD属性設定

                    // The SDD setting is loaded here and loaded again in the dataMap block below.
                    // SDD columns are added only when IsDisplayExistSdd is on and the CSV version
                    // is at or above the threshold.
                    vSDDIntegratedSDDServerSetting vSDDIntegratedSDDServerSetting =
                        new vSDDSystem().LoadIntegratedSDDServerSetting();

                    //以下条件に一致するのならSDD情報設定
                    //1.vSDDClinetSettingで「存在するSDDを表示」設定がONのとき
                    //2.バージョン情報が20181201以上のとき
                    if (vSDDIntegratedSDDServerSetting.IsDisplayExistSdd &&
                        CsvVersionNo >= 20181201)
                    {
                        ComfillComponentExistSddCsv comFillComponentSddCsv = new ComfillComponentExistSddCsv();
                        comFillComponentSddCsv.fillComponentExistSddCsv(csvFound, vSDDIntegratedSDDServerSetting);
                    }

                    #endregion
                }

                // This block runs when GetChildrenByIDs returned entries; its machine-name step
                // takes the dataMap keys as its id list.
                if (dataMap.Count > 0)
                {
                    #region コンポーネントが持ちうるhopの情報をセットする

                    {
                        ComfillComponentWithTubeInfoCsv cmnFillComponentWithTubeInfoCsv =
                            new ComfillComponentWithTubeInfoCsv(FuncData);

                        cmnFillComponentWithTubeInfoCsv.fillComponentWithTubeInfoCsv(csvFound, uiDispComponentIdList,
                            ref parentChildrenFullPathMap);
                    }

                    #endregion

                    #region 稼働機械名情報設定

                    cmnFillComponentWithMachineNamesCsv.fillComponentWithMachineNamesCsv(csvFound,
                        new List<string>(dataMap.Keys), ref parentChildrenFullPathMap);

                    #endregion

                    #region SDD属性設定

                    vSDDIntegratedSDDServerSetting integratedSddServerSetting =
                        new vSDDSystem().LoadIntegratedSDDServerSetting();

                    //以下条件に一致するのならSDD情報設定
                    //1.vSDDClinetSettingで「存在するSDDを表示」設定がONのとき
                    //2.バージョン情報が20181201以上のとき
                    if (integratedSddServerSetting.IsDisplayExistSdd &&
                        CsvVersionNo >= 20181201)
                    {
                        ComfillComponentExistSddCsv comFillComponentSddCsv = new ComfillComponentExistSddCsv();
                        comFillComponentSddCsv.fillComponentExistSddCsv(csvFound, integratedSddServerSetting);
                    }

                    #endregion
                }

                #region コンポーネントのプロセス情報（KPD）を設定する

                // Process-instance columns require both surviving matches and a CSV version at or
                // above this threshold.
                if (uiDispComponentIdList.Count > 0 && CsvVersionNo >= 20140522)
                {
                    ComfillComponentWithProcessInstancesCsv cmnFillComponentWithProcessInstancesCsv =
                        new ComfillComponentWithProcessInstancesCsv(FuncData);
                    cmnFillComponentWithProcessInstancesCsv.fillComponentWithProcessInstancesCsv(csvFound,
                        uiDispComponentIdList,
                        ref parentChildrenFullPathMap);
                }

                #endregion

                #endregion

                // shellArgument方式とはoverloadにしてあります
                return csvFound.toCSVList();
            }
            catch (Exception thrown)
            {
                // Any failure, including the ArgumentException for an empty target folder, is
                // logged at Info level and rethrown unchanged.
                logger.Info(thrown.ToString());
                throw;
            }
            finally
            {
                // Cleanup runs on every exit, including the null return and exceptions. Errors
                // while deleting the folder are swallowed so that they cannot replace the method's
                // own result or exception.
                if (tmpFileDir != null && Directory.Exists(tmpFileDir))
                {
                    try
                    {
                        Directory.Delete(tmpFileDir, true);
                    }
                    catch
                    {
                    }
                }

                if (csvFound != null)
                {
                    // csvFound is disposed only after toCSVList has produced the return value.
                    csvFound.Dispose();
                }
                logger.Debug("After SheetSearch();");
            }
        }
    }
}
