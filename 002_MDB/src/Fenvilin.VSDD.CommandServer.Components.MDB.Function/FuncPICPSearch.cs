/*
 * Runs a program-unit PI search and returns the hits as CSV strings. The public entry casts the
 * integer flag to PICPFlg and hands off to the private worker. The worker turns the target folder,
 * or a component ID, into a list of search target IDs, queries the PI operator once per target,
 * and turns each returned row into a CSV entry. A program-ID-only condition is rewritten into a
 * component-ID condition before the search, which changes the caller's rootCond. Parent paths are
 * cached in keyPathMap as rows are read, so each parent ID is looked up in the database at most
 * once per call.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reflection;
using log4net;

using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Components.ProcessInformation;
using Fenvilin.VSDD.CommandServer.Util;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.Shell.Attributes;
using Fenvilin.VSDD.Shell.PISearchConditions;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// サーバ側処理系：PI－プログラム単位での検索処理
    /// </summary>
    public class FuncPICPSearch : BaseFunction
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>コンストラクタ</summary>
        /// <param name="funcData">共通データクラス</param>
        public FuncPICPSearch(FuncData funcData) : base(funcData)
        {
        }
        #region メソッド

        /// <summary>
        /// PI－プログラム単位での検索
        /// </summary>
        /// <param name="ctx">DBログ出力用（も）</param>
        /// <param name="rootCond">PI検索条件</param>
        /// <param name="pICPFlg">
        /// 対象テーブル取得設定
        /// ＜ビットパターン＞
        /// bit0：PIテーブル
        /// bit1：アトリビュートテーブル
        /// bit2：root
        /// </param>
        /// <returns>指定条件での検索結果</returns>
        public List<string> PICPSearch(CommandContext ctx, PISearchConditionRoot rootCond, int pICPFlg)
        {
            // ctx is not forwarded, and the cast accepts any integer, including any combination of
            // the documented bits.
            return this.PICPSearch(rootCond, (PICPFlg)pICPFlg);
        }

        /// <summary>
        /// PI－プログラム単位での検索
        /// </summary>
        /// <param name="rootCond">PI検索条件</param>
        /// <param name="pICPFlg">対象テーブル取得設定</param>
        /// <returns>指定条件での検索結果</returns>
        private List<string> PICPSearch(PISearchConditionRoot rootCond, PICPFlg pICPFlg)
        {

            logger.Debug("Before PICPSearch();");

            // The finally block writes the After log line whether the search returns normally or
            // throws.
            try
            {
                // サーバ側処理系アクセス用アクセサの準備
                IDbFolder handlingFolder = FuncData.DBManager.GetServerHandlingFolder();
                IDbComponent handlingComponent = FuncData.DBManager.GetServerHandlingComponent();
                IDbPIOperator handlingPIOperator = FuncData.DBManager.GetServerHandlingPIOperator();
                // If either accessor is null, the search stops here with a plain Exception before
                // any condition is touched.
                if (handlingFolder == null || handlingPIOperator == null)
                {
                    throw new Exception();
                }

                // Collects one entry per returned row across all search targets; toCSVs at the end
                // turns the whole set into the returned list.
                CsvToolSetupFoundEntity tempRetEntity = new CsvToolSetupFoundEntity();

                // ゴミ箱は検索対象外
                // LineIDは指定不可により考慮なし

                if (pICPFlg != PICPFlg.CHECKCLASS_NONE)
                {
                    // Document-type conditions are checked and converted only when the flag is
                    // something other than CHECKCLASS_NONE.
                    rootCond.CheckAndConvertDocTypeCond();
                }

                IOrderedDictionary keyPathMap = null;

                // Keeps this one-space value only when the component-ID-only branch skips the
                // folder lookup. With IncludesSubFolders false, that value then becomes the single
                // search target.
                string folderId = " ";

                // ProgramIDのみが指定された場合は、ComponentIDに変換する。
                if (PIOperatorUtil.IsProgramIDOnly(rootCond))
                {
                    //プログラムIDを取得する
                    string tempProgramId = IdUtil.GetRealProgramId(((PIProgramIDCondition)rootCond.Conditions[0]).Value);

                    //プログラムIDを元にコンポーネントIDを取得する
                    string tempComponentId = handlingPIOperator.GetComponentIDByProgramID(tempProgramId);

                    // Clearing and re-adding edits the caller's rootCond. After this call it holds
                    // one component-ID condition in place of the program-ID one, and Conditions[0]
                    // was read as a PIProgramIDCondition only because IsProgramIDOnly accepted the
                    // root.
                    rootCond.Conditions.Clear();

                    //コンポーネントIDセット
                    PIComponentIDCondition tempCondition = new PIComponentIDCondition();
                    tempCondition.Value = tempComponentId;
                    rootCond.Conditions.Add(tempCondition);
                }

                // COMPONENTIDのみが指定されたかチェックを行う
                string targetPartsId = string.Empty;
                // When only a component ID is given, folder resolution below is skipped, and
                // isOnlyPartUse is passed on to the query.
                bool isOnlyPartUse = PIOperatorUtil.IsComponentIDOnly(rootCond, ref targetPartsId);

                // フォルダ非依存検索が有効な場合、「＊」が指定されているものとし、フォルダ名から要素IDを特定しないようにする。
                // パーツ指定では、検索対象パーツIDの取得すらさせないようにガードをかける
                if (!isOnlyPartUse)
                {
                    //対象フォルダパスの取得
                    string targetFolderPath = vSDDPath.GetElementPath(rootCond.TargetFolder);

                    //対象フォルダIDの取得
                    folderId = handlingFolder.FindFolderId(targetFolderPath);

                    // EntityKeyの取得
                    EntityKey targetKey = new EntityKey(folderId, targetFolderPath);

                    // フォルダパスを得る
                    ComBuildFolderPathMapExceptTrash component = new ComBuildFolderPathMapExceptTrash(FuncData);
                    // Yields an ordered map of folder ID to folder path, excluding the trash. It
                    // covers the target folder, plus its subfolders when IncludesSubFolders is
                    // set. The same map later serves as the path cache for rows.
                    keyPathMap = component.BuildFolderPathMapExceptTrash(true, targetKey, rootCond.IncludesSubFolders);
                }
                else
                {
                    // A component-only search starts with an empty map, so every parent path is
                    // looked up from the database as rows arrive.
                    keyPathMap = new OrderedDictionary();
                }

                // 検索対象のフォルダID（や部品ID）のリストを作り、検索する
                List<string> folderIDs = new List<string>();
                // With subfolders, every folder ID in the map becomes a target. A component-only
                // search has an empty map at this point, so it adds no folder IDs.
                if (rootCond.IncludesSubFolders)
                {
                    foreach (System.Collections.DictionaryEntry entryKeyPathPair in keyPathMap)
                    {
                        folderIDs.Add((string)entryKeyPathPair.Key);
                    }
                }
                else
                {
                    // Without subfolders, only the resolved target folder ID is searched, or the
                    // one-space value for a component-only search.
                    folderIDs.Add(folderId);
                }

                // The folder IDs are turned into a list of target strings; each entry is run as
                // its own query below, and all rows land in tempRetEntity.
                List<string> searchTargetIds = DBHandlingUtil.makeIDListStrSeparate(folderIDs);

                foreach (string searchTargetId in searchTargetIds)
                {
                    //PIテーブルの検索結果を取得
                    using (VSDDDataReader vdr = handlingPIOperator.PICPSearch(rootCond, pICPFlg, searchTargetId, isOnlyPartUse))
                    {
                        while (vdr.Read())
                        {

                            //フォルダパスを得る
                            string folderPath = null;

                            // ParentID is the cache key: a cached path is reused, otherwise the
                            // path is resolved once and stored for later rows of any target.
                            string parentId = vdr.GetString("ParentID");
                            if (keyPathMap.Contains(parentId))
                            {
                                folderPath = (string)keyPathMap[parentId];
                            }
                            else
                            {
                                // An ID ending in f or F is resolved as a folder path; any other
                                // ID is resolved as the path of the enclosing component.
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
                            // For example, server SRV, folder path A\B, Name part and Type ccd
                            // give \\SRV\Components\A\B\part.ccd.
                            string fullPath = @"\\" + FuncData.CalledServerName + @"\Components\" + folderPath + @"\" + fileName + @"."
                                            + extension;

                            //ComponentIDを取得
                            string componentId = vdr.GetString("ComponentID");
                            string programId = null;
                            string compDocId = null;
                            string progDocId = null;
                            string componentAdditionalId = null;

                            //カラム情報から、ProgramIDと、ComponentID + CompDocID + ProgDocIDを格納
                            try
                            {
                                // Each of these three reads is guarded on its own. A failure on
                                // one column turns only that field into an empty string and leaves
                                // the others intact.
                                programId = vdr.GetString("ProgramID");
                            }
                            catch
                            {
                                programId = string.Empty;
                            }
                            try
                            {
                                compDocId = vdr.GetString("CompDocID");
                            }
                            catch
                            {
                                compDocId = string.Empty;
                            }
                            try
                            {
                                progDocId = vdr.GetString("ProgDocID");
                            }
                            catch
                            {
                                progDocId = string.Empty;
                            }
                            // Joined with no separator: for example, ComponentID C1, a failed
                            // CompDocID read and ProgDocID D2 give C1D2.
                            componentAdditionalId = componentId + compDocId + progDocId;

                            // Entries use the Bendv1_2 sort type, and the current reader row is
                            // passed along with the derived values.
                            tempRetEntity.SetToolSetupEntity(fullPath, programId, componentAdditionalId, vdr, CsvToolSetupFoundEntity.SortType.Bendv1_2);
                        }
                    }
                }

                // Reached only after every target's reader has been read and disposed.
                return tempRetEntity.toCSVs();
            }
            finally
            {
                logger.Debug("After PICPSearch();");
            }
        }


        #endregion

    }
}
