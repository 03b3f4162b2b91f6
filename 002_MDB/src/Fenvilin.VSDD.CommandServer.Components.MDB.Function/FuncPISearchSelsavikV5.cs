/*
 * Runs the PI search with disable-processing filtering. A program-ID-only condition is delegated
 * to FuncPISearch_ProgramID. Otherwise the target folder or component is turned into search target
 * IDs, each target is queried through PISearchSelsavikV5, and every row becomes a CSV entry with
 * its full path. The disable-processing status is loaded once, then used both inside each query
 * and in the post-filter step that runs after all rows are read. Parent paths are cached in
 * keyPathMap across all targets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using log4net;

using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Util;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Components.ProcessInformation;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.Shell.Attributes;
using Fenvilin.VSDD.Shell.PISearchConditions;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// Autonesting For Bend Ver5.0移行用の関数。PI検索のカスタムクエリ動的構成版
    /// （隠しウィンドウ動作中はフォルダ区切りも移行前の「\」のままとなるので注意）
    /// 関数名から「V5」を除いた名称のPI検索は、移行未対応 (2.2.0の正式版と同一)
    /// </summary>
    public class FuncPISearchSelsavikV5 : BaseFunction
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private bool isDebug = false;

        public FuncPISearchSelsavikV5(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// PI検索を行います。
        /// </summary>
        /// <param name="ctx">DBログ出力用（も）</param>
        /// <param name="rootCond">PI検索条件</param>
        /// <returns>CSVリスト</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public List<string> PISearch(CommandContext ctx, PISearchConditionRoot rootCond)
        {
            // The two-argument overload is Synchronized, so the instance lock is held for the
            // whole delegated search; the three-argument overload takes no lock of its own.
            return this.PISearch(ctx, rootCond, false);
        }

        /// <summary>
        /// PI検索を行います。
        /// </summary>
        /// <param name="ctx">DBログ出力用（も）</param>
        /// <param name="rootCond">PI検索条件</param>
        /// <param name="blFlg">ブランク検索か否か（true:ブランク検索, false:ブランク検索外）</param>
        /// <returns>CSVリスト</returns>
        public List<string> PISearch(CommandContext ctx, PISearchConditionRoot rootCond, bool blFlg)
        {
            logger.Debug("Before PISearch();");

            // サーバ側処理系アクセス用アクセサの準備
            IDbFolder handlingFolder = FuncData.DBManager.GetServerHandlingFolder();
            IDbComponent handlingComponent = FuncData.DBManager.GetServerHandlingComponent();
            // Folder and component accessors are checked first; a null one ends the call with a
            // plain Exception.
            if (handlingFolder == null || handlingComponent == null)
            {
                throw new Exception();
            }

            // 返却用オブジェクト
            CsvToolSetupFoundEntity rets = new CsvToolSetupFoundEntity();

            IOrderedDictionary keyPathMap = null;
            string folderId = " ";

            // A program-ID-only search returns here with FuncPISearch_ProgramID's result, so blFlg
            // and the folder logic below do not apply. The called overload loads the
            // disable-processing status itself.
            if (PIOperatorUtil.IsProgramIDOnly(rootCond))
            {
                FuncPISearch_ProgramID funcPISearch_ProgramID = new FuncPISearch_ProgramID(FuncData);
                return funcPISearch_ProgramID.PISearch_ProgramID(ctx, rootCond);
            }

            // PI部品IDのみが指定されたかチェックを行う
            string targetPartsId = null;
            // targetPartsId is passed by reference, then handed to the query together with
            // isOnlyPartUse.
            bool isOnlyPartUse = PIOperatorUtil.IsComponentIDOnly(rootCond, ref targetPartsId);
            if (!isOnlyPartUse)
            {
                // 対象フォルダパスの取得
                string targetFolderPath = vSDDPath.GetElementPath(rootCond.TargetFolder);

                // 対象フォルダIDの取得
                folderId = handlingFolder.FindFolderId(targetFolderPath);

                // EntityKeyの取得
                EntityKey targetKey = new EntityKey(folderId, targetFolderPath);

                // フォルダパスを得る
                ComBuildFolderPathMapExceptTrash component = new ComBuildFolderPathMapExceptTrash(FuncData);
                // Maps folder ID to path for the target folder, excluding the trash, and includes
                // its subfolders when IncludesSubFolders is set.
                keyPathMap = component.BuildFolderPathMapExceptTrash(true, targetKey, rootCond.IncludesSubFolders);
            }
            else
            {
                // A component-only search skips folder resolution: folderId keeps its one-space
                // value and the map starts empty.
                keyPathMap = new OrderedDictionary();
            }

            // 検索対象のフォルダID（や部品ID）のリストを作り、検索する
            List<string> folderIDs = new List<string>();
            // With subfolders, every mapped folder ID is a target, and a component-only search
            // adds none. Without subfolders, only folderId is searched.
            if (rootCond.IncludesSubFolders)
            {
                foreach (System.Collections.DictionaryEntry entryKeyPathPair in keyPathMap)
                {
                    folderIDs.Add((string)entryKeyPathPair.Key);
                }
            }
            else
            {
                folderIDs.Add(folderId);
            }

            // Each entry of this list is queried separately, and all rows feed the same rets.
            IList<string> searchTargetIds = DBHandlingUtil.makeIDListStrSeparate(folderIDs);

            // サブフォルダ検索を伴うブランク検索の場合に使用
            string conditionType = null;

            // ブランク検索 or PI検索 判定フラグ
            ComhasComponentTypeCondition componentTypeCondition = new ComhasComponentTypeCondition(FuncData);
            // Decides between a blank search and an ordinary PI search from the conditions.
            // conditionType is filled by reference and passed to every query.
            bool isBlankFlg = componentTypeCondition.hasComponentTypeCondition(rootCond.Conditions, ref conditionType);

            // サーバ側処理系アクセス用アクセサの準備
            IDbPIOperator pIOperator = FuncData.DBManager.GetServerHandlingPIOperator();

            // 無効化状態検索の設定情報を取得
            ComDisableProcessing disableProcessing = new ComDisableProcessing(FuncData.ApplicationName);    // CS経由のため、クライアントを渡すと、MDBからすると知らないクライアント名が届いたと認識されてしまい、
            // Availabilityのテーブル調査の際にNullの結果扱いとし、そのテーブルはスルーしてしまう
            ComDisableProcessing.DisableProcessingStatus disableProcessingStatus =
                disableProcessing.LoadDisableProcessingStatus();

            // Every query gets the same rootCond, flags and disableProcessingStatus; only
            // searchTargetId changes between iterations.
            foreach (string searchTargetId in searchTargetIds)
            {
                //PIテーブルの検索結果を取得
                using (VSDDDataReader vdr = pIOperator.PISearchSelsavikV5(rootCond, blFlg, searchTargetId, isOnlyPartUse, targetPartsId, isBlankFlg, conditionType, disableProcessingStatus))
                {
                    while (vdr.Read())
                    {
                        //フォルダパスを得る
                        string folderPath = null;
                        string parentId = vdr.GetString("ParentID");

                        // A cache hit reuses the stored path; a miss resolves the parent once and
                        // adds it, so later rows and targets skip the lookup.
                        if (keyPathMap.Contains(parentId))
                        {
                            folderPath = (string)keyPathMap[parentId];
                        }
                        else
                        {
                            // An ID ending in f or F is looked up as a folder; any other ID is
                            // looked up as a component.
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

                        string fileName = vdr.GetString("Name");
                        string extension = vdr.GetString("Type");
                        // For example, server SRV, path A\B, Name part and Type ccd give
                        // \\SRV\Components\A\B\part.ccd.
                        string fullPath = @"\\" + FuncData.CalledServerName + @"\Components\" + folderPath + @"\" + fileName + @"."
                                        + extension;
                        string programId = vdr.GetString("ProgramID");
                        // Unlike FuncPICPSearch, the additional ID is read directly from a
                        // ComponentAdditionalID column, and entries use the Default sort type.
                        string componentAdditionalId = vdr.GetString("ComponentAdditionalID");

                        rets.SetToolSetupEntity(fullPath, programId, componentAdditionalId, vdr,
                            CsvToolSetupFoundEntity.SortType.Default);
                    }
                }
            }

            // 状態検索による検索結果の絞り込み処理
            List<string> removeOnlyPartTargetProcessIdList =
                ComDisableProcessing.GetRemoveOnlyPartTargetProcessIdList(this.DBManager, disableProcessingStatus,
                    rets);
            // Runs only after all targets are read. The remove list is computed from the complete
            // rets first; DeleteSearchResultProcessEnable then receives rets with that list, the
            // conditions and the status. toCSVs is called only after both steps.
            ComDisableProcessing.DeleteSearchResultProcessEnable(
                rootCond.Conditions,
                rets,
                disableProcessingStatus,
                removeOnlyPartTargetProcessIdList,
                true);

            // The returned list reflects rets after the disable-processing step above.
            return rets.toCSVs(); //戻り値用のリストを呼び出し元に返す
        }

    }
}
