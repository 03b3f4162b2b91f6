/*
 * Builds CSV lines for every component below a folder and returns them as strings. The overloads
 * default the tool-setup flag to false, the CSV version to 0 and the mode to 0. The fullest
 * overload resolves the folder key, rejects the recycle folder and seeds a folder-ID-to-path map
 * with the folder itself. It then runs one query whose display target comes from mode. Each row's
 * path is built from that map, and the row is added with a production-designer launch flag.
 * Optional attribute, document, tool, process-instance and SDD fill steps follow before toCSVfs
 * serializes the entity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

using log4net;

using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.Persistences;
using Fenvilin.VSDD.Shell;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// Loads all component.csv.
    /// フォルダパスから、以下のcsvを出力する。
    /// ・指定したフォルダPathからその階層以下すべてのコンポーネント一覧csv
    /// 出力対象の指定により、モデルのみ、ドキュメント情報なし　等、目的に合わせたcsvを出力する。
    /// </summary>
    public class FuncLoadAllComponentsFromFolderCSV : BaseFunction
    {

        #region プロパティ

        #region logger -- ログ(静的フィールド)
        /// <summary>
        /// ログ(静的フィールド)
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #endregion logger -- ログ(静的フィールド)

        #endregion プロパティ

        /// <summary>
        /// Initializes a new instance of the <see cref="FuncLoadAllComponentsFromFolderCSV"/> class.
        /// </summary>
        /// <param name="funcData">The func data.</param>
        public FuncLoadAllComponentsFromFolderCSV(DataStore.FuncData funcData)
            : base(funcData)
        {

        }

        #region IFuncLoadAllComponentsFromFolderCSV メンバ

        /// <summary>
        /// Loads all components from folder CSV.
        /// </summary>
        /// <param name="ctx">The context.</param>
        /// <param name="folderKey">The folder key.</param>
        /// <param name="withAttributes">if set to <c>true</c> [with attributes].</param>
        /// <param name="withDocuments">if set to <c>true</c> [with documents].</param>
        /// <returns>CSVCLRオブジェクト</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public IList<string> LoadAllComponentsFromFolderCSV(CommandContext ctx, IEntityKey folderKey, bool withAttributes, bool withDocuments)
        {
            // Synchronized locks this instance for the whole call; the longer overloads take no
            // lock when called directly. Tool setup defaults to false.
            return this.LoadAllComponentsFromFolderCSV(ctx, folderKey, withAttributes, withDocuments, false);
        }

        /// <summary>
        /// Loads all components from folder CSV.
        /// </summary>
        /// <param name="ctx">The context.</param>
        /// <param name="folderKey">The folder key.</param>
        /// <param name="withAttributes">if set to <c>true</c> [with attributes].</param>
        /// <param name="withDocuments">if set to <c>true</c> [with documents].</param>
        /// <param name="withToolSetupInformation">if set to <c>true</c> [with tool setup information].</param>
        /// <returns>CSVCLRオブジェクト</returns>
        public IList<string> LoadAllComponentsFromFolderCSV(
              CommandContext ctx
            , IEntityKey folderKey
            , bool withAttributes
            , bool withDocuments
            , bool withToolSetupInformation
            )
        {
            // CSV version 0 stays below both version thresholds, so process instances and SDD
            // presence are never filled through this path.
            return this.LoadAllComponentsFromFolderCSV(ctx, folderKey, withAttributes, withDocuments, withToolSetupInformation, 0);
        }

        /// <summary>
        /// Loads all components from folder CSV.
        /// </summary>
        /// <param name="ctx">The context.</param>
        /// <param name="folderKey">The folder key.</param>
        /// <param name="withAttributes">if set to <c>true</c> [with attributes].</param>
        /// <param name="withDocuments">if set to <c>true</c> [with documents].</param>
        /// <param name="withToolSetupInformation">if set to <c>true</c> [with tool setup information].</param>
        /// <returns>
        /// CSV CLR object.
        /// </returns>
        public IList<string> LoadAllComponentsFromFolderCSV(
              CommandContext ctx
            , IEntityKey folderKey
            , bool withAttributes
            , bool withDocuments
            , bool withToolSetupInformation
            , int CsvVersionNo
            )
        {
            // Mode 0 is cast to DXDisplayTarget for the query.
            return this.LoadAllComponentsFromFolderCSV(ctx, folderKey, withAttributes, withDocuments, withToolSetupInformation, CsvVersionNo, 0);
        }

        /// <summary>
        /// Loads all components from folder CSV.
        /// </summary>
        /// <param name="ctx">The context.</param>
        /// <param name="folderKey">The folder key.</param>
        /// <param name="withAttributes">if set to <c>true</c> [with attributes].</param>
        /// <param name="withDocuments">if set to <c>true</c> [with documents].</param>
        /// <param name="withToolSetupInformation">if set to <c>true</c> [with tool setup information].</param>
        /// <param name="CsvVersionNo">The CSV version no.</param>
        /// <param name="mode">The mode.</param>
        /// <returns></returns>
        public IList<string> LoadAllComponentsFromFolderCSV(
              CommandContext ctx
            , IEntityKey folderKey
            , bool withAttributes
            , bool withDocuments
            , bool withToolSetupInformation
            , int CsvVersionNo
            , int mode
            )
        {
            CsvFoundEntity csvFoundEntity = new CsvFoundEntity(this.FuncData, CsvVersionNo);

            // Maps folder and component IDs to paths. It is seeded with the requested folder
            // before the query so rows directly below it resolve, and it is passed by reference to
            // the fill steps.
            IDictionary<string, string> folderId2Path = new Dictionary<string, string>();
            List<string> resultIds = new List<string>();

            // Fetched by name and cast with as, so a handling object of another type ends up null
            // and raises the plain Exception below.
            IDbFolder folderDBModel = this.DBManager.GetServerHandling("Folder") as IDbFolder;
            if (folderDBModel == null)
            {
                // Modelが見つからない。
                throw new Exception();
            }

            #region パス解決
            // The key is completed in place. An empty handle with an empty path means the root
            // folder, and a given path is looked up unless its name is the recycle folder. A given
            // handle is normalized and checked against the recycle and schedule IDs.
            if (folderKey == null)
            {
                // フォルダオブジェクトが存在しないので引数として不正
                throw new ArgumentException(" folderKey Is Null.");
            }
            else if (string.IsNullOrEmpty(folderKey.Handle))
            {
                if (string.IsNullOrEmpty(folderKey.Path))
                {
                    // Root is selected with an empty path, so it needs no database lookup.
                    folderKey.Handle = IdUtil.RootFolderId;
                    folderKey.Path = "";
                }
                else
                {
                    // Only the last path element is compared with TrashFolderPath; any path whose
                    // name equals it is refused with ArgumentException before a lookup.
                    if (vSDDPath.GetName(folderKey.Path) == IdUtil.TrashFolderPath)
                    {
                        folderKey.Handle = IdUtil.TrashFolderID;
                        // 引数で渡したフォルダオブジェクトがゴミ箱の場合
                        throw new ArgumentException(" folderKey Is RECYCLER.");
                    }
                    // pathからidを検索
                    folderKey.Handle = folderDBModel.FindFolderId(folderKey.Path);
                    if (string.IsNullOrEmpty(folderKey.Handle))
                    {
                        // idを検索出来なかった場合
                        throw new NotFoundIdFromPathException(folderKey.ToString(), "folder ID is not found.");
                    }
                }
            }
            else
            {
                // GetRealId normalizes the handle before it is compared with the special IDs, and
                // the normalized value stays in the caller's key.
                folderKey.Handle = Folder.GetRealId(folderKey.Handle);
                if (folderKey.Handle == IdUtil.TrashFolderID)
                {
                    folderKey.Path = IdUtil.TrashFolderPath;
                    // ゴミ箱を指定した場合
                    throw new ArgumentException(" folderKey Is RECYCLER.");
                }
                else if (folderKey.Handle == IdUtil.ScheduleFolderID)
                {
                    // The schedule folder gets its fixed path without a database lookup and,
                    // unlike the recycle folder, is accepted.
                    folderKey.Path = IdUtil.ScheduleFolderPath;
                    // 一時保存フォルダを指定した場合
                }
                else
                {
                    // idからpathを検索
                    folderKey.Path = folderDBModel.FindFolderPath(folderKey.Handle);
                    if (string.IsNullOrEmpty(folderKey.Path))
                    {
                        // pathを検索できなかった場合
                        throw new NotFoundIdFromPathException(folderKey.ToString(), "folder Path is not found.");
                    }
                }
            }

            // Leading backslashes are trimmed, so a stored path written \A\B becomes A\B. Direct
            // children then use this trimmed form as their folder path.
            while (folderKey.Path.StartsWith("\\"))
            {
                folderKey.Path = folderKey.Path.Substring(1);
            }
            #endregion パス解決

            // Dictionary.Add throws ArgumentException on a repeated key. The folder's own ID must
            // therefore not come back as a component ID, and each component ID added below must be
            // unique.
            folderId2Path.Add(folderKey.Handle, folderKey.Path);

            // The query object is also fetched by name and cast with as; a null result raises a
            // plain Exception.
            IDbLoadAllComponentsFromFolderCSV model = this.DBManager.GetServerHandling("LoadAllComponentsFromFolderCSV") as IDbLoadAllComponentsFromFolderCSV;
            if (model == null)
            {
                // Modelが見つからない。
                throw new Exception();
            }

            Hashtable parameters = new Hashtable();
            // The same folder handle is bound under two parameter names used by the query.
            parameters.Add("[@ParentFolderId_a]", folderKey.Handle);
            parameters.Add("[@ParentFolderId_b]", folderKey.Handle);

            // データベースアクセス：フォルダ配下コンポーネント一覧取得 SQL実行
            using (VSDDDataReader resultSet = model.LoadAllComponentsFromFolderCSV(parameters, (DXDisplayTarget)mode))
            {
                #region データベースから取得した結果を辞書に格納

                // Both holders are reused across rows; each is reassigned before use.
                CsvComponent csvComponent = null;
                string actualPath = null;
                while (resultSet.Read())
                {
                    // コンポーネント ID
                    string id = resultSet.GetString("ComponentID");
                    // Rows without a ComponentID are skipped and never enter the ID list, the map
                    // or the entity.
                    if (!(string.IsNullOrEmpty(id)))
                    {
                        resultIds.Add(id);

                        // 親フォルダ ID
                        string parentFolderId = resultSet.GetString("ParentID");

                        // Direct children of the requested folder use its trimmed path. Deeper
                        // rows need their parent's path in the map, so the query must return a
                        // parent before its children; otherwise the indexer throws
                        // KeyNotFoundException.
                        string folderPath = "";
                        // フォルダパス取得
                        if (parentFolderId == folderKey.Handle)
                        {
                            folderPath = folderKey.Path;
                        }
                        else
                        {
                            folderPath = folderId2Path[parentFolderId];
                        }

                        // コンポーネントの名称を元にパスを作成する
                        string componentName = resultSet.GetString("Name");
                        string componentType = resultSet.GetString("Type");
                        string parentComponentName = resultSet.GetString("ParentName");
                        string parentComponentType = resultSet.GetString("ParentType");
                        // When the row names a parent component, the path is rooted at the
                        // requested folder, not at folderPath. For folder path A, parent P of type
                        // SM and component C of type X, Combine receives A, path separator, P,
                        // type separator, SM, then C, type separator, X.
                        if (!string.IsNullOrEmpty(parentComponentName) && !string.IsNullOrEmpty(parentComponentType))
                        {
                            string parentPath = vSDDPath.PathSeparatorChar + parentComponentName + vSDDPath.TypeSeparatorChar + parentComponentType;
                            string childPath = folderKey.Path + parentPath;
                            actualPath = vSDDPath.Combine(childPath, componentName + vSDDPath.TypeSeparatorChar + componentType);
                        }
                        else
                        {
                            actualPath = vSDDPath.Combine(folderPath, componentName + vSDDPath.TypeSeparatorChar + componentType);
                        }


                        // フォルダの親を登録
						folderId2Path.Add(id, actualPath);
						
						// The row added for this ID is returned, so its production-designer launch
						// flag can be computed from the row itself and stored under
						// allowStartForProductionDesigner.
						csvComponent = csvFoundEntity.SetCsvComponent(id, resultSet, actualPath);
						csvComponent["allowStartForProductionDesigner"] = csvFoundEntity.GetAllowProductionDesignerLaunchingStatus(csvComponent);
                    }
                }

                #endregion
            }

            // Fill steps run only when at least one row was read; otherwise the entity is
            // serialized as it stands.
            if (0 < resultIds.Count)
            {
                // 属性情報取得
                if (withAttributes)
                {
                    ComfillComponentWithAttributesCsv comfillComponentWithAttributesCsv = new ComfillComponentWithAttributesCsv(this.FuncData);
                    comfillComponentWithAttributesCsv.fillComponentWithAttributesCsv(csvFoundEntity);
                    // Under withAttributes the attribute step gets only the entity, while the
                    // tube-info step also gets the ID list and the path map by reference.
                    ComfillComponentWithTubeInfoCsv comfillComponentWithTubeInfoCsv = new ComfillComponentWithTubeInfoCsv(this.FuncData);
                    comfillComponentWithTubeInfoCsv.fillComponentWithTubeInfoCsv(csvFoundEntity, resultIds, ref folderId2Path);
                }

                #region 文書情報取得
                if (withDocuments)
                {
                    ComfillComponentWithDocumentsCsv comfillComponentWithDocumentsCsv = new ComfillComponentWithDocumentsCsv(this.FuncData);
                    comfillComponentWithDocumentsCsv.fillComponentWithDocumentsCsv(csvFoundEntity, resultIds, ref folderId2Path);
                }
                #endregion 文書情報取得

                #region ツール情報取得
                if (withToolSetupInformation)
                {
                    ComfillComponentWithMachineNamesCsv comfillComponentWithMachineNamesCsv = new ComfillComponentWithMachineNamesCsv(this.FuncData);
                    comfillComponentWithMachineNamesCsv.fillComponentWithMachineNamesCsv(csvFoundEntity, resultIds, ref folderId2Path);
                }
                #endregion ツール情報取得


                // Process instances need both withAttributes and a CSV version at or above the
                // threshold.
                if (withAttributes && CsvVersionNo >= 20140522)
                {
                    ComfillComponentWithProcessInstancesCsv comfillComponentWithProcessInstancesCsv = new ComfillComponentWithProcessInstancesCsv(this.FuncData);
                    comfillComponentWithProcessInstancesCsv.fillComponentWithProcessInstancesCsv(csvFoundEntity, resultIds, ref folderId2Path);
                }


                #region Sdd情報取得
                // The server setting is loaded on every call. The SDD step needs IsDisplayExistSdd
                // and a higher version threshold.
                vSDDIntegratedSDDServerSetting integratedSDDServerSetting = new vSDDSystem().LoadIntegratedSDDServerSetting();

                if (integratedSDDServerSetting.IsDisplayExistSdd && CsvVersionNo >= 20181201)
                {
                    ComfillComponentExistSddCsv comfillComponentExistSddCsv = new ComfillComponentExistSddCsv();
                    comfillComponentExistSddCsv.fillComponentExistSddCsv(csvFoundEntity, integratedSDDServerSetting);
                }
                #endregion Sdd情報取得

            }

            // CSV形式に変換
            List<string> bufferList = csvFoundEntity.toCSVfs(ref this.LargeData);
            // Serialization, which also takes this.LargeData by reference, must happen before
            // Dispose, since it reads the collected rows.
            csvFoundEntity.Dispose();
            return bufferList;
        }
        #endregion
    }
}
