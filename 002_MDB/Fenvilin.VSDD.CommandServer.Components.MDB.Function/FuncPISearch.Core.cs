/*
 * Runs a PI search for the given conditions and returns either the matching rows as CSV lines or
 * only their count. When only a program ID is given and rows are wanted, the work goes to
 * FuncPISearch_ProgramID instead. Otherwise the code gathers the target component IDs: a single
 * empty placeholder when only a component ID is set, or else the leaf IDs under the target folder
 * (and, if asked, its subfolders, with the trash left out), split into IN-list chunks. Each chunk
 * is queried, and every hit gets a full path from a parent-path map that also serves as a cache.
 * The collected results are then filtered by the disable-processing status before being counted or
 * turned into CSV.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Components.ProcessInformation;
using Fenvilin.VSDD.Shell.PISearchConditions;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// PI検索処理（検索本体）
    /// </summary>
    public partial class FuncPISearch
    {
        #region 検索本体

        /// <summary>
        /// PI検索を行い、検索結果または件数を返します。
        /// </summary>
        /// <param name="rootCond">PI検索条件</param>
        /// <param name="blFlg">ブランク検索か否か（true:ブランク検索, false:ブランク検索外）</param>
        /// <param name="angleType">状態検索検索角度区分(通常/裏技1/裏技2/裏技3)</param>
        /// <param name="isCount">件数のみを返すか</param>
        /// <returns>検索結果 <see cref="List&lt;string&gt;"/>（CSV行）、isCount のときは件数(int)</returns>
        private object PISearch(PISearchConditionRoot rootCond, bool blFlg, BlankSearchAngleType angleType, bool isCount)
        {
            logger.Debug("Before PISearch();");

            // サーバ側処理系アクセス用アクセサの準備
            IDbFolder handlingFolder = FuncData.DBManager.GetServerHandlingFolder();
            IDbComponent handlingComponent = FuncData.DBManager.GetServerHandlingComponent();
            IDbPIOperator handlingPIOperator = FuncData.DBManager.GetServerHandlingPIOperator();
            if (handlingFolder == null || handlingComponent == null || handlingPIOperator == null)
            {
                // If any accessor is missing, the search stops before any query runs; the
                // exception thrown here carries no message.
                throw new Exception();
            }

            // 無効化状態検索の設定情報を取得（CS経由のため、クライアント名ではなくアプリケーション名を渡す）
            ComDisableProcessing disableProcessing = new ComDisableProcessing(FuncData.ApplicationName);
            // The status is loaded once and used both by every PI query below and by the final
            // filtering, so both steps see the same settings.
            ComDisableProcessing.DisableProcessingStatus disableProcessingStatus = disableProcessing.LoadDisableProcessingStatus();

            // ProgramIDのみが指定された場合は、プログラムIDによるPI検索を行う（件数取得時は通常の検索で数える）
            if (!isCount && PIOperatorUtil.IsProgramIDOnly(rootCond))
            {
                return new FuncPISearch_ProgramID(FuncData).PISearch_ProgramID(rootCond, disableProcessingStatus);
            }

            // PI部品IDのみが指定されたかチェックを行う
            string targetPartsId = null;
            // targetPartsId is filled through ref and is handed to every PI query below, together
            // with isOnlyPartUse.
            bool isOnlyPartUse = PIOperatorUtil.IsComponentIDOnly(rootCond, ref targetPartsId);

            // 要素パスバッファ（key:フォルダ/部品ID, value:パス）
            IOrderedDictionary keyPathMap = new OrderedDictionary();

            // 検索対象の部品IDのリスト（IN句用に分割済み）
            List<string> searchTargetIds = new List<string>();
            // In the component-ID-only case, a single empty entry makes the search loop run
            // exactly once; targetPartsId restricts the query instead of a folder-based ID list.
            if (isOnlyPartUse)
            {
                // 部品ID指定ではフォルダに依存しない
                searchTargetIds.Add(string.Empty);
            }
            else
            {
                // 対象フォルダのIDとパスを得る（ゴミ箱配下は検索対象外）
                string targetFolderPath = vSDDPath.GetElementPath(rootCond.TargetFolder);
                string folderId = handlingFolder.FindFolderId(targetFolderPath);
                ComBuildFolderPathMapExceptTrash component = new ComBuildFolderPathMapExceptTrash(FuncData);
                // The map is keyed by folder ID, with the folder path as its value. It is reused
                // below as a cache of parent paths, so hits whose parent is one of these folders
                // need no extra lookup.
                keyPathMap = component.BuildFolderPathMapExceptTrash(true, new EntityKey(folderId, targetFolderPath), rootCond.IncludesSubFolders);

                // 検索対象のフォルダIDのリストを作る
                List<string> folderIDs = new List<string>();
                // With subfolders, every folder ID in the map becomes a search target, in the
                // map's order. Without them, only the target folder's own ID is used.
                if (rootCond.IncludesSubFolders)
                {
                    foreach (DictionaryEntry entryKeyPathPair in keyPathMap)
                    {
                        folderIDs.Add((string)entryKeyPathPair.Key);
                    }
                }
                else
                {
                    folderIDs.Add(folderId);
                }

                // フォルダ配下の部品IDを得る（ブランク検索ではブランキング対象の部品のみ）
                List<string> componentIDs = new List<string>();
                // makeIDListStrSeparate splits the folder IDs into strings for IN clauses, so a
                // large folder tree is queried in several batches, and each batch is read to the
                // end.
                foreach (string folderIds in DBHandlingUtil.makeIDListStrSeparate(folderIDs))
                {
                    using (VSDDDataReader vdr = handlingPIOperator.GetComponentIDs(folderIds, blFlg))
                    {
                        while (vdr.Read())
                        {
                            componentIDs.Add(vdr.GetString("LeafID"));
                        }
                    }
                }
                // If no component is found, searchTargetIds stays empty, no PI query runs, and the
                // filtering and result below work on an empty set.
                if (componentIDs.Count > 0)
                {
                    searchTargetIds = DBHandlingUtil.makeIDListStrSeparate(componentIDs);
                }
            }

            // 返却用オブジェクト
            using (CsvToolSetupFoundEntity rets = new CsvToolSetupFoundEntity())
            {
                foreach (string searchTargetId in searchTargetIds)
                {
                    //PIテーブルの検索結果を取得
                    using (VSDDDataReader vdr = handlingPIOperator.PISearch(rootCond, blFlg, searchTargetId, isOnlyPartUse, targetPartsId, angleType, disableProcessingStatus))
                    {
                        while (vdr.Read())
                        {
                            //フォルダパスを得る
                            string folderPath = null;
                            string parentId = vdr.GetString("ParentID");
                            // Paths looked up below are added to keyPathMap, so each distinct
                            // parent ID is looked up at most once per call.
                            if (keyPathMap.Contains(parentId))
                            {
                                folderPath = (string)keyPathMap[parentId];
                            }
                            else
                            {
                                // A parent ID ending in "f" (either case) is treated as a folder.
                                // Any other ID is treated as a component that holds nested
                                // components, and that component's path is used instead.
                                if (parentId.EndsWith("f", StringComparison.OrdinalIgnoreCase))
                                {
                                    // 親がフォルダなのでフォルダパスを得る
                                    folderPath = handlingFolder.FindFolderPath(parentId);
                                }
                                else
                                {
                                    // 親が部品なので外側の部品ネスト部品パスを得る
                                    folderPath = handlingComponent.FindComponentPath(parentId);
                                }
                                keyPathMap.Add(parentId, folderPath);
                            }

                            // For example, server name SRV, folder path A\B, name P1 and type xyz
                            // give \\SRV\Components\A\B\P1.xyz.
                            string fullPath = @"\\" + FuncData.CalledServerName + @"\Components\" + folderPath + @"\"
                                            + vdr.GetString("Name") + @"." + vdr.GetString("Type");
                            // Hits are added in reader order with the default sort type; the
                            // program ID and additional component ID are passed with the whole
                            // row.
                            rets.SetToolSetupEntity(fullPath, vdr.GetString("ProgramID"), vdr.GetString("ComponentAdditionalID"), vdr,
                                CsvToolSetupFoundEntity.SortType.Default);
                        }
                    }
                }

                // 状態検索による検索結果の絞り込み処理
                List<string> removeOnlyPartTargetProcessIdList =
                    ComDisableProcessing.GetRemoveOnlyPartTargetProcessIdList(this.DBManager, disableProcessingStatus, rets);
                // Filtering runs only after every batch has been collected, so the operating-state
                // conditions act on the full result rather than on one chunk.
                ComDisableProcessing.DeleteSearchResultProcessEnable(rootCond.Conditions, rets, disableProcessingStatus, removeOnlyPartTargetProcessIdList);

                logger.Debug("After PISearch();");
                // The count is taken after filtering, like the CSV lines. The using block disposes
                // rets after the return value has been produced.
                if (isCount)
                {
                    return rets.Count;
                }
                return rets.toCSVs();
            }
        }

        #endregion
    }
}
