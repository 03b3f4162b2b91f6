/*
 * Produces per-component CSV text for estimate export from the rows of the
 * PIListForExportEstimateInfo query. Component ids are converted to real ids and turned by
 * DBHandlingUtil.makeIDListStrSeparate into query strings. Each row that starts a new ProgramID
 * run gets a UNC-style path built from the server name, the parent's cached path, and the row's
 * name and type. That row is added to the CsvToolSetupFoundEntity registered under its public
 * component id. Finally, toCSVs converts each requested id's entity into the returned dictionary.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.CompilerServices;

    using Fenvilin.VSDD.CommandServer.MDB.Accessor;
    using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
    using Fenvilin.VSDD.CommandServer.Engine;
    using Fenvilin.VSDD.Shell;
    using Fenvilin.VSDD.Components;

    using System.Collections.Specialized;

    using log4net;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Common;

    /// <summary>
    ///     見積用情報ｘｍｌ出力支援機能クラスです
    /// </summary>
    public class FuncPIListForExportEstimateInfo : BaseFunction
    {
        /// <summary>ロガー</summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        ///     <see cref="FuncPIListForExportEstimateInfo" />クラスの初期化を行います
        /// </summary>
        /// <param name="funcData">The function data.</param>
        public FuncPIListForExportEstimateInfo(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>PI件数取得情報を取得する</summary>
        /// <param name="ctx">コマンドコンテキスト</param>
        /// <param name="componentIDList">部品IDリスト</param>
        /// <returns>PI件数取得</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public Dictionary<string, object> PIListForExportEstimateInfo(CommandContext ctx, IList<string> componentIDList)
        {
            // A null list is rejected before any database work. The result is filled only from the
            // requested ids, so an empty list yields an empty dictionary.
            if (componentIDList == null)
            {
                throw new ArgumentNullException("componentIDList");
            }

            // 結果返却用ハッシュを作成
            Dictionary<string, object> resultDataStore = new Dictionary<string, object>();

            /***** ループ前に処理 *****/
            logger.Debug("Before PIListForExportEstimateInfo;");
            IDbPIOperator dbManagerPiOperator = this.FuncData.DBManager.GetServerHandlingPIOperator();
            IDbFolder dbManagerFolder = this.FuncData.DBManager.GetServerHandlingFolder();
            IDbComponent dbManagerComponent = this.FuncData.DBManager.GetServerHandlingComponent();

            // A missing handler raises a bare Exception, so no partial result is produced.
            if (dbManagerPiOperator == null || dbManagerFolder == null || dbManagerComponent == null)
            {
                throw new System.Exception();
            }

            // Entities are keyed by the ids as given. Component.GetPublicId of each row's
            // ComponentID must match one of these keys, or the indexer below throws.
            Dictionary<string, CsvToolSetupFoundEntity> ccf = new Dictionary<string, CsvToolSetupFoundEntity>();
            IOrderedDictionary pathOfId = new OrderedDictionary();
            List<string> realIDlist = new List<string>();
            foreach (string id in componentIDList)
            {
                // A duplicate input id is converted and queried twice but shares one entity.
                realIDlist.Add(Component.GetRealId(id));
                ccf[id] = new CsvToolSetupFoundEntity();
            }

            List<string> exeDataIDList = DBHandlingUtil.makeIDListStrSeparate(realIDlist);
            string pre_exeDataID = string.Empty;
            // The ProgramID comparison spans all batches. Example: rows P, P, Q give two entries,
            // P and Q, and the second P row is skipped.
            string executeProgramID = string.Empty;
            string calledServerName = this.FuncData.CalledServerName;
            foreach (string exeDataID in exeDataIDList)
            {
                using (VSDDDataReader dbReader = dbManagerPiOperator.PIListForExportEstimateInfo(exeDataID))
                {
                    while (dbReader.Read())
                    {
                        executeProgramID = dbReader.GetString("ProgramID");
                        if (string.Compare(executeProgramID, pre_exeDataID) != 0)
                        {   // 実行データ情報(過去に取得した実行データ情報と同じ場合は処理しない)
                            pre_exeDataID = executeProgramID;
                            

                            // ファイルパスを決定
                            string elementPath = null;
                            string parentID = dbReader.GetString("ParentID");
                            // Cache hit: the parent's path was already resolved earlier in this
                            // call.
                            if (pathOfId.Contains(parentID))
                            {
                                elementPath = (string)pathOfId[parentID];
                            }
                            else
                            {
                                // An id ending in "f", in either case, is resolved as a folder;
                                // any other id is resolved as a component.
                                if (parentID.EndsWith("f", System.StringComparison.OrdinalIgnoreCase))
                                {
                                    elementPath = dbManagerFolder.FindFolderPath(parentID);
                                }
                                else
                                {
                                    elementPath = dbManagerComponent.FindComponentPath(parentID);
                                }

                                // OrderedDictionary.Add throws on a duplicate key, and the
                                // Contains check above prevents that.
                                pathOfId.Add(parentID, elementPath);
                            }

                            // CSV情報を作る
                            string compID = dbReader.GetString("ComponentID");
                            string compName = dbReader.GetString("Name");
                            string compType = dbReader.GetString("Type");

                            // Example: server S, path A\B, name part and type SEM produce
                            // \\S\Components\A\B\part.SEM. A null elementPath drops out of the
                            // concatenation, which leaves a double backslash.
                            string priorFilePath = @"\\" + this.FuncData.CalledServerName + @"\Components\" + elementPath + @"\" + compName + "." + compType;

                            // No thumbnail path is supplied for estimate export.
                            string thumFilePath = string.Empty;

                            string pubCompID = Component.GetPublicId(compID);        // VSDD側の部品IDを使用する。
                            // The reader is handed over while it is positioned on the current row,
                            // together with the sort type Bendv1_2.
                            ccf[pubCompID].SetToolSetupEntity(priorFilePath, executeProgramID, thumFilePath, dbReader, CsvToolSetupFoundEntity.SortType.Bendv1_2);
                        }
                    }
                }
            }

            foreach (var compID in componentIDList)
            {
                // Every requested id has a key, so this check passes for every id, including ids
                // that returned no rows.
                if (ccf.ContainsKey(compID))
                {
                    resultDataStore[compID] = ccf[compID].toCSVs();            // これは自分。(必ず有る)
                }
            }

            /***** return ****/
            return resultDataStore;
        }
    }
}
