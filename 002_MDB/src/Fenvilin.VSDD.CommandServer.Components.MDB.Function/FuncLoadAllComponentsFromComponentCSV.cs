/*
 * Builds CSV lines for a component and, recursively, for each child in its reference info,
 * collecting all rows into one CsvFoundEntity. The public overloads default the tool-setup flag to
 * false and the CSV version to 0. The fullest overload resolves the ID from the path if needed,
 * loads the reference tree and walks it parent first. For each node the internal method completes
 * the key, reads component rows, derives each row's path through a component-ID-to-path map, and
 * runs optional fill steps. The entity becomes a list of strings and is disposed only after the
 * whole walk.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

using log4net;

using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// Loads all component.csv.
    /// </summary>
    public class FuncLoadAllComponentsFromComponentCSV : BaseFunction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FuncLoadAllComponentsFromComponentCSV"/> class.
        /// </summary>
        /// <param name="funcData">The func data.</param>
        public FuncLoadAllComponentsFromComponentCSV(DataStore.FuncData funcData)
            : base(funcData)
        {

        }

        #region ILoadAllComponentsFromComponentCSV メンバ

        /// <summary>
        /// loads all component CSV.
        /// </summary>
        /// <param name="ctx">The CTX.</param>
        /// <param name="componentKey">The component key.</param>
        /// <param name="withAttributes">if set to <c>true</c> [with attributes].</param>
        /// <param name="withDocuments">if set to <c>true</c> [with documents].</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public IList<string> LoadAllComponentsFromComponentCSV(CommandServer.Engine.CommandContext ctx, IEntityKey componentKey, bool withAttributes, bool withDocuments)
        {
            // Synchronized locks this instance for the whole call, including the nested overloads
            // it delegates to. Callers that enter through the other public overloads do not take
            // that lock. The tool-setup flag is passed as false.
            return this.LoadAllComponentsFromComponentCSV(ctx, componentKey, withAttributes, withDocuments, false);
        }

        /// <summary>
        /// loads all component CSV.
        /// </summary>
        /// <param name="ctx">The CTX.</param>
        /// <param name="componentKey">The component key.</param>
        /// <param name="withAttributes">if set to <c>true</c> [with attributes].</param>
        /// <param name="withDocuments">if set to <c>true</c> [with documents].</param>
        /// <param name="withToolSetupInformation">if set to <c>true</c> [with tool setup information].</param>
        /// <returns></returns>
        public IList<string> LoadAllComponentsFromComponentCSV(CommandServer.Engine.CommandContext ctx, IEntityKey componentKey, bool withAttributes, bool withDocuments, bool withToolSetupInformation)
        {
            // A CSV version of 0 is below both version thresholds tested in the internal method,
            // so through this overload the process-instance and SDD fill steps never run.
            return this.LoadAllComponentsFromComponentCSV(ctx, componentKey, withAttributes, withDocuments, withToolSetupInformation, 0);
        }

        /// <summary>
        /// Loads all components from component TSV.
        /// </summary>
        /// <param name="ctx">The CTX.</param>
        /// <param name="componentKey">The component key.</param>
        /// <param name="withAttributes">if set to <c>true</c> [with attributes].</param>
        /// <param name="withDocuments">if set to <c>true</c> [with documents].</param>
        /// <param name="withToolSetupInformation">if set to <c>true</c> [with tool setup information].</param>
        /// <param name="CsvVersionNo">The CSV version no.</param>
        /// <returns>
        /// CSV CLR object.
        /// </returns>
        public IList<string> LoadAllComponentsFromComponentCSV(CommandServer.Engine.CommandContext ctx, IEntityKey componentKey, bool withAttributes, bool withDocuments, bool withToolSetupInformation, int CsvVersionNo)
        {
            // An empty handle falls back to a path lookup; the key object itself is not updated
            // here, only the local componentId.
            string componentId = componentKey.Handle;
            if (string.IsNullOrEmpty(componentId))
            {
                componentId = this.FuncData.DBManager.GetServerHandlingComponent().FindComponentId(EntityKey.Empty, componentKey.Path, true);
            }
            // The entity is created before the ID check. When no ID can be found, the walk is
            // skipped and the result comes from an entity to which nothing was added.
            CsvFoundEntity csvFoundEntity = new CsvFoundEntity(this.FuncData, CsvVersionNo);
            if (!(string.IsNullOrEmpty(componentId)))
            {
                // The reference info is the root of the tree walked below. The root call passes a
                // null parent key and a null number, so its rows carry no parent handle.
                vSDDComponentReferenceInfo info = this.GetReference(componentId);
                this.LoadAllComponentsFromComponentCSV(ctx, componentKey, withAttributes, withDocuments, withToolSetupInformation, CsvVersionNo, info, csvFoundEntity, null, null);
            }

            // Conversion must happen before Dispose, since the list is built from the rows the
            // entity collected.
            IList<string> componentCSVList = csvFoundEntity.toCSVList();
            csvFoundEntity.Dispose();
            return componentCSVList;
        }

        /// <summary>
        /// Loads all components from component TSV.
        /// </summary>
        /// <param name="ctx">The CTX.</param>
        /// <param name="componentKey">The component key.</param>
        /// <param name="withAttributes">if set to <c>true</c> [with attributes].</param>
        /// <param name="withDocuments">if set to <c>true</c> [with documents].</param>
        /// <param name="withToolSetupInformation">if set to <c>true</c> [with tool setup information].</param>
        /// <param name="CsvVersionNo">The CSV version no.</param>
        /// <param name="info">The component reference info.</param>
        /// <param name="csvFoundEntity">The CSV entity.</param>
        /// <param name="parentPartsKey">The parent parts key.</param>
        /// <param name="number">The number.</param>
        private void LoadAllComponentsFromComponentCSV(CommandServer.Engine.CommandContext ctx, IEntityKey componentKey, bool withAttributes, bool withDocuments, bool withToolSetupInformation, int CsvVersionNo, vSDDComponentReferenceInfo info, CsvFoundEntity csvFoundEntity, IEntityKey parentPartsKey, int? number)
        {
            // Only a node with no child list queries its format version; a node with children
            // keeps the bmf default for its own rows.
            ComponentFormatVersion formatVersion = ComponentFormatVersion.bmf;
            if (info.ChildComponents == null)
            {
                FuncGetFormatVersion funcGetFormatVersion = new FuncGetFormatVersion(this.FuncData);
                formatVersion = funcGetFormatVersion.GetFormatVersion(componentKey);
            }

            // This node's own rows are added to the entity before any child is visited, so a
            // parent's rows are added ahead of its descendants' rows.
            this.LoadAllComponentsFromComponentCSVInternal(ctx, componentKey, withAttributes, withDocuments, withToolSetupInformation, CsvVersionNo, csvFoundEntity, parentPartsKey, formatVersion, number);

            // 子部品
            if (info.ChildComponents != null)
            {
                // The parent key for every child uses this node's info Id, normalized by
                // GetRealId, together with its info Path. Each child's rows receive that key's
                // Handle as their parent handle.
                IEntityKey childComponentKey = new EntityKey(Component.GetRealId(info.Id), info.Path);

                foreach (vSDDComponentReferenceInfo rec in info.ChildComponents)
                {
                    // Each child is visited with its own reference record, so that record's
                    // ChildComponents drive the next level. rec.Number is passed through as the
                    // number argument for SetCsvComponent.
                    IEntityKey partsKey = new EntityKey(Component.GetRealId(rec.Id), rec.Path);
                    this.LoadAllComponentsFromComponentCSV(ctx, partsKey, withAttributes, withDocuments, withToolSetupInformation, CsvVersionNo, rec, csvFoundEntity, childComponentKey, rec.Number);
                }
            }
        }

        /// <summary>
        /// Loads all components from component TSV.
        /// </summary>
        /// <param name="ctx">The CTX.</param>
        /// <param name="componentKey">The component key.</param>
        /// <param name="withAttributes">if set to <c>true</c> [with attributes].</param>
        /// <param name="withDocuments">if set to <c>true</c> [with documents].</param>
        /// <param name="withToolSetupInformation">if set to <c>true</c> [with tool setup information].</param>
        /// <param name="CsvVersionNo">The CSV version no.</param>
        /// <param name="csvFoundEntity">The CSV entity.</param>
        /// <param name="parentPartsKey">The parent parts key.</param>
        /// <param name="formatVersion">The format version.</param>
        /// <param name="number">The number.</param>
        private void LoadAllComponentsFromComponentCSVInternal(CommandServer.Engine.CommandContext ctx, IEntityKey componentKey, bool withAttributes, bool withDocuments, bool withToolSetupInformation, int CsvVersionNo, CsvFoundEntity csvFoundEntity, IEntityKey parentPartsKey, ComponentFormatVersion formatVersion, int? number)
        {
            // 【ログ】開始
            logger.Debug("Before LoadAllComponentsFromComponentCSV();");

            // The same model answers the ID-to-path lookup and the row query below.
            IDbComponent model = this.FuncData.DBManager.GetServerHandlingComponent();
            if (model == null)
            {
                // Modelが見つからない。
                throw new Exception();
            }

            // Maps each returned component ID to its computed path, so rows deeper in the
            // hierarchy can find their parent's path. The map is also handed by reference to the
            // fill steps.
            IDictionary<string, string> folderId2Path = new Dictionary<string, string>();
            // Holds the IDs of rows with a non-empty ComponentID, in read order; an empty list
            // skips every fill step.
            List<string> resultIds = new List<string>();

            #region パス解決

            // The key needs at least a handle or a path. The branches below fill in whichever is
            // missing and write it back into the caller's key object.
            if (componentKey == null
                || (string.IsNullOrEmpty(componentKey.Handle) && string.IsNullOrEmpty(componentKey.Path)))
            {
                // ファイルIDもパスもNULL又は空文字。処理できないので引数の不正。
                throw new ArgumentException("componentKey Is Null.");
            }
            else
            {
                if (string.IsNullOrEmpty(componentKey.Handle))
                {
                    IDbComponent mdl = this.FuncData.DBManager.GetServerHandlingComponent();

                    // The handle is resolved from the path with an empty starting key; a miss
                    // raises NotFoundIdFromPathException carrying the key's text.
                    componentKey.Handle = mdl.FindComponentId(EntityKey.Empty, componentKey.Path, true);
                    if (string.IsNullOrEmpty(componentKey.Handle))
                    {
                        // IDを取得できない。
                        throw new NotFoundIdFromPathException(componentKey.ToString(), "component Path is not found.");
                    }
                }

                if (string.IsNullOrEmpty(componentKey.Path))
                {
                    // Only in this branch is the handle normalized by GetRealId before the path
                    // lookup, and the normalized value replaces the caller's handle.
                    componentKey.Handle = Component.GetRealId(componentKey.Handle);
                    componentKey.Path = model.FindComponentPath(componentKey.Handle);
                    if (string.IsNullOrEmpty(componentKey.Path))
                    {
                        // パスを取得できない。
                        throw new NotFoundIdFromPathException(componentKey.ToString(), "component ID is not found.");
                    }
                }
            }

            // Leading backslashes are removed one at a time, so a path written \A\B becomes A\B.
            // The hop-0 parent path below is derived from this trimmed form.
            while (componentKey.Path.StartsWith("\\"))
            {
                componentKey.Path = componentKey.Path.Substring(1);
            }

            #endregion パス解決

            // パラメタ作成
            Hashtable parameters = new Hashtable();
            // コンポーネントID
            parameters.Add("@componentId", componentKey.Handle);

            // 処理無効状態を取得
            ComDisableProcessing comDisableProcessing = new ComDisableProcessing(this.FuncData.ApplicationName);
            // The disable-processing status is loaded for every node, using this application name,
            // and passed to the query alongside the component ID.
            ComDisableProcessing.DisableProcessingStatus status = comDisableProcessing.LoadDisableProcessingStatus();

            // データベースアクセス：モデルのみ一覧取得 SQL実行
            using (VSDDDataReader reader = model.LoadAllComponentsFromComponentCSV(parameters
                                                                                 , status
                                                                                 ))
            {
                #region データベースから取得した結果を辞書に格納

                // Holds the last computed path across iterations; each row overwrites it before
                // use.
                string actualPath = null;
                while (reader.Read())
                {
                    // コンポーネント ID
                    string componentId = reader.GetString("ComponentID");
                    // 親フォルダ ID
                    string parentFolderId = reader.GetString("ParentID");

                    // Rows without a ComponentID are skipped entirely: they never reach the ID
                    // list, the path map or the entity.
                    if (!(string.IsNullOrEmpty(componentId)))
                    {
                        resultIds.Add(componentId);

                        // 階層情報
                        short hop = reader.GetInt16("Hop");

                        // A Hop of 0 marks the starting row, whose folder comes from
                        // componentKey.Path. It uses GetParentPath when ParentID is non-empty and
                        // ends with c, otherwise GetParentFolderPath. Any other hop reads its
                        // parent's path from the map, so the query must return a parent before its
                        // children; an unseen ParentID throws KeyNotFoundException from the
                        // indexer.
                        string folderPath = "";
                        // 起点のパスを作成
                        if (hop == 0)
                        {
                            // 親フォルダIDが空でないかつ、部品の場合
                            if ((!string.IsNullOrEmpty(parentFolderId)) && parentFolderId.EndsWith("c"))
                            {
                                // そのオブジェクトの親フォルダを渡す
                                folderPath = vSDDPath.GetParentPath(componentKey.Path);
                            }
                            else
                            {
                                // そのオブジェクトの親フォルダを渡す
                                folderPath = vSDDPath.GetParentFolderPath(componentKey.Path);
                            }
                        }
                        else
                        {
                            // フォルダパス取得
                            folderPath = folderId2Path[parentFolderId];
                        }

                        // コンポーネントの名称を元にパスを作成する
                        string componentName = reader.GetString("Name");
                        string componentType = reader.GetString("Type");
                        // The path is the folder path joined with Name, the type separator and
                        // Type. For folder A\B, name P1 and type SM, Combine receives A\B and P1,
                        // separator, SM.
                        actualPath = vSDDPath.Combine(folderPath, componentName + vSDDPath.TypeSeparatorChar + componentType);

                        // フォルダの親を登録
                        folderId2Path[componentId] = actualPath;


                        // Rows of the root node get a null parent handle; rows of a child node get
                        // the handle of the key built from its parent's reference info.
                        string componentParentHandle = null;
                        if (parentPartsKey != null)
                        {
                            componentParentHandle = parentPartsKey.Handle;
                        }

                        // このコンポーネントをCSVデータとして入れる
                        csvFoundEntity.SetCsvComponent(componentId, reader, actualPath, componentParentHandle, formatVersion, number);
                    }
                }

                #endregion
            }

            // Each node of the walk runs these steps separately and only when it read at least one
            // row, passing this node's IDs and path map to the steps that take them.
            if (0 < resultIds.Count)
            {
                // 属性情報取得
                if (withAttributes)
                {
                    // Attributes and tube info are both filled under withAttributes. The attribute
                    // step receives only the entity, while the tube-info step also gets the IDs
                    // and the path map by reference.
                    ComfillComponentWithAttributesCsv comfillComponentWithAttributesCsv = new ComfillComponentWithAttributesCsv(this.FuncData);
                    comfillComponentWithAttributesCsv.fillComponentWithAttributesCsv(csvFoundEntity);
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
                // threshold; the 0 passed by the shorter overloads never meets it.
                if (withAttributes && CsvVersionNo >= 20140522)
                {
                    ComfillComponentWithProcessInstancesCsv comfillComponentWithProcessInstancesCsv = new ComfillComponentWithProcessInstancesCsv(this.FuncData);
                    comfillComponentWithProcessInstancesCsv.fillComponentWithProcessInstancesCsv(csvFoundEntity, resultIds, ref folderId2Path);
                }

                #region Sdd情報取得

                // The integrated SDD server setting is loaded afresh for every node that returned
                // rows.
                vSDDIntegratedSDDServerSetting integratedSDDServerSetting = new vSDDSystem().LoadIntegratedSDDServerSetting();

                // The SDD step depends on IsDisplayExistSdd and on its own, higher version
                // threshold. It is the only fill step here not constructed with FuncData.
                if (integratedSDDServerSetting.IsDisplayExistSdd && CsvVersionNo >= 20181201)
                {
                    ComfillComponentExistSddCsv comfillComponentExistSddCsv = new ComfillComponentExistSddCsv();
                    comfillComponentExistSddCsv.fillComponentExistSddCsv(csvFoundEntity, integratedSDDServerSetting);
                }

                #endregion Sdd情報取得

            }

            // 【ログ】終了
            logger.Debug("After LoadAllComponentsFromComponentCSV();");
        }

        /// <summary>
        /// コンポーネントの参照取得
        /// </summary>
        /// <param name="componentId">コンポーネントID</param>
        /// <returns>参照情報</returns>
        private vSDDComponentReferenceInfo GetReference(string componentId)
        {
            // The returned record's ChildComponents drives the recursion. A null list means a leaf
            // that queries its format version; otherwise each entry becomes a child call.
            FuncLoadComponentReference funcLoadComponentReference = new FuncLoadComponentReference(this.FuncData);
            return funcLoadComponentReference.LoadComponentReference(null, componentId, null, false);
        }

        #endregion

        #region プロパティ

        #region logger -- ログ(静的フィールド)
        /// <summary>
        /// ログ(静的フィールド)
        /// </summary>
        private static readonly ILog logger = 
            LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #endregion logger -- ログ(静的フィールド)

        #endregion プロパティ

    }
}
