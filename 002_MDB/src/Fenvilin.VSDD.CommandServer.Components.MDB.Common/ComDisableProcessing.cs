/*
 * Decides, from the action settings file and the calling application's name, whether
 * processing-disable filtering is lifted, and applies that decision to search results. The
 * constructor loads vSDDActionSetting, falling back to defaults when loading returns null, and
 * upper-cases the app name. The instance checks combine SettingEnableControlProgram == 2,
 * SettingEnableHideOnlyPart == 1 and membership in a fixed list of four executables.
 * LoadDisableProcessingStatus turns this into flags, and GetRemoveOnlyPartTargetProcessIdList uses
 * the flags and a DBManager to collect process IDs. DeleteSearchResultProcessEnable takes both and
 * removes matching entries from the result collection in place.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Fenvilin.VSDD.Shell.PISearchConditions;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.Components;
using System.Reflection;
using System.Data.SqlClient;
using System.Data;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common.DBAccessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.DataAccessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Common
{
    /// <summary>
    /// PISearchアプリケーション名判定を行い、部集機能解除情報を取得する
    /// </summary>
    public class ComDisableProcessing
    {
        #region FLags

        /// <summary>
        /// None of the values is zero: AvailabilitySettingOff is its own bit, so "off" is tested as
        /// bit 0x0001 being set, not as an empty value. LoadDisableProcessingStatus returns only
        /// 0x1, 0x2 or 0x6.
        /// </summary>
        [Flags]
        public enum DisableProcessingStatus
        {
            AvailabilitySettingOff = 0x0001,
            RemoveDisableProcessing = 0x0002,
            RemoveOnlyPart = 0x0004,
        }

        #endregion FLags

        /// <summary>
        /// Never null after construction. Every check reads its SettingEnableControlProgram and
        /// SettingEnableHideOnlyPart.
        /// </summary>
        private Fenvilin.VSDD.Shell.vSDDActionSetting _actionSettting;

        // 適用するアプリケーション名
        readonly List<string> _removeDisableAppNameList = new List<string>()
        {
             "AMNCMAIN.EXE"
            ,"AMNCBLANKAPPLICATION.EXE"
            ,"AMNCBEND50.EXE"
            ,"VSDDCOMGATEWAYSERVICE.EXE"
        };

        /// <summary>
        /// Upper-cased copy of the constructor argument, compared against the application list
        /// above.
        /// </summary>
        private string _reqAppName = string.Empty;

        #region Private メソッド

        // デフォルトコンストラクタの禁止
        private ComDisableProcessing() { }

        #endregion Private メソッド

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="appName">引数名(vSDD.Client.config の loginNameに与えたname)</param>
        public ComDisableProcessing(string appName)
        {
            // When LoadSetting returns null, a new vSDDActionSetting is used instead. A null
            // appName throws NullReferenceException at the ToUpper call.
            _actionSettting = vSDDActionSetting.LoadSetting(vSDDSystem.VSDDActionSettingPath);
            if (_actionSettting == null)
            {
                _actionSettting = new vSDDActionSetting();
            }

            // 登録する時に ToUpper をする
            _reqAppName = appName.ToUpper();
        }

        /// <summary>
        /// 同期端末の場合の切り替えタイミング(新規画面始動時)の場合にのみ呼び出しが可能
        /// </summary>
        /// <returns>真偽</returns>
        internal bool isRemoveDisabledForSelsavik()
        {
            // True under the same condition that sets RemoveDisableProcessing in
            // LoadDisableProcessingStatus.
            bool ret = false;

            // 切り替え前(新規画面始動時) は 有効設定がSET
            // inifileがなかったらデフォルト値にしておく
            if (_actionSettting.SettingEnableControlProgram == 2
                // アプリケーション名が対象か
                && ComponentFunctions.GetContainsIgnoreCase(_removeDisableAppNameList, _reqAppName))
            {
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// 部集リストでPI登録を押下すると呼び出しが可能
        /// </summary>
        /// <returns>真偽</returns>
        internal bool isRemodeOnlyPartForSelsavik()
        {
            // Same as isRemoveDisabledForSelsavik plus SettingEnableHideOnlyPart == 1, matching
            // the RemoveOnlyPart bit.
            bool ret = false;

            // 切り替え前(新規画面始動時) は 有効設定がSET
            // inifileがなかったらデフォルト値にしておく
            if (_actionSettting.SettingEnableControlProgram == 2
                // 単品入力項目以外も有効する場合は(単品入力項目)ではフィルタ処理を行わない様に処理を追加する
                && _actionSettting.SettingEnableHideOnlyPart == 1
                // アプリケーション名が対象か
                && ComponentFunctions.GetContainsIgnoreCase(_removeDisableAppNameList, _reqAppName))
            {
                ret = true;
            }

            return ret;
        }

        // データ部集の PISearch 部集機能解除・部集機能解除ユーザー用
        public DisableProcessingStatus LoadDisableProcessingStatus()
        {
            // Stays AvailabilitySettingOff unless control is enabled and the app is in the list.
            DisableProcessingStatus ret = DisableProcessingStatus.AvailabilitySettingOff;

            if (_actionSettting.SettingEnableControlProgram == 2 // 有効制御(2:する)かどうか
                && ComponentFunctions.GetContainsIgnoreCase(_removeDisableAppNameList, _reqAppName)) // 有効制御の対象か
            {
                // This is an assignment, not an OR, so the AvailabilitySettingOff bit is dropped.
                // Example: control 2, hide-only-part 1 and app AMNCMAIN.EXE give 0x2 | 0x4 = 0x6.
                // Control 2 with hide-only-part 0 gives 0x2, and any other control value gives
                // 0x1.
                ret = DisableProcessingStatus.RemoveDisableProcessing;

                if (_actionSettting.SettingEnableHideOnlyPart == 1) // 単品入力項目のみ(1:する)
                {
                    ret |= DisableProcessingStatus.RemoveOnlyPart;
                }
            }

            return ret;
        }

        /// <summary>
        /// 部集機能でない場合を判定
        /// </summary>
        /// <param name="status">機能データ</param>
        /// <returns>RemoveDisableProcessing or AvailabilitySettingOff</returns>
        public static bool IsRemoveDisableProcessing(DisableProcessingStatus status)
        {
            bool ret = false;

            // True when the 0x0002 bit is set, whatever other bits are present.
            if (((int)DisableProcessingStatus.RemoveDisableProcessing & (int)status) == (int)DisableProcessingStatus.RemoveDisableProcessing)
            {
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// 単品入力項目の有効化を判定
        /// </summary>
        /// <param name="status">機能データ</param>
        /// <returns>RemoveOnlyPart or 0</returns>
        public static bool IsRemoveOnlyPart(DisableProcessingStatus status)
        {
            bool ret = false;

            // True when the 0x0004 bit is set, whatever other bits are present.
            if (((int)DisableProcessingStatus.RemoveOnlyPart & (int)status) == (int)DisableProcessingStatus.RemoveOnlyPart)
            {
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// 部集一覧に表示する処理を取得
        /// </summary>
        internal static List<string> GetRemoveOnlyPartTargetProcessIdList(Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.DBManager dbManager, DisableProcessingStatus status, CsvToolSetupFoundEntity resultList)
        {
            // The null checks come before the status check, so null arguments throw even when
            // status has no RemoveOnlyPart bit.
            if (dbManager == null)
            {
                throw new ArgumentNullException("dbManager");
            }

            if (resultList == null)
            {
                throw new ArgumentNullException("CsvToolSetupFoundEntity");
            }

            List<string> ret = new List<string>();

            // Returns an empty list without a database query when RemoveOnlyPart is off or there
            // are no results.
            if (IsRemoveOnlyPart(status) == false)
            {
                return ret;
            }

            if (resultList.Count == 0)
            {
                return ret;
            }

            List<string> dtoComponentIds = new List<string>();
            // Collects distinct ComponentID values in first-seen order. Entries without a
            // ComponentID key are skipped.
            foreach (KeyValuePair<string, CsvToolSetup> pair in resultList)
            {
                CsvToolSetup dto = pair.Value;
                if (dto.ContainsKey("ComponentID") && dtoComponentIds.Contains(dto["ComponentID"]) == false)
                {
                    dtoComponentIds.Add(dto["ComponentID"]);
                }
            }
            
            IDbProcessInstance dbProcess = dbManager.GetServerHandlingProcessInstance();
            
            // makeIDListStrSeparate groups the IDs into strings, and each string is passed to one
            // GetProcessIdDisableOnlyPartTarget query.
            IList<string> split = DBHandlingUtil.makeIDListStrSeparate(dtoComponentIds);
            foreach (string componentId in split)
            {
                // 部品IDリストで部集処理対象検索
                using (VSDDDataReader reader = dbProcess.GetProcessIdDisableOnlyPartTarget(componentId))
                {
                    // Every returned ProcessID is appended, and the list is not de-duplicated.
                    while (reader.Read())
                    {
                        string processId = reader.GetString("ProcessID");
                        ret.Add(processId);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// 検索結果から処理データへ
        /// DeleteSearchResultProcessに処理をさせる為
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="resultList"></param>
        /// <param name="disableProcessingStatus"></param>
        /// <param name="processIdList"></param>
        /// <param name="isSelsavikV5"></param>
        internal static void DeleteSearchResultProcessEnable(List<PISearchCondition> conditions, CsvToolSetupFoundEntity resultList, ComDisableProcessing.DisableProcessingStatus disableProcessingStatus, List<string> processIdList, bool isSelsavikV5 = false)
        {
            // 隠す処理前に「部集処理条件にだけ」があり、「(タブ = 板金部集)オプション」がある場合のみ
            // コード・タイプ一覧に「部集処理条件にだけ」チェックマーク付き、タブ = 処理フィルタのフィルタがある時
            // または、入力条件に オプション = 部集がない場合は
            // 上記条件に適合しない場合は何もせずに次に進む
            if (isProcessEnableHiddenTarget(conditions, disableProcessingStatus, isSelsavikV5))
            {
                // Runs only when isProcessEnableHiddenTarget allows it; otherwise resultList is
                // left untouched.
                List<string> procList = new List<string>();
                string type = string.Empty;
                string progId = string.Empty;
                string procId = string.Empty;

                #region 部集機能・部集機能解除ユーザー用逆引き
                foreach (KeyValuePair<string, CsvToolSetup> kvp in resultList)
                {
                    // An entry is removed when either the RemoveOnlyPart rule or the
                    // RemoveDisableProcessing rule matches it. Keys are gathered first so that
                    // resultList is not changed while this loop enumerates it.
                    if (isRemoveOnlyPart(kvp, disableProcessingStatus, processIdList) || isRemoveDisableProcessing(kvp, disableProcessingStatus))
                    {
                        if (procList.Contains(kvp.Key) == false)
                        {
                            procList.Add(kvp.Key);
                        }
                    }
                }
                #endregion 逆引き

                foreach (string key in procList)
                {
                    #region 既存のフィルタ_リンクを解除する処理
                    int i = 0;
                    // Finds the entry with this key by a case-sensitive comparison, removes it,
                    // then breaks at once so the enumeration does not continue over the changed
                    // collection. This costs one scan per removed key.
                    foreach (KeyValuePair<string, CsvToolSetup> kvp in resultList)
                    {
                        if (string.Compare(key, kvp.Key) == 0)
                        {
                            resultList.Remove(kvp.Key);
                            break;
                        }
                        i++;
                    }
                    #endregion 既存のフィルタ_リンクを解除する処理
                }
            }
        }

        /// <summary>
        /// 部集処理条件のための適法性チェック
        /// </summary>
        /// <param name="kvp"></param>
        /// <param name="status"></param>
        /// <param name="processIdList"></param>
        /// <returns></returns>
        private static bool isRemoveOnlyPart(KeyValuePair<string, CsvToolSetup> kvp, ComDisableProcessing.DisableProcessingStatus status, List<string> processIdList)
        {
            string type = string.Empty;
            string pgId = string.Empty;
            string processType = string.Empty;
            string processId = string.Empty;
            
            // Without the RemoveOnlyPart bit this rule never matches.
            if (IsRemoveOnlyPart(status))
            {
                #region 部品部集処理対象判別機能
                CsvToolSetup dto1 = kvp.Value;
                if (dto1.ContainsKey("Type") &&
                    dto1.ContainsKey("ProgramID")
                    )
                {
                    // Type is upper-cased before the prefix checks, so for example "bend$A" is
                    // treated as a BEND$ type and kept.
                    type = dto1["Type"].ToUpper();
                    pgId = dto1["ProgramID"];
                    // この処理には必ず処理IDが必要です
                    processId = dto1["ProcessID"];
                    // Example: Type "LASER$1" with an empty ProgramID and a ProcessID found in
                    // processIdList matches, and the entry is removed. A non-empty ProgramID, a
                    // ProcessID not in the list, or a BEND$ or SDDBEND$ type keeps it.
                    if (
                            type.StartsWith("BEND$") == false &&
                            type.StartsWith("SDDBEND$") == false &&
                            processIdList.Contains(processId) &&
                            string.IsNullOrEmpty(pgId)
                    )
                    {
                        return true;
                    }
                }
                #endregion 部品部集処理対象判別機能
            }

            return false;
        }

        /// <summary>
        /// 部集不可処理の適法性をチェック
        /// </summary>
        /// <param name="kvp"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        private static bool isRemoveDisableProcessing(KeyValuePair<string, CsvToolSetup> kvp, ComDisableProcessing.DisableProcessingStatus status)
        {
            string type = string.Empty;
            string processType = string.Empty;
            string dsbProc = string.Empty;

            if (IsRemoveDisableProcessing(status))
            {
                #region 部集不可機能

                // Matches when ProgramID is null or empty and DisableProcessing is exactly "1".
                // Both keys must exist.
                CsvToolSetup dto2 = kvp.Value;
                if (dto2.ContainsKey("ProgramID") &&
                    dto2.ContainsKey("DisableProcessing")
                    )
                {
                    string pgId = dto2["ProgramID"];
                    dsbProc = dto2["DisableProcessing"];
                    // ProgramID が空 かつ DisableProcessing = '1'
                    if (string.IsNullOrEmpty(pgId) && string.Compare(dsbProc, "1") == 0)
                    {
                        return true;
                    }
                }

                #endregion 部集不可機能
            }
            return false;
        }

        /// <summary>
        /// 有効化しても良いか判定
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="disableProcessingStatus"></param>
        /// <param name="isSelsavikV5"></param>
        /// <returns></returns>
        private static bool isProcessEnableHiddenTarget(List<PISearchCondition> conditions, DisableProcessingStatus disableProcessingStatus, bool isSelsavikV5)
        {
            // Any status with the 0x0001 bit set, such as the default from
            // LoadDisableProcessingStatus, turns off the whole filtering.
            if ((int)DisableProcessingStatus.AvailabilitySettingOff == (int)(DisableProcessingStatus.AvailabilitySettingOff & disableProcessingStatus))
            {
                // 有効制御設定がない場合は何もしない
                return false;
            }

            // With isSelsavikV5 set, the search conditions are not examined at all.
            if (isSelsavikV5)
            {
                return true;
            }

            return isProcessEnableSearchCategory(conditions);

        }

        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 検索条件のコード・タイプ一覧を探す。
        /// 折曲の場合は有効。それ以外の場合は有効としない
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        private static bool isProcessEnableSearchCategory(IList<PISearchCondition> conditions)
        {
            // Null conditions count as allowed, but an empty list falls through to false.
            if (conditions == null)
            {
                return true;
            }

            foreach (PISearchCondition condition in conditions)
            {
                // At each level the first category condition decides. A value equal to "Bending",
                // ignoring case, gives true; anything else gives false and later siblings are not
                // examined. Example: [Category "Laser", Category "Bending"] gives false.
                if (condition is PICategoryCondition)
                {
                    string catValue = ((PICategoryCondition)condition).Value;
                    
                    if (string.Compare(catValue, "Bending", true) == 0 )
                    {
                        return true;
                    }
                    
                    return false;
                }

                // Nested And and Or lists are searched recursively. A true result ends the search,
                // while a false one moves on to the next sibling, so a group holding a non-bending
                // category does not stop the outer scan.
                if (condition is PIAndCondition || condition is PIOrCondition)
                {
                    IList<PISearchCondition> conds = null;
                    if (condition is PIAndCondition)
                    {
                        conds = ((PIAndCondition)condition).Conditions;
                    }
                    else
                    {
                        conds = ((PIOrCondition)condition).Conditions;
                    }

                    if (isProcessEnableSearchCategory(conds))
                    {
                        return true;
                    }
                }
            }
            // Reached when no category condition at this level and no nested group returned true.
            return false;
        }

    }
}
