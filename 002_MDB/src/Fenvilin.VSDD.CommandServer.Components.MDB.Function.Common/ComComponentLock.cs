/*
 * Manages the component lock table: it works out which components a lock covers, decides whether
 * someone else holds a conflicting lock, and writes or upgrades lock rows. GetLockTargetComponents
 * maps an SDD component to its related part when one exists. It then asks ComGetLockTargetList for
 * the component tree and appends the lock rows for those IDs. isLockedOther compares each entry's
 * lock holder with the caller. SetLockTable inserts new lock rows or raises an existing type 1 or
 * 2 lock to type 3. GetComponentsListAddLockInfo copies lock fields into component dictionaries,
 * and ComGetLockTargetList uses it for referenced parts.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Reflection;

using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Database;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;

using log4net;
using Fenvilin.VSDD.Commons;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common {
    /// <summary>
    /// ロックテーブル操作
    /// </summary>
    internal class ComComponentLock : BaseFunction {
        /// <summary>ロガー</summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// ComComponentLock(ファンクションデータ)コンストラクタです。
        /// </summary>
        /// <param name="funcData">ファンクションデータ</param>
        internal ComComponentLock(FuncData funcData) : base(funcData) {
        }

        #region ロックテーブル操作処理

        #region ロックテーブル登録
        /// <summary>
        /// ロック情報登録処理
        /// 対象が一つでも他の読み込みでロックされている場合、ロック情報を書き込まない
        /// </summary>
        /// <param name="components">部品リスト</param>
        /// <param name="computerName">コンピュータ名</param>
        /// <param name="userName">ユーザ名</param>
        /// <param name="applicationName">アプリ名</param>
        /// <param name="displayName">アプリ名(日本語)</param>
        /// <param name="regLockType">書き込みか読み込みかのタイプ</param>
        internal void SetLockTable(List<Dictionary<string, object>> components
            , string computerName, string userName, string applicationName, string displayName, int regLockType) {
            log.DebugFormat("Before SetLockTable;");

            // One Hashtable is reused for every statement and is cleared before each use.
            Hashtable ht = new Hashtable();
            IDbComponentLock dbComponentLock = DBManager.GetServerHandlingComponentLock();
            // Records IDs that are already handled, so a component listed twice in the input is
            // processed only once.
            List<String> lockedCompIde = new List<string>();
            foreach (Dictionary<string, object> dicObj in components) {
                // Each entry must carry ComponentID, Name, Type and an int LockType. A LockType
                // boxed as any other type makes the cast below throw.
                string compId = Component.GetRealId(dicObj["ComponentID"].ToString());

                //すでにロックテーブルに登録済みの部品呼び出しは、
                //ロックをかけず処理を飛ばす。
                if (lockedCompIde.Contains(compId)) {
                    continue;
                }

                //値はロックテーブルと同じなのでそのまま代入する。
                int lockType = (int)dicObj["LockType"];

                //更新パターン判定
                //ロック情報取得パターンが未ロック
                if (0 == lockType) {
                    // A LockType of 0 on the entry means there is no lock row yet, so a new row
                    // with the requested type is inserted.
                    ht.Clear();
                    ht.Add("@ComponentID", compId);
                    ht.Add("@Name", dicObj["Name"]);
                    ht.Add("@Type", dicObj["Type"]);
                    ht.Add("@ComputerName", computerName);
                    ht.Add("@UserName", userName);
                    ht.Add("@ApplicationName", applicationName);

                    // An empty displayName falls back to applicationName. A null displayName is
                    // not equal to the empty string and is stored as is.
                    if (!"".Equals(displayName)) {
                        ht.Add("@DisplayName", displayName);
                    } else {
                        ht.Add("@DisplayName", applicationName);
                    }

                    ht.Add("@LockType", regLockType.ToString());
                    dbComponentLock.insertLockTable(ht);

                    //読み込みロック || 書き込みロックの対象部品
                } else if (1 == regLockType && 2 == lockType || 2 == regLockType && 1 == lockType) {
                    ht.Clear();
                    ht.Add("@ComponentID", compId);
                    ht.Add("@ComputerName", computerName);
                    ht.Add("@UserName", userName);
                    ht.Add("@ApplicationName", applicationName);
                    ht.Add("@LockType", "3");
                    dbComponentLock.UpdateLockType(ht);
                }
                // The ID is recorded whether or not a row was written, so later duplicates are
                // skipped in every case.
                lockedCompIde.Add(compId);
            }

            log.DebugFormat("After SetLockTable;");
        }
        #endregion

        #region ロックテーブル参照
        /// <summary>
        /// ロック情報取得処理
        /// 引数で渡した部品リストの元となる部品IDを読み込み、
        /// ロック対象取得の検索結果リストを返す
        /// ※ロック対象取得検索時にこのメソッドを使用
        /// </summary>
        /// <param name="componentId">部品ID</param>
        /// <returns>部品ロック状態(部品ID、部品名、部品タイプ)</returns>
        internal List<Dictionary<string, object>> GetLockTargetComponents(String componentId) {
            // Uses the Source level by default.
            return this.GetLockTargetComponents(componentId, ComponentLevel.Source);
        }

        /// <summary>
        /// 13.AC.ｻｳｽﾃ部品と図番部品のリンク情報を考慮したロック情報取得(ロック対象取得の基本構造と同じ)
        /// 引数で渡した部品リストの元となる部品IDを読み込み
        /// ロック対象取得の検索結果リストを返す
        /// ※ロック対象取得検索時にこのメソッドを使用
        /// </summary>
        /// <param name="componentId">部品ID</param>
        /// <returns>部品ロック状態(部品ID、部品名、部品タイプ)</returns>
        internal List<Dictionary<string, object>> GetLockTargetComponents(String componentId, ComponentLevel level) {
            String realComponentID = Component.GetRealId(componentId);

            IDbComponentLock dbComponentLock = DBManager.GetServerHandlingComponentLock();
            IDbRelatedPart dbRelatedPart = DBManager.GetServerHandlingRelatedPart();

            Hashtable hash = new Hashtable();
            hash.Add("@ComponentId", realComponentID);

            //13.AC.ｻｳｽﾃ図付と対図番部品のリンク情報を考慮するコード追加
            if (dbRelatedPart.isSddComponentID(hash)) {
                string relatedComponentId = dbRelatedPart.SelectRelatedPartID(hash);
                if (!string.IsNullOrEmpty(relatedComponentId)) {
                    realComponentID = relatedComponentId;
                }
            }

            // The level is handed to ComGetLockTargetList, which picks the referenced components
            // to add.
            List<Dictionary<string, object>> svgList = new ComGetLockTargetList(FuncData) { componentLevel = level }.GetLockTargetList(realComponentID);
            // Returning early on an empty list also keeps the comma trim below from running on an
            // empty builder, where Remove at index -1 would throw.
            if (svgList.Count == 0) {
                return svgList;
            }

            StringBuilder componetIds = new StringBuilder();
            foreach (Dictionary<string, object> component in svgList) {
                componetIds.Append("'");
                String realId = Component.GetRealId((String)component["ComponentID"]);
                // Single quotes are doubled for the SQL literal. Example: IDs A and O'B build
                // 'A','O''B'. A null real ID yields an empty literal ''.
                componetIds.Append(realId == null ? null : realId.Replace("'", "''"));
                componetIds.Append("',");
                // The entries' ComponentID values are rewritten to real IDs in place, so the list
                // from ComGetLockTargetList is changed.
                component["ComponentID"] = Component.GetRealId((String)component["ComponentID"]);
            }

            //SQL文生成・カンマ丸め
            componetIds.Remove(componetIds.Length - 1, 1);

            //ロック情報取得
            List<Dictionary<string, object>> lockList = dbComponentLock.SelectSddComponetsAndLock(componetIds.ToString());
            // The returned list holds the tree entries first, followed by the lock rows for those
            // IDs.
            svgList.AddRange(lockList);

            return svgList;
        }

        #endregion

        #region ロック判定
        /// <summary>
        /// ロック判定(リードロック確認) ← 書き込みと読み込みを判定する
        /// ロック情報取得部品リスト情報と自身のアカウント情報と突き合わせ。
        /// ロック状態の確認を行う、そして部品情報が誰かロックしていれば
        /// ロック情報を返し、無ければnullを返します。
        /// </summary>
        /// <param name="comps">部品リスト</param>
        /// <param name="computerName">ロックをかける対象の端末名</param>
        /// <param name="userName">ロックをかける対象の担当者名</param>
        /// <param name="applicationName">ロックをかける対象のアプリ名</param>
        /// <param name="lockInfo">ロック情報</param>
        /// <returns>誰かがロック実施されているか true:他で使用中(開かれている) false:自分ロック</returns>
        internal Boolean isLockedOther(List<Dictionary<string, object>> comps, String computerName, String userName, String applicationName,
                                       out Dictionary<String, Object> lockInfo) {
            // Calls the full overload with isWriteLock set to false.
            return this.isLockedOther(comps, computerName, userName, applicationName, out lockInfo, false);
        }

        /// <summary>
        /// ロック判定(リードロック確認) ← 書き込みと読み込みを判定する
        /// ロック情報取得部品リスト情報と自身のアカウント情報と突き合わせ。
        /// ロック状態の確認を行う、そして部品情報が誰かロックしていれば
        /// ロック情報を返し、無ければnullを返します。
        /// </summary>
        /// <param name="comps">部品リスト</param>
        /// <param name="computerName">ロックをかける対象の端末名</param>
        /// <param name="userName">ロックをかける対象の担当者名</param>
        /// <param name="applicationName">ロックをかける対象のアプリ名</param>
        /// <param name="lockInfo">ロック情報</param>
        /// <param name="isWriteLock">書き込みロックか</param>
        /// <returns>誰かがロック実施されているか true:他で使用中(開かれている) false:自分ロック</returns>
        internal Boolean isLockedOther(List<Dictionary<string, object>> comps, String computerName, String userName, String applicationName,
                                       out Dictionary<String, Object> lockInfo, Boolean isWriteLock) {
            // lockInfo stays null unless a conflicting holder is found.
            lockInfo = null;
            bool isAllowLockedCompApp = false;

            //制限緩和判定
            isAllowLockedCompApp = vSDDInfo.AllowUpdateAppNameOnLocked.GetContainsIgnoreCase(applicationName);

            // Each entry must hold ComputerName, UserName, ApplicationName, CreationTime and
            // DisplayName as strings and LockType as an int. Otherwise the key lookup or the cast
            // throws.
            foreach (Dictionary<String, Object> comp in comps) {
                //ロック情報の属性
                String compLockComputerName = (string)comp["ComputerName"];
                String compLockUserName = (string)comp["UserName"];
                String compLockApplicationName = (string)comp["ApplicationName"];
                String compLockTime = (string)comp["CreationTime"];
                String compLockDisplayName = (string)comp["DisplayName"];

                int compLockType = (int)comp["LockType"];
                // Entries with LockType 0 are not locked and are skipped.
                if (0 != compLockType) {
                    // Three conditions must all hold: both the caller's and the holder's
                    // applications are on the allow list (case-insensitive), the entry has type 2,
                    // and a write lock is requested. Then an entry held by a different computer,
                    // user or application is set to 0 in place and skipped instead of being
                    // reported. The application name here is compared case-sensitively, while
                    // computer and user are not.
                    bool isAllowLockedApp = vSDDInfo.AllowUpdateAppNameOnLocked.GetContainsIgnoreCase(compLockApplicationName);

                    //書込ロックかの判定はすでに書込しているコンポーネントのロック数が「１」つか。
                    //他ユーザーが編集中かどうかの判定の「判定条件XX」の技術手法の「１」つ目に該当する。
                    if (isAllowLockedCompApp && isAllowLockedApp && (2 == compLockType) && isWriteLock) {
                        //編集中が編集中に排他されないパターンを通す
                        //ロック更新パターンは例外を無視する
                        if ((0 != String.Compare(computerName, compLockComputerName, true))
                             || (0 != String.Compare(userName, compLockUserName, true))
                             || (0 != String.Compare(applicationName, compLockApplicationName))) {
                            //想定しているパターンを抜けたので、ロックを解除
                            comp["LockType"] = 0;
                            //書き込みで読み込み中で有れば続行。
                            continue;
                        }
                    }

                    //ロック情報の属性は
                    //ロックをしているデータとロックを書けようとする情報が一つでも異なれば
                    //ロックされていると判断する
                    if ((0 != String.Compare(compLockComputerName, computerName, true))
                        || (0 != String.Compare(compLockUserName, userName, true))
                        || (0 != String.Compare(compLockApplicationName, applicationName, true))) {

                        // Returns the first conflicting holder, and later entries are not checked.
                        // Example: the caller PC1/userA/AppX and the holder pc1/USERA/AppX count
                        // as the same holder, so there is no conflict.
                        lockInfo = new Dictionary<string, Object>();
                        lockInfo.Add("ComputerName", compLockComputerName);
                        lockInfo.Add("UserName", compLockUserName);
                        lockInfo.Add("CreationTime", compLockTime);
                        lockInfo.Add("ApplicationName", compLockApplicationName);
                        lockInfo.Add("DisplayName", compLockDisplayName);

                        return true;
                    }
                }
            }
            // Returns false when every entry is unlocked, owned by the caller or passed by the
            // allow-list rule. An empty list also gives false.
            return false;
        }
        #endregion

        #endregion

        #region ロック対象取得用アウトプット処理
        /// <summary>
        /// ロック対象取得の取得結果と部品にロック情報を追加した結果を返す。
        /// ロック対象取得の検索結果に部品の情報を付加したリストを返す
        /// </summary>
        /// <param name="compDic">ロック対象取得の取得結果</param>
        /// <returns>ロック情報付き部品リスト</returns>
        internal List<Dictionary<string, object>> GetComponentsListAddLockInfo(List<Dictionary<string, object>> compDic) {
            List<Dictionary<string, object>> componentsLockTableInfo = new List<Dictionary<string, object>>();
            object compIdBefore;
            object compIdAfter;

            //部品ごとのロックテーブル情報の取得
            foreach (Dictionary<string, object> compInfo in compDic) {
                // Runs one lock-table query per component and gathers all returned rows into a
                // single list.
                IDbComponentLock dbComponentLock = DBManager.GetServerHandlingComponentLock();
                componentsLockTableInfo.AddRange(dbComponentLock.GetComponentLockTableInfo((string)compInfo["ComponentID"]));
            }

            for (int i = 0; i < compDic.Count; i++) {
                //初期値にString.Emptyを設定
                compDic[i].Add("ComputerName", "");
                compDic[i].Add("UserName", "");
                compDic[i].Add("ApplicationName", "");
                compDic[i].Add("CreationTime", "");
                compDic[i].Add("DisplayName", "");
                compDic[i].Add("LockType", 0);
            }

            //ロック情報テーブル情報とComponent情報の付け合わせ
            foreach (Dictionary<string, object> componentLockTableInfo in componentsLockTableInfo) {
                if (componentLockTableInfo.ContainsKey("ComponentID")) {
                    componentLockTableInfo.TryGetValue("ComponentID", out compIdBefore);

                    // compNumber always equals j, so it walks every entry in order.
                    int compNumber = 0;
                    for (int j = 0; j < compDic.Count; j++) {
                        // Stops at the first empty dictionary, and entries after it get no lock
                        // values.
                        if (0 == compDic[compNumber].Count) {
                            break;
                        }
                        compDic[compNumber].TryGetValue("ComponentID", out compIdAfter);

                        //ロック対象取得部品リストのIDとロック情報のIDが一致すればロック情報を設定
                        if (Component.GetRealId(compIdBefore.ToString()).Equals(Component.GetRealId(compIdAfter.ToString()))) {
                            Object value;
                            componentLockTableInfo.TryGetValue("ComputerName", out value);
                            compDic[compNumber]["ComputerName"] = value;
                            componentLockTableInfo.TryGetValue("UserName", out value);
                            compDic[compNumber]["UserName"] = value;
                            componentLockTableInfo.TryGetValue("ApplicationName", out value);
                            compDic[compNumber]["ApplicationName"] = value;
                            componentLockTableInfo.TryGetValue("CreationTime", out value);
                            compDic[compNumber]["CreationTime"] = value;
                            componentLockTableInfo.TryGetValue("DisplayName", out value);
                            compDic[compNumber]["DisplayName"] = value;
                            componentLockTableInfo.TryGetValue("LockType", out value);
                            compDic[compNumber]["LockType"] = value;
                        }
                        compNumber += 1;
                        compIdAfter = null;
                    }
                }
                compIdBefore = null;
            }
            // Returns the same list instance that was passed in, with its dictionaries changed in
            // place.
            return compDic;
        }
        #endregion
    }
}
