/*
 * Registers sheet part references: for the sheet found by folder path and name, it inserts one row
 * per SheetComponentParts. Before any insert, it rejects duplicate (Component, MachineName,
 * Program) triples. It also requires every vSDD part that has a component path to be of type SEM,
 * TUBESEM or TUBEASSY. Unfold and program dates come from the caller when set, otherwise from vSDD
 * tables or from an SDD server. That server is connected only when sddServerName is non-empty.
 * Rows are inserted one at a time, and a failure throws out of the loop after the earlier inserts
 * have run.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Data.SqlTypes;
    using System.Reflection;
    using System.Text;

    using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
    using Fenvilin.VSDD.CommandServer.MDB.Accessor;
    using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
    using Fenvilin.VSDD.CommandServer.Engine;
    using Fenvilin.VSDD.CommandServer.Sdd.SddAccessor;
    using Fenvilin.VSDD.Components;
    using Fenvilin.VSDD.Components.Persistences;
    using Fenvilin.VSDD.Shell;

    using log4net;

    /// <summary>
    /// シート計画書参照機能クラスです。
    /// </summary>
    public class FuncRegisterSheetPartsRef : BaseFunction
    {
        /// <summary>
        /// クラス名取得用のオブジェクトです。
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// SDD制御クラスのインスタンスです。
        /// </summary>
        private ComSddController sddController;
        
        /// <summary>
        /// SDD　ServerのDAVE接続情報クラスのインスタンスです。
        /// </summary>
        private SddDbManager sddDbManager;
        
        /// <summary>
        /// <see cref="FuncRegisterSheetPartsRef"/>クラスの初期化を実行します。
        /// </summary>
        /// <param name="funcData">The function data.</param>
        public FuncRegisterSheetPartsRef(FuncData funcData)
            : base(funcData)
        {
        }
        
        /// <summary>
        /// シート計画書参照機能
        /// シート計画書参照情報最新更新し、再登録
        /// </summary>
        /// <param name="commandContext">外部コマンドコンテキスト。</param>
        /// <param name="sheetName">シート名</param>
        /// <param name="sheetFolderPath">シートのフォルダパス</param>
        /// <param name="sheetComponentPartsList">シート部品情報リスト</param>
        /// <param name="sddServerName">SDD DBサーバ名</param>
        /// <param name="sddSqlUserName">SDD DBユーザー名</param>
        /// <param name="sddSqlPassword">SDD DBユーザーパスワード</param>
        public void RegisterSheetPartsRef(CommandContext commandContext, string sheetName, string sheetFolderPath, List<SheetComponentParts> sheetComponentPartsList, string sddServerName, string sddSqlUserName, string sddSqlPassword)
        {
            // An empty folder path or sheet name raises a bare ArgumentException. A null parts
            // list is not checked here and fails later with NullReferenceException in
            // DuplicateCheck.
            if (string.IsNullOrEmpty(sheetFolderPath) || string.IsNullOrEmpty(sheetName))
            {
                throw new ArgumentException();
            }

            // DB置き場の宣言
            IDbComponent dbManagerComponent = this.FuncData.DBManager.GetServerHandlingComponent();
            IDbSheetPartReference dbManagerSheetPartRef = this.DBManager.GetServerHandlingSheetPartReference();
            IDbProcessInstance dbManagerProcessInstance = this.DBManager.GetServerHandlingProcessInstance();
            IDbSemModelUpdateTime dbSemModelUpdateTime = this.DBManager.GetServerHandlingSemModelUpdateTime();
            IDbToolSetup dbToolSetup = this.DBManager.GetServerHandlingToolSetup();

            // object IDの取得と存在確認
            string objectID = dbManagerComponent.FindComponentId(EntityKey.Empty, sheetFolderPath + @"\" + sheetName, false);
            // The sheet is looked up by folder path, a backslash and sheet name. If it is not
            // found, a bare Exception is thrown before any check or insert.
            if (string.IsNullOrEmpty(objectID))
            {
                throw new Exception();
            }

            // 重複パラメータチェック
            this.DuplicateCheck(sheetComponentPartsList);

            // Without a server name, sddController and sddDbManager stay null. GetSddIgaModfyDate
            // then throws, and GetSddProgramModifyDate returns SqlDateTime.MinValue.
            if (!string.IsNullOrEmpty(sddServerName))
            {
                // This is assigned before ComSddController is built, so it is already on the
                // FuncData the controller receives. It stays assigned after this call.
                this.FuncData.SddDbManager = new SddDbManager(sddServerName, sddSqlUserName, sddSqlPassword);
                this.sddController = new ComSddController(this.FuncData);
                this.sddDbManager = new SddDbManager(sddServerName, sddSqlUserName, sddSqlPassword);
            }

            // データタイプ整合性チェック
            this.DatatypeCheck(sheetComponentPartsList, dbManagerComponent);

            foreach (var sheetComponent in sheetComponentPartsList)
            {
                // A fresh parameter set is built for each part, so no value carries over between
                // rows.
                Dictionary<string, object> param = new Dictionary<string, object>();

                param.Add("@SheetID", objectID);
                
                // 初期値を入れていることを明示するために、全ての項目を登録する。
                param.Add("@ComponentID", DBNull.Value);       
                param.Add("@DataName", DBNull.Value);
                param.Add("@Program", DBNull.Value);
                param.Add("@Quantity", DBNull.Value);
                param.Add("@MergedUnfoldDate", DBNull.Value);
                param.Add("@ProgramUpdateDate", DBNull.Value);
                // MachineName defaults to an empty string rather than DBNull, so a part with no
                // matching machine is stored with an empty name.
                param.Add("@MachineName", string.Empty);
                param.Add("@vSDDFlg", DBNull.Value);
                param.Add("@ServerName", DBNull.Value);


                if (!string.IsNullOrEmpty(sheetComponent.Component))
                {
                    // For vSDD parts the component id is converted with Component.GetRealId, and
                    // SDD ids are stored as given. An empty Component leaves DBNull.
                    if (sheetComponent.IsVsdd == true)
                    {                        
                        param["@ComponentID"] = Component.GetRealId(sheetComponent.Component);
                    }
                    else
                    {
                        param["@ComponentID"] = sheetComponent.Component;
                    }
                }
                
                if (!string.IsNullOrEmpty(sheetComponent.DataName))
                {
                    param["@DataName"] = sheetComponent.DataName;
                }

                if (!string.IsNullOrEmpty(sheetComponent.Program))
                {
                    if (sheetComponent.IsVsdd == true)
                    {                        
                        param["@Program"] = Program.GetRealId(sheetComponent.Program);
                    }
                    else
                    {
                        param["@Program"] = sheetComponent.Program;
                    } 
                }
                else
                {
                    // An empty program is stored as an empty string, not DBNull.
                    param["@Program"] = string.Empty;
                }

                // A zero or negative quantity throws here. Rows already inserted for earlier parts
                // are not removed by this method.
                if (sheetComponent.Quantity > 0)
                {
                    param["@Quantity"] = sheetComponent.Quantity;
                }
                else
                {
                    throw new ArgumentException("Quantity must be not negative value or zero");
                }

                // DateTime.MinValue marks an unfold date that the caller did not supply.
                if (DateTime.MinValue == sheetComponent.UnfoldDate)
                {
                    // For SDD parts the date comes from GetSddIgaModfyDate, which throws when no
                    // SDD server was given or no date was found.
                    if (sheetComponent.IsVsdd == true)
                    {
                        // vSDDの場合
                        DateTime mergedUnfoldTime = dbSemModelUpdateTime.SelectMergedUnfold(Component.GetRealId(sheetComponent.Component));
                        // If SelectMergedUnfold finds no merged time, the component's
                        // LastWriteTime is used instead.
                        if (mergedUnfoldTime != DateTime.MinValue)
                        {
                            param["@MergedUnfoldDate"] = mergedUnfoldTime;
                        }
                        else
                        {
                            Hashtable htParam = new Hashtable();
                            // This lookup uses the component id as supplied, while
                            // SelectMergedUnfold above received the real id.
                            htParam.Add("@componentId", sheetComponent.Component);
                            using (VSDDDataReader reader = dbManagerComponent.LoadComponent(htParam))
                            {
                                // Each row overwrites the last, so the final row's LastWriteTime
                                // is stored as a string. With no rows the value stays DBNull.
                                while (reader.Read())
                                {
                                    /***** Schedule info *****/
                                    param["@MergedUnfoldDate"] = reader.GetString("LastWriteTime");
                                }
                            }
                        }
                    }
                    else
                    {
                        // SDDの場合
                        param["@MergedUnfoldDate"] = this.GetSddIgaModfyDate(sheetComponent.Component);
                    }
                }
                else
                {
                    param["@MergedUnfoldDate"] = sheetComponent.UnfoldDate;
                }

                // 実行データの更新日時取得
                if (!string.IsNullOrEmpty(sheetComponent.Program))
                {
                    // Whenever a program is named, its update time is looked up, and any
                    // ProgramDate from the caller is ignored. ProgramDate is used only when
                    // Program is empty.
                    if (sheetComponent.IsVsdd == true)
                    {
                        // vSDDの場合
                        Hashtable htParamProgram = new Hashtable();
                        htParamProgram.Clear();
                        htParamProgram.Add("@ProgramID", Program.GetRealId(sheetComponent.Program));

                        using (VSDDDataReader reader = dbToolSetup.SelectToolSetupByProgramId(htParamProgram))
                        {
                            while (reader.Read())
                            {
                                // The last row wins. If the program has no tool setup rows, the
                                // value stays DBNull.
                                param["@ProgramUpdateDate"] = reader.GetString(@"UpdateTime");
                            }
                        }                        
                    }
                    else
                    {
                        // SDDの場合
                        param["@ProgramUpdateDate"] = this.GetSddProgramModifyDate(sheetComponent.DataName, sheetComponent.Program);
                    }
                }
                else if (DateTime.MinValue == sheetComponent.ProgramDate)
                {
                    // SqlDateTime.MinValue.Value is the earliest value SQL Server datetime
                    // accepts, and DateTime.MinValue lies outside that range.
                    param["@ProgramUpdateDate"] = SqlDateTime.MinValue.Value;
                }
                else
                {
                    param["@ProgramUpdateDate"] = sheetComponent.ProgramDate;
                }

                if (!string.IsNullOrEmpty(sheetComponent.Program))
                {
                    // For SDD parts the program value itself is stored as the machine name.
                    if (sheetComponent.IsVsdd == true)
                    {
                        // vSDDの場合
                        List<Dictionary<string, string>> machineNameList = new List<Dictionary<string, string>>();
                        // All programs of the part's component are listed. The machine whose
                        // ProgramID equals the part's real program id is chosen; with several
                        // matches the last wins, and with none the empty default stays.
                        using (VSDDDataReader reader = dbManagerProcessInstance.GetProgramList(Component.GetRealId(sheetComponent.Component)))
                        {
                            while (reader.Read())
                            {
                                Dictionary<string, string> machineNameDataStore = new Dictionary<string, string>();
                                machineNameDataStore.Add("MachineName", reader.GetString("MachineName"));
                                machineNameDataStore.Add("ProgramID", reader.GetString("ProgramID"));
                                machineNameList.Add(machineNameDataStore);
                            }

                            foreach (Dictionary<string, string> machineStore in machineNameList)
                            {
                                if (machineStore["ProgramID"] == Program.GetRealId(sheetComponent.Program))
                                {
                                    param["@MachineName"] = machineStore["MachineName"];
                                }
                            }
                        }
                    }
                    else
                    {
                        // SDDの場合
                        param["@MachineName"] = sheetComponent.Program;
                    }
                }

                // vSDD parts are stored with flag 0 and SDD parts with flag 1.
                param["@vSDDFlg"] = sheetComponent.IsVsdd ? 0 : 1;

                if (!string.IsNullOrEmpty(sheetComponent.ServerName))
                {
                    param["@ServerName"] = sheetComponent.ServerName;
                }

                // The insert must report exactly one affected row. Any other count throws, naming
                // the component.
                if (1 != dbManagerSheetPartRef.Insert(param))
                {
                    throw new ApplicationException("insertSheetPartReferenceFromAttribute ERROR componentId:" + sheetComponent.Component);
                }
            }

            return;
        }

        /// <summary>SDDから、修正日時を取得する。</summary>
        /// <param name="partNo">パートナンバー</param>
        /// <returns>最終更新日付</returns>
        private DateTime GetSddIgaModfyDate(string partNo)
        {
            DateTime sddIgaModfyDate = default(DateTime);
            try
            {
                // SDDの指定が無ければ、SDDに形状の無いパーツと同じく取得できない
                string nativeShapeModifyDate = this.sddController == null ? null : this.sddController.LoadIgaModifyDate(partNo);

                // An empty result, from a missing controller or a part with no date, throws. The
                // catch below logs and rethrows it, so the caller receives this
                // ApplicationException.
                if (string.IsNullOrEmpty(nativeShapeModifyDate))
                {
                    throw new ApplicationException("GetSddigaModfyDate ERROR componentId:" + partNo);
                }

                // The text must match yyyy/MM/dd HH:mm:ss exactly. A null provider means the
                // current culture is used, and any other shape throws FormatException, which is
                // logged and rethrown.
                sddIgaModfyDate = DateTime.ParseExact(nativeShapeModifyDate, "yyyy/MM/dd HH:mm:ss", null);
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
                throw;
            }

            return sddIgaModfyDate;
        }
        
        /// <summary>SDDから、実行データ更新日時を取得する。</summary>
        /// <param name="partNo">パートナンバー</param>
        /// <param name="machineName">machine名</param>
        /// <returns>最終更新日付</returns>
        private DateTime GetSddProgramModifyDate(string partNo, string machineName)
        {
            // SqlDateTime.MinValue is returned when no row matches the machine, and also when no
            // SDD server was given.
            DateTime programModifyDate = SqlDateTime.MinValue.Value;
            if (this.sddDbManager == null)
            {
                // SDDの指定が無ければ、SDDに実行データが無いときと同じ
                return programModifyDate;
            }

            try
            {
                using (SqlDataReader reader = this.sddDbManager.GetDbParts().SelectBlankProgram(partNo))
                {
                    while (reader.Read())
                    {
                        // The SDD machine name is trimmed before comparison. The machineName
                        // argument is the caller's Program value, as passed by
                        // RegisterSheetPartsRef. When several rows match, the last one's time is
                        // kept.
                        if (reader["MachineName"] != null && reader["MachineName"].ToString().Trim() == machineName)
                        {
                            programModifyDate = DateTime.ParseExact(reader["UpdateTime"].ToString().Trim(), "yyyy/MM/dd HH:mm:ss", null);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
                // Query and parse errors are logged and rethrown, so the whole registration stops.
                throw;
            }

            log.Debug("programModifyDate: " + programModifyDate.ToString());
            return programModifyDate;
        }

        /// <summary>リストの中身チェック</summary>
        /// <param name="sheetComponentPartsList">シート部品情報のリスト</param>
        private void DuplicateCheck(List<SheetComponentParts> sheetComponentPartsList)
        {
            int i = 0;
            int j = 0;

            // Every pair with i less than j is compared; for three parts that is (0,1), (0,2) and
            // (1,2). The string comparisons are case-sensitive, and two nulls count as equal.
            for (i = 0; i < sheetComponentPartsList.Count; i++)
            {
                SheetComponentParts obj = sheetComponentPartsList[i];
                j = i + 1;

                if (j == sheetComponentPartsList.Count)
                {
                    break;
                }

                for (; j < sheetComponentPartsList.Count; j++)
                {
                    SheetComponentParts objNext = sheetComponentPartsList[j];
                    if (obj.Component == objNext.Component &&
                        obj.MachineName == objNext.MachineName &&
                        obj.Program == objNext.Program)
                    {
                        log.Error("Dupulication Error. Component: " + obj.Component);
                        // The first duplicate found throws, before the SDD setup and any insert.
                        throw new ArgumentException("parameter duplication Error");
                    }
                }
            }
        }

        /// <summary>vSDD部品であること、SEMデータであることの確認。</summary>
        /// <param name="sheetComponentPartsList">シート部品情報のリスト</param>
        /// <param name="dbComponent">Dbコンポーネント</param>
        public void DatatypeCheck(List<SheetComponentParts> sheetComponentPartsList, IDbComponent dbComponent)
        {
            StringBuilder s = new StringBuilder();
            foreach (SheetComponentParts sheetComponentParts in sheetComponentPartsList)
            {
                if (sheetComponentParts.IsVsdd == true)
                {
                    string rid = Component.GetRealId(sheetComponentParts.Component);
                    // Only vSDD parts whose real id resolves to a component path are collected.
                    // Non-vSDD parts and unresolved ids are never type-checked.
                    if (!string.IsNullOrEmpty(rid) && !string.IsNullOrEmpty(dbComponent.FindComponentPath(rid)))
                    {
                        string escapedStr = rid.Replace("'", "''");
                        // Single quotes are doubled and each id is quoted. Example: ids A and B'
                        // build ,'A','B''' which after Substring(1) becomes 'A','B'''.
                        s.Append(",'" + escapedStr + "'");
                    }
                }
            }

            string compIDs;
            if (0 >= s.Length)
            {
                // With no collected ids, the literal text null is passed in place of an id list.
                compIDs = "null";
            }
            else
            {
                compIDs = s.ToString().Substring(1);
            }

            using (VSDDDataReader reader = dbComponent.LoadComponentsById(compIDs))
            {
                List<string> objectIDList = new List<string>();
                while (reader.Read())
                {
                    // Each ObjectID is checked once. Any type other than SEM, TUBESEM or TUBEASSY
                    // throws ArgumentException.
                    if (!objectIDList.Contains(reader.GetString("ObjectID")))
                    {
                        objectIDList.Add(reader.GetString("ObjectID"));
                        string type = reader.GetString("Type");
                        if (type != "SEM" && type != "TUBESEM" && type != "TUBEASSY")
                        {
                            throw new ArgumentException("Anything other than SEM (or TUBESEM, TUBEASSY) is included");
                        }
                    }
                }
            }
        }
    }
}
