/*
 * Finds programs under a target folder that match a process-information search, and returns either
 * a boxed int count or the CSV output of CsvToolSetupFoundEntity. It first resolves the target
 * folder's ID and builds a trash-excluding map from folder ID to path. The searched folder IDs are
 * grouped into joined ID strings by DBHandlingUtil, and each group is queried through the PI
 * operator handler with one disable-processing status. For each matching row, a full path is built
 * from the folder map, which also caches parent paths looked up on demand.
 */
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Components.ProcessInformation;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.Shell.PISearchConditions;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function {
    /**
    * @brief 板取り中プログラム検索機能を提供します。
    */
    public class FuncGetBlankProgram : BaseFunction {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        
        //==================================================================================
        // [EXTERNAL]
        //==================================================================================
        /**
        *  指定条件で板取り中のプログラムを検索する機能インスタンスを生成します。
        * @param funcData 機能情報を格納するDataStore
        */
        public FuncGetBlankProgram(FuncData funcData) : base(funcData) { }
        /**
        * @brief 工程管理の検索条件でプログラムを取得します。
        * 
        * @version 2.2.3.3
        */
        public object GetBlankProgram(CommandContext ctx, PISearchConditionRoot rootCond, int angleType) {
            // The int angle type is cast to BlankSearchAngleType without a range check. With
            // isCountOnly false, the result is the CSV output, and the context is not used.
            return GetBlankProgram(rootCond, (BlankSearchAngleType)angleType, false);
        }

        /**
        * @brief 工程管理の検索条件でプログラムを取得します。
        * @param isCountOnly TRUE:リストカウントのみ行います。<br />
        * FALSE:リストを返却します。
        * @version 2.2.3.3
        */
        public object GetBlankProgram(CommandContext ctx, PISearchConditionRoot rootCond, int angleType, bool isCountOnly) {
            // The same as the overload above, except that the caller picks between a count and the
            // CSV list.
            return GetBlankProgram(rootCond, (BlankSearchAngleType)angleType, isCountOnly);
        }

        private object GetBlankProgram(PISearchConditionRoot rootCond, BlankSearchAngleType angleType, bool isCountOnly) {

            // Logs the raw target folder before it is converted to an element path.
            logger.Info(rootCond.TargetFolder);

            IDbFolder objDBHF = FuncData.DBManager.GetServerHandlingFolder();            
            IDbComponent objDBHC = FuncData.DBManager.GetServerHandlingComponent();
            IDbPIOperator objDBHIO = FuncData.DBManager.GetServerHandlingPIOperator();

            // Only the folder and PI operator handlers are required here. The component handler is
            // used only later, for parent IDs not ending in "f".
            if (objDBHF == null || objDBHIO == null) {
                throw new Exception();
            }

            CsvToolSetupFoundEntity entity = new CsvToolSetupFoundEntity();
            IOrderedDictionary folderPathMap = null;
            string targetFolderId = " ";

            // プログラム番号のみの検索条件の場合
            if (PIOperatorUtil.IsProgramIDOnly (rootCond) == true) {
                // When the condition holds nothing but a program ID, the caller's angle type is
                // overridden with PROGRAM_ID.
                angleType = BlankSearchAngleType.PROGRAM_ID;
            }

            EntityKey key = null;
            // The target folder is converted to an element path, its folder ID is looked up, and
            // both form the key that roots the folder map.
            var path = vSDDPath.GetElementPath(rootCond.TargetFolder);
            targetFolderId = objDBHF.FindFolderId(path);
            key = new EntityKey(targetFolderId, path);

            ComBuildFolderPathMapExceptTrash comBuildFolderPathMapExceptTrash = new ComBuildFolderPathMapExceptTrash(FuncData);
            // The map is built from the target key and includes sub folders only when the
            // condition asks for them. Its keys are folder IDs and its values are folder paths.
            folderPathMap = comBuildFolderPathMapExceptTrash.BuildFolderPathMapExceptTrash(true, key, rootCond.IncludesSubFolders);

            //検索用フォルダ配列
            List<string> srchIDList = new List<string>();
            // With sub folders, every ID in the map is searched. Without them, only the target
            // folder's ID is searched.
            if (rootCond.IncludesSubFolders == true) {
                foreach (DictionaryEntry entry in folderPathMap) {
                    srchIDList.Add((string)entry.Key);
                }
            } else {
                srchIDList.Add(targetFolderId);
            }

            //ver.2.2.3 フォルダID条件をつなげた文字列リストを作成。
            List<string> strFolderIDList = DBHandlingUtil.makeIDListStrSeparate(srchIDList);

            // Ver.2.1.3.1 2014-02-02 MDBの板取中プログラム絞込み申請チェックオフ機能する対応(変更)
            int count = 0;

            // The disable-processing status is loaded once per call and shared by every group
            // query.
            var comDisableProcessing = new Fenvilin.VSDD.CommandServer.Components.MDB.Common.ComDisableProcessing(this.FuncData.ApplicationName);
            Fenvilin.VSDD.CommandServer.Components.MDB.Common.ComDisableProcessing.DisableProcessingStatus disableProcessing = comDisableProcessing.LoadDisableProcessingStatus();
            foreach (var targetFolders in strFolderIDList) {
                using (VSDDDataReader dataReader = objDBHIO.GetBlankProgram(rootCond, targetFolders, angleType, disableProcessing)) {
                    while (dataReader.Read()) {
                        // In count-only mode, every row across all groups is counted and path
                        // building is skipped. For example, groups returning 3 and 4 rows give 7.
                        if (isCountOnly == true) {
                            count++;
                            continue;
                        }
                        String path1 = null;
                        String parentID = dataReader.GetString("ParentID");
                        // The map doubles as a parent-path cache. A parent ID it lacks is resolved
                        // as a folder when it ends in "f" (any case), otherwise as a component,
                        // and then stored so later rows with the same parent skip the lookup.
                        // These additions come after the search ID list is built, so they do not
                        // widen the search.
                        if (folderPathMap.Contains(parentID)) {
                            path1 = (String)folderPathMap[parentID];
                        }
                        else {
                            if (parentID.EndsWith("f", StringComparison.OrdinalIgnoreCase)) {
                                path1 = objDBHF.FindFolderPath(parentID);
                            }
                            else {
                                path1 = objDBHC.FindComponentPath(parentID);
                            }
                            folderPathMap.Add(parentID, path1);
                        }

                        string compName = dataReader.GetString("Name");
                        string compType = dataReader.GetString("Type");

                        // For example, server "srv", parent path "A\B", name "p" and type "x" give
                        // "\\srv\Components\A\B\p.x".
                        var path2 = "\\\\" + FuncData.CalledServerName + "\\Components"
                                    + @"\" + path1 + @"\" + compName + "." + compType;

                        string componentID = dataReader.GetString("ComponentID");

                        string strProgId = null;
                        string strCompDocId = null;
                        string strProgDocId = null;
                        // Each of the three ID columns is read inside its own try. A read that
                        // throws becomes an empty string, so one failing column does not stop the
                        // row.
                        try {
                            strProgId = dataReader.GetString("ProgramID");
                        } catch {
                            strProgId = string.Empty;
                        }
                        try {
                            strCompDocId = dataReader.GetString("CompDocID");
                        } catch {
                            strCompDocId = string.Empty;
                        }
                        try {
                            strProgDocId = dataReader.GetString("ProgDocID");
                        } catch {
                            strProgDocId = string.Empty;
                        }
                        // The entity key joins the component ID, component document ID and program
                        // document ID with no separator. Rows go in with the Bendv1_2 sort type.
                        entity.SetToolSetupEntity(path2, strProgId, componentID + strCompDocId + strProgDocId, dataReader, CsvToolSetupFoundEntity.SortType.Bendv1_2);
                    }
                }
            }
            if (isCountOnly == true) {
                // The count is returned boxed in the object result, so callers must unbox it as
                // int.
                return count;
            }

            // The CSV text is built once, after every group has been read.
            return entity.toCSVs();
        }
    }
}
