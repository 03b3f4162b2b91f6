/*
 * Determines whether merged unfold drawings in this system differ from their counterparts on a
 * linked SDD server, and returns details for those that do. Both public overloads first connect to
 * an SDD server, taken from the arguments or from system settings, and put a status string "1" or
 * "0" at index 0 of the result. They then build one ComIntegratedDb to run the modify-date
 * comparisons. For each component the comparison reports, addReturnList appends a dictionary of
 * SDD part information, IDs, folder, dates and the caller's key. The list overload can also follow
 * a part to a newer revision within a time window set at construction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using log4net;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Sdd.SddAccessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Explorer;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// 形状が変わったかどうか確認する
    /// </summary>
    public class FuncIsUnfoldChange : BaseFunction
    {
        /// <summary>
        /// 前回更新日時・今回更新日時の時間差がこの秒数以内なら、同じタイミングで登録されたVSDDとみなす。
        /// </summary>
        private double _sameTimeSeconds = 60d;

        /// <summary>
        /// 日付変換フォーマット定義
        /// </summary>
        private DateTimeFormatInfo dtfi = new DateTimeFormatInfo();

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="funcData"></param>
        public FuncIsUnfoldChange(FuncData funcData)
            : base(funcData)
        {
            // The window defaults to 60 seconds. A configured value replaces it only if it parses
            // as a whole number: "30" gives 30, while "abc" or "1.5" leave 60.
            if (ComIntegratedDb.DifferenceSecondConfig != null)
            {
                int differenceSecond = 0;
                if (int.TryParse(ComIntegratedDb.DifferenceSecondConfig, out differenceSecond))
                {
                    _sameTimeSeconds = differenceSecond;
                }
            }
        }
        #endregion

        #region public List<object> IsUnfoldChange(CommandContext commandContext, string componentId, bool isCurrentMethodPattern,
        //                                           string sddServerName = "", string sddUserName = "", string sddPassword = "")
        /// <summary>
        /// 展開図が変わったかどうか確認する
        /// </summary>
        /// <param name="commandContext">起動コンテキスト</param>
        /// <param name="componentId">コンポーネントID</param>
        /// <param name="isCurrentMethodPattern">true:旧パターン(シート長さ自動調整を無視して比較),false:新パターン(シート長さ自動調整を考慮)</param>
        /// <param name="sddServerName">SDDサーバ名</param>
        /// <param name="sddUserName">SDDユーザ</param>
        /// <param name="sddPassword">SDDパスワード</param>
        /// <returns>結果リスト(結果[0:1]+連携SDDの形状が変わったかどうか)
        ///          String.Emptyは形状が変わらない。
        ///          1:形状が変わる</returns>
        public List<object> IsUnfoldChange(CommandContext commandContext, string componentId, bool isCurrentMethodPattern,
                                        string sddServerName = "", string sddUserName = "", string sddPassword = "")
        {
            log.Info("START");

            List<object> resultList = new List<object>();

            // A null or empty ID returns ["0"] without any connection attempt.
            if (string.IsNullOrEmpty(componentId))
            {
                resultList.Add("0");
                return resultList;
            }

            // 3.11.3 引数で連携先のSDDが指定されていた場合
            ComSddController sdd = connectIntegratedSdd(sddServerName, sddUserName, sddPassword);
            // connectIntegratedSdd returns null both when no server is configured and when
            // connecting fails. Only an explicitly named server turns that into "0"; with no name
            // given, the call continues with status "1" and a null controller.
            if (sdd == null && !string.IsNullOrEmpty(sddServerName))
            {
                resultList.Add("0");
                return resultList;
            }
            // The status precedes any dictionary added by addReturnList, so results begin at index
            // 1.
            resultList.Add("1");

            // 3.11.7 連携SDD/VSDDの変更チェック
            ComIntegratedDb oComIntegratedDb = new ComIntegratedDb(this.FuncData, sdd);

            //機能概要書における"VSDD文書未変更"または"刃先シミュレーションが未実行"の判断を行う。
            string latestComponentId = string.Empty;
            // The last argument is false here; it is true only in the SDD-service branch of the
            // list overload.
            latestComponentId = oComIntegratedDb.compareDocumentModifyDate(componentId, ComIntegratedDb.SddDocumentType.Iga, ComIntegratedDb.VsddDocumentType.MergedUnfold, false);

            // The key recorded with the result is the component ID that was passed in.
            addReturnList(latestComponentId, oComIntegratedDb, sdd, sddServerName, componentId, resultList);

            return resultList;
        }
        #endregion

        #region public List<object> IsUnfoldChange(CommandContext commandContext, List<string> fullPathList, bool isVsddLatest,
        //                                           bool isCurrentMethodPattern, string sddServerName = "", string sddUserName = "", string sddPassword = "")
        /// <summary>
        /// 展開図が変わったかどうか確認する
        /// </summary>
        /// <param name="commandContext">起動コンテキスト</param>
        /// <param name="fullPathList">エレメントのフルパスのリスト</param>
        /// <param name="isVsddLatest">true:最新のVSDD情報を取得(ver4.1予定),false:元情報のままのVSDD情報を取得</param>
        /// <param name="isCurrentMethodPattern">true:旧パターン(シート長さ自動調整を無視して比較),false:新パターン(シート長さ自動調整を考慮)</param>
        /// <param name="sddServerName">SDDサーバ名</param>
        /// <param name="sddUserName">SDDユーザ</param>
        /// <param name="sddPassword">SDDパスワード</param>
        /// <returns>結果リスト(結果[0:1]+連携SDDの形状が変わったかどうか)
        ///          String.Emptyは形状が変わらない。
        ///          1:形状が変わる</returns>
        public List<object> IsUnfoldChange(CommandContext commandContext, List<string> fullPathList, bool isVsddLatest,
                                        bool isCurrentMethodPattern, string sddServerName = "", string sddUserName = "", string sddPassword = "")
        {
            log.Info("START");
            
            List<Object> resultList = new List<object>();

            // An empty path list returns ["0"] without connecting.
            if (fullPathList.Count == 0)
            {
                resultList.Add("0");
                return resultList;//引数のfullPathが無いときは処理を行わずエラーを返す
            }

            // 連携SDDの引数を使用して連携先のSDDに接続
            ComSddController sdd = LoadSddController(sddServerName, sddUserName, sddPassword, resultList);
            // LoadSddController has just added the status as the first element. Index 0 holds "0"
            // only when a named server could not be reached.
            if (string.Compare(resultList[0].ToString(), "0") == 0)
            {
                log.Error("Faoled to load 'ComSddController'.");
                return resultList;
            }

            FuncLoadComponent fLoadComponent = new FuncLoadComponent(this.FuncData);

            // 連携SDD/VSDDの変更チェック
            ComIntegratedDb oComIntegratedDb = new ComIntegratedDb(this.FuncData, sdd);

            // 検索最新化クラスを使用して最新のidを取得するクラスに参照を渡す。
            IDbSearchLatestPart dbSearchLatestPart = this.DBManager.GetServerHandlingSearchLatestPart();
            IDbComponent componentDbMng = this.DBManager.GetServerHandlingComponent();
            // Supplies HasMergdUnfold for the type filter in the non-SDD branch.
            IDbProcessInstance processInstanceDb = DBManager.GetServerHandlingProcessInstance();

            //各ファイル毎に
            if (this.isSddFullPath(fullPathList[0]))
            {
                //ListのFlatLayoutのSDDサービスを最後から消去していならこらループは無い。
                foreach (string oneFullPath in fullPathList)
                {
                    // The branch was chosen from the first path alone, so every entry here is
                    // handled as an SDD-service path.
                    string latestComponentId = string.Empty;
                    //最新化の処理をここ行うと他の処理と同じなので、ここでは最新化の処理を行わない。ver4.0eより。

                    string elementComponentId = loadVsddLatestMergedUnfold(dbSearchLatestPart, vSDDPath.GetElementTitle(oneFullPath));                
                
                    // The lookup uses the element title alone and takes the first row of
                    // SelectLatestMergedUnfold. A path with no matching merged unfold is logged
                    // and skipped.
                    if (string.IsNullOrEmpty(elementComponentId))
                    {
                        log.Info(string.Format("Part is not exist:{0}", oneFullPath));
                        continue;
                    }
                    //各要素の最新化完了を渡して、保存、連携SDDへの確認を行う
                    string seachLatestComponentId = oComIntegratedDb.compareDocumentModifyDate(elementComponentId, ComIntegratedDb.SddDocumentType.Iga, ComIntegratedDb.VsddDocumentType.MergedUnfold, true);
                    // The full path is used as the key, so the caller can match each dictionary
                    // back to its request.
                    addReturnList(seachLatestComponentId, oComIntegratedDb, sdd, sddServerName, oneFullPath, resultList);
                }
                return resultList;
            }
            else
            {
                //先行処理で最新化していない場合。
                //ListのSDD以外のサービスを最後から消去していならこらループは無い。
                foreach (string oneFullPath in fullPathList)
                {
                    // When the first path is not an SDD-service path, every entry is handled here,
                    // including any later SDD paths.
                    IDictionary<string, object> elementComponent;
                    string componentId;
                    string componentId1;
                    string latestComponentId;
                    try
                    {
                        // パーツIDの取得を行う
                        IEntityKey key = new EntityKey(string.Empty, vSDDPath.GetElementPath(oneFullPath));
                        // The part is loaded by element path. A null result and
                        // NotFoundIdFromPathException both mean the part does not exist, and the
                        // path is skipped.
                        elementComponent = fLoadComponent.LoadComponent(null, key);
                        if (elementComponent == null)
                        {
                            log.Info(string.Format("Part is not exist:{0}", oneFullPath));
                            continue;
                        }
                    }
                    catch (NotFoundIdFromPathException)
                    {
                        log.Info(string.Format("Part is not exist:{0}", oneFullPath));
                        continue;
                    }

                    // componentId keeps the part as found. componentId1 is the ID actually
                    // compared, and it may move to a newer revision below.
                    componentId = (string)elementComponent["ComponentID"];
                    componentId1 = componentId;
                    latestComponentId = string.Empty;
                    // Only parts of type "MOL" (case-insensitive), or parts with a merged unfold
                    // recorded in process instances, go on to comparison. All others are skipped
                    // without logging.
                    if (!((string.Compare((string)elementComponent["Type"], "MOL", true) == 0)
                           || processInstanceDb.HasMergdUnfold(componentId)))
                    {
                        continue;
                    }
                    
                    // SelectLatestUnfoldChange receives the title, the type, the original ID and
                    // the _sameTimeSeconds window. Its first row, if there is one, names the
                    // latest component.
                    if (isVsddLatest)
                    {
                        // 検索最新化クラスを使用して最新のidを取得し、更新日付を検索する・処理もはっている
                        string elementTitle = vSDDPath.GetElementTitle(oneFullPath);
                        string elementType = vSDDPath.GetElementType(oneFullPath);

                        latestComponentId = loadVsddLatestMergedUnfold(dbSearchLatestPart, elementTitle, elementType, componentId, _sameTimeSeconds);

                        if (!string.IsNullOrEmpty(latestComponentId))
                        {
                            // The latest ID replaces the compared one only when it differs,
                            // ignoring case.
                            if (string.Compare(componentId, latestComponentId, true) != 0)
                            {
                                componentId1 = latestComponentId;
                            }
                        }
                    }

                    //各要素の最新化完了を渡して、保存、連携SDDへの確認を行う
                    string sddKeyComponentId = oComIntegratedDb.compareDocumentModifyDate(componentId1, ComIntegratedDb.SddDocumentType.Iga, ComIntegratedDb.VsddDocumentType.MergedUnfold, false);
                    // If the comparison reports nothing but a newer revision was found, that
                    // revision is reported anyway. For example, if the part is X, the search finds
                    // Y and the comparison on Y returns empty, then Y is passed on as the changed
                    // component.
                    if (string.IsNullOrEmpty(sddKeyComponentId) && (string.Compare(componentId1, componentId, true) != 0))
                    {
                        sddKeyComponentId = componentId1;
                    }
                    // The full path again serves as the key for this element's dictionary.
                    addReturnList(sddKeyComponentId, oComIntegratedDb, sdd, sddServerName, oneFullPath, resultList);
                }
                return resultList;
            }
        }
        #endregion

        #region private函数
        #region private string loadVsddLatestMergedUnfold(IDbSearchLatestPart dbSearchLatestPart, ...)
        /// <summary>
        /// ver4.0拡張。検索最新化を統合した展開図の最新化情報を取り出す。
        /// </summary>
        /// <param name="dbSearchLatestPart">最新化用のクラス。</param>
        /// <param name="elementTitle">削除前の展開図名</param>
        /// <returns>検索して行き着いた展開図のComponentId</returns>
        private string loadVsddLatestMergedUnfold(IDbSearchLatestPart dbSearchLatestPart, string elementTitle)
        {
            // Returns the ComponentID of the first row only, or an empty string when the query
            // returns no rows. The loop exits after one read.
            string nowComponentId = string.Empty;
            using (VSDDDataReader reader = dbSearchLatestPart.SelectLatestMergedUnfold(elementTitle))
            {
                while (reader.Read())
                {
                    nowComponentId = reader.GetString("ComponentID");
                    break;
                }
            }
            return nowComponentId;
        }
        /// <summary>
        /// ver4.1拡張。削除前の派生コンポーネントの最新化を行う
        /// </summary>
        /// <param name="dbSearchLatestPart">最新化用のクラス。</param>
        /// <param name="elementTitle">削除前の展開図名</param>
        /// <returns>検索して行き着いた展開図のComponentId</returns>
        private string loadVsddLatestMergedUnfold(IDbSearchLatestPart dbSearchLatestPart, string elementTitle, string elementType, string baseComponentId, double second)
        {
            string nowComponentId = string.Empty;
            // Follows the same first-row rule as the other overload, using the base component,
            // title, type and time window as search inputs.
            using (VSDDDataReader reader = dbSearchLatestPart.SelectLatestUnfoldChange(baseComponentId, elementTitle, elementType, second))
            {
                while (reader.Read())
                {
                    nowComponentId = reader.GetString("ComponentID");
                    break;
                }
            }
            return nowComponentId;
        }
        #endregion

        /// <summary>
        /// Unlike connectIntegratedSdd, an empty server name here adds "1" and returns null without
        /// falling back to system settings, so no SDD data is gathered later. A named server adds
        /// "0" when connecting yields null and "1" otherwise. The caller passes a fresh list and
        /// reads index 0 afterwards.
        /// </summary>
        internal ComSddController LoadSddController(string sddServerName, string sddUserName, string sddPassword, List<object> resultList)
        {
            ComSddController sdd = null;
            // 3.10.2 引数で連携先のSDDが指定されていない場合
            if (string.IsNullOrEmpty(sddServerName))
            {
                resultList.Add("1");
            }
            // 3.10.3 引数で連携先のSDDが指定されていた場合
            else
            {
                // SDD接続クラスへの参照を取得する
                sdd = connectIntegratedSdd(sddServerName, sddUserName, sddPassword);
                if (sdd == null)
                {
                    resultList.Add("0");
                }
                else
                {
                    resultList.Add("1");
                }
            }
            return sdd;
        }

        #region private ComSddController connectIntegratedSdd(string sddServerName, string sddUserName, string sddPassword)
        private ComSddController connectIntegratedSdd(string sddServerName, string sddUserName, string sddPassword)
        {
            // The password is decrypted first, so the emptiness check below sees the decrypted
            // value.
            sddPassword = Encryption.Decrypt(sddPassword);
            // If any one of the three values is missing, all three are replaced from system
            // settings, including a server name that was given. For example, a server name with an
            // empty user connects to the configured server, not to the named one.
            if (string.IsNullOrEmpty(sddServerName) || string.IsNullOrEmpty(sddUserName) || string.IsNullOrEmpty(sddPassword))
            {
                //SDD MDB 参照文字列を取得する                
                vSDDSystem SystemSetting = new vSDDSystem();
                vSDDIntegratedSDDServerSetting config = SystemSetting.LoadIntegratedSDDServerSetting();

                sddServerName = config.SDDServerName;
                sddUserName = config.SqlServerLoginUser;
                sddPassword = config.SqlServerLoginPassword;

                // 連携SDDサーバが「ユーザ設定前」の場合はここでメソッドを終了
                if (string.IsNullOrEmpty(sddServerName))
                {
                    // No configured server gives null, the same result as a failed connection.
                    return null;
                }
            }

            log.Info(String.Format("Target sdd server:{0}", sddServerName));

            // On success, FuncData.SddDbManager is replaced before the controller is created from
            // FuncData. Only SqlException is turned into null.
            try
            {
                //SdddbManagerを作成    
                this.FuncData.SddDbManager = new SddDbManager(sddServerName, sddUserName, sddPassword);
                //SDD接続クラスへの参照を取得する                
                return new ComSddController(this.FuncData);
            }
            catch (System.Data.SqlClient.SqlException e)
            {
                log.Info("Connection to integrated SDD server failed.");
                log.Info(e.ToString());
                return null;
            }
        }
        #endregion

        #region private bool isSddFullPath(string fullPath)
        /// <summary>
        /// SDDサービス配下のパスかどうか調べる
        /// </summary>
        /// <param name="fullPath"></param>
        /// <returns></returns>
        private bool isSddFullPath(string fullPath)
        {
            // The service name is compared with the SDD service constant, ignoring case.
            string serviceName = vSDDPath.GetServiceName(fullPath);
            if (string.Compare(serviceName, Constants.COMPONENT_SDD_SERVICE_NAME, true) == 0)
            {
                return true;
            }
            return false;
        }
        #endregion

        #region private void addReturnList(string latestComponentId, ComIntegratedDb comIntegratedDb, ComSddController sdd, string sddServerName, string key, List<object> resultList)
        private void addReturnList(string latestComponentId, ComIntegratedDb comIntegratedDb, 
                                ComSddController sddControler, string sddServerName, string key, 
                                List<object> resultList)
        {
            // A null or empty ID means there is no change for this element, and nothing is added.
            if (!string.IsNullOrEmpty(latestComponentId))
            {
                Dictionary<string, string> iga = null;
                if (sddControler != null)
                {
                    // Dates are formatted with UniversalSortableDateTimePattern on the value as
                    // stored. This gives year-month-day and time with a trailing Z, without
                    // converting the value to UTC.
                    string sddModifyDate = comIntegratedDb.SddModifyDate.ToString(dtfi.UniversalSortableDateTimePattern);
                    iga = sddControler.LoadBmdInfo(comIntegratedDb.PartName);
                    // Dictionary.Add throws if LoadBmdInfo already returned one of these keys.
                    iga.Add("SddModifyDate", sddModifyDate);
                    iga.Add("SddServerName", sddServerName);
                }
                else
                {
                    // Without a controller, only the VSDD fields below are filled.
                    iga = new Dictionary<string, string>();
                }
                // VsddId is the public form of the ID, and VsddFolder is the parent of the element
                // path. These fields and the VSDD date are read from comIntegratedDb at this
                // moment. Every caller reaches this point directly after compareDocumentModifyDate
                // for the same element.
                iga.Add("VsddId", Component.GetPublicId(latestComponentId));
                iga.Add("VsddFolder", vSDDPath.GetParentPath(comIntegratedDb.ElementPath));
                iga.Add("VsddModifyDate", comIntegratedDb.VsddModifyDate.ToString(dtfi.UniversalSortableDateTimePattern));
                iga.Add("Key", key);

                // Logs each pair as key:value followed by a tab.
                StringBuilder sb = new StringBuilder();
                foreach (var arg in iga)
                {
                    sb.Append(arg.Key);
                    sb.Append(":");
                    sb.Append(arg.Value);
                    sb.Append('\t');
                }
                log.Info(sb.ToString());

                // Dictionaries follow the status string, so the result holds a string at index 0
                // and dictionaries after it.
                resultList.Add(iga);
            }
        }
        #endregion
        #endregion

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
