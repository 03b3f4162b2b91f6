/*
 * Reports the lock state of a component and of its related item for a given computer, user and
 * application, and decides from it whether that caller may update the component. Two private
 * `loadLockStatus` variants do the lookups. One walks the component tree and asks helper classes
 * about own and other-user locks. The other gathers lock targets, loads their lock rows and
 * collects details of each foreign lock into a list. The public `LoadLockStatus` overloads run a
 * lookup for the component, then for its related ID, and merge the two results. `GetEnableUpdate`
 * first checks that the component exists, then turns a merged other-user lock into a yes or no
 * using the configured list of applications allowed to update while locked.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    using log4net;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Text;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Accessor;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
    using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
    using Fenvilin.VSDD.CommandServer.Engine;
    using Fenvilin.VSDD.CommandServer.MDB.Accessor;
    using Fenvilin.VSDD.Components;
    using Fenvilin.VSDD.Shell;
    using Fenvilin.VSDD.Commons;

    /// <summary>
    /// ロック状態取得クラス
    /// </summary>
    public class FuncLoadLockStatus : BaseFunction
    {
        /// <summary>ロガー</summary>
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private bool isDebug;

        /// <summary>
        /// Backing field for `componentLevel`. The out-parameter `loadLockStatus` copies it into
        /// `ComGetLockTargetList` before fetching lock targets; the other lookup path does not read
        /// it. It holds the enum's default value until a caller assigns it.
        /// </summary>
        private ComponentLevel _componentLevel;

        /// <summary>
        /// ロック判定に使用するコンポーネント階層レベル
        /// </summary>
        public ComponentLevel componentLevel
        {
            get
            {
                return _componentLevel;
            }
            set
            {
                _componentLevel = value;
            }
        }

        /// <summary>
        /// ロック状態取得処理
        /// </summary>
        /// <param name="funcData">ファンクションデータ</param>
        public FuncLoadLockStatus(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// ロック状態取得(ローカル限定)
        /// </summary>
        /// <param name="commandContext">コマンドコンテキスト</param>
        /// <param name="componentId">コンポーネントID</param>
        /// <param name="applicationName">アプリケーション名</param>
        /// <returns>実行結果</returns>
        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        public int LoadLockStatus(CommandContext commandContext, string componentId, string applicationName)
        {
            // Uses the client, user and application names stored in `FuncData`, so the lookup runs
            // for the current session's own identity.
            return this.LoadLockStatus(commandContext, componentId, FuncData.ClientName, FuncData.UserName, FuncData.ApplicationName);
        }

        /// <summary>
        /// ロック状態取得(ローカル限定)
        /// </summary>
        /// <param name="commandContext">コマンドコンテキスト</param>
        /// <param name="componentId">コンポーネントID</param>
        /// <param name="computerName">コンピュータ名</param>
        /// <param name="userName">ユーザ名</param>
        /// <param name="applicationName">アプリケーション名</param>
        /// <returns>実行結果</returns>
        public int LoadLockStatus(CommandContext commandContext, string componentId, string computerName, string userName, string applicationName)
        {
            // loadLockStatus実行: Bug #17412 [データベース管理]新環境のアプリケーション運用開始後のアプリケーション起動が遅い対応
            int ret = 0;
            // Checks the component itself through the tree-based lookup, which returns either 0
            // for an own lock, `LockOthersLocked` or `LockOk`.
            ret = this.loadLockStatus(componentId, computerName, userName, applicationName);
            // A foreign lock on the component itself is final, so the related item is not looked
            // up at all.
            if (ret == (int)LockStateEnum.LockOthersLocked)
            {
                // ロック状態：他者が何かしらのロックをしているため編集不可の状態
                return ret;
            }

            // 関連アイテムのロック状態を判定
            FuncRelatedPart funcRelatedPart = new FuncRelatedPart(this.FuncData);
            // `FuncRelatedPart` maps the component to its related item's ID; an empty or null
            // result means there is none.
            string relatedID = funcRelatedPart.GetRelatedID(componentId);

            if (!string.IsNullOrEmpty(relatedID))
            {
                // When a related item exists, its result replaces the component's own result. For
                // example, an own lock (0) on the component followed by `LockOk` on the related
                // item returns `LockOk`.
                ret = this.loadLockStatus(relatedID, computerName, userName, applicationName);
            }

            // Without a related ID this is the component's own result unchanged.
            return ret;
        }

        /// <summary>
        /// ロック状態取得
        /// </summary>
        /// <param name="commandContext">コマンドコンテキスト</param>
        /// <param name="componentId">コンポーネントID</param>
        /// <param name="applicationName">アプリケーション名</param>
        /// <param name="LockInfoList">ロック情報リスト</param>
        /// <returns>実行結果</returns>
        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        public int LoadLockStatus(CommandContext commandContext, string componentId, string applicationName, out List<IDictionary<string, object>> LockInfoList)
        {
            // Same as the other forwarding overload: the identity comes from `FuncData`, and the
            // out list is filled by the full overload.
            return this.LoadLockStatus(commandContext, componentId, FuncData.ClientName, FuncData.UserName, FuncData.ApplicationName, out LockInfoList);
        }

        /// <summary>
        /// ロック状態取得
        /// </summary>
        /// <param name="commandContext">コマンドコンテキスト</param>
        /// <param name="componentId">コンポーネントID</param>
        /// <param name="computerName">コンピュータ名</param>
        /// <param name="userName">ユーザ名</param>
        /// <param name="applicationName">アプリケーション名</param>
        /// <param name="LockInfoList">ロック情報リスト</param>
        /// <returns>実行結果</returns>
        public int LoadLockStatus(CommandContext commandContext, string componentId, string computerName, string userName, string applicationName, out List<IDictionary<string, object>> LockInfoList)
        {
            // Assigned first so the out parameter has a value on every path, including the one
            // where no state below claims it.
            LockInfoList = null;

            // Bug #17412 [データベース管理]新環境のアプリケーション運用開始後のアプリケーション起動が遅い対応
            // loadLockStatus実行
            var targetId = Component.GetRealId(componentId);
            int ret = 0;
            List<IDictionary<string, object>> LockInfoListLocalLockCheck = null;
            // Own-lock details go into a separate local list so that the related lookup below,
            // which writes straight into `LockInfoList`, cannot overwrite them.
            ret = this.loadLockStatus(targetId, computerName, userName, applicationName, out LockInfoListLocalLockCheck);

            // Both start as `LockOk`. When there is no related ID, `retForRelated` stays `LockOk`
            // and so never outranks the own result in the chain below.
            int retForSelf = (int)LockStateEnum.LockOk;
            int retForRelated = (int)LockStateEnum.LockOk;
            FuncRelatedPart funcRelatedPart = new FuncRelatedPart(this.FuncData);
            string relatedID = funcRelatedPart.GetRelatedID(targetId);

            // With no related ID only the own result matters. Otherwise the related item's lookup
            // also fills `LockInfoList` with its foreign locks. The chain that follows picks the
            // stronger of the two results in this order: 1 (no lock targets), `LockOthersLocked`,
            // `LockSharedLocked`, `LockHaveLock`, `LockOk`.
            if (string.IsNullOrEmpty(relatedID))
            {
                retForSelf = ret;
            }
            else
            {
                // 関連アイテムのロック状態を取得
                retForRelated = this.loadLockStatus(relatedID, computerName, userName, applicationName, out LockInfoList);
            }

            // ロック状態確認
            if ((ret == 1)
                || (retForRelated == 1))
            {
                // 処理対象ID または 処理対象IDの関連IDのいずれかでロック対象が取得できない
                retForSelf = 1;
                if (ret == 1)
                {
                    // The own detail list is used only when the own result is the one that set
                    // this state. Otherwise `LockInfoList` keeps the related item's list, or null.
                    LockInfoList = LockInfoListLocalLockCheck;
                }
            }
            else if ((ret == (int)LockStateEnum.LockOthersLocked)
                || (retForRelated == (int)LockStateEnum.LockOthersLocked))
            {
                // 処理対象ID または 処理対象IDの関連IDのいずれかが他者によりロック中
                retForSelf = (int)LockStateEnum.LockOthersLocked;
                if (ret == (int)LockStateEnum.LockOthersLocked)
                {
                    LockInfoList = LockInfoListLocalLockCheck;
                }
            }
            else if ((ret == (int)LockStateEnum.LockSharedLocked)
                || (retForRelated == (int)LockStateEnum.LockSharedLocked))
            {
                // 処理対象ID または 処理対象IDの関連IDのいずれかが自分と他者によりロック中
                retForSelf = (int)LockStateEnum.LockSharedLocked;
                if (ret == (int)LockStateEnum.LockSharedLocked)
                {
                    LockInfoList = LockInfoListLocalLockCheck;
                }
            }
            else if (ret == (int)LockStateEnum.LockHaveLock
                || retForRelated == (int)LockStateEnum.LockHaveLock)
            {
                // 処理対象ID または 処理対象IDの関連IDのいずれかが自分のみによりロック中
                retForSelf = (int)LockStateEnum.LockHaveLock;
                if (ret == (int)LockStateEnum.LockHaveLock)
                {
                    LockInfoList = LockInfoListLocalLockCheck;
                }
            }
            else
            {
                // Reached only when both lookups gave `LockOk`. No foreign lock rows were seen on
                // either side, so `LockInfoList` is null here.
                retForSelf = (int)LockStateEnum.LockOk;
                if (ret == (int)LockStateEnum.LockHaveLock)
                {
                    LockInfoList = LockInfoListLocalLockCheck;
                }
            }
            // Example: the own result is `LockHaveLock` and the related result is
            // `LockOthersLocked`. The second branch wins, the method returns `LockOthersLocked`,
            // and `LockInfoList` holds the related item's foreign locks.
            return retForSelf;
        }

        /// <summary>
        /// ロック状態取得
        /// </summary>
        /// <param name="commandContext">コマンドコンテキスト</param>
        /// <param name="componentId">コンポーネントID</param>
        /// <param name="applicationName">アプリケーション名</param>
        /// <returns>実行結果</returns>
        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        public bool GetEnableUpdate(CommandContext commandContext, string componentId, string applicationName)
        {
            // Forwards with the identity from `FuncData`. Because of the `Synchronized` attribute,
            // calls on one instance run one at a time.
            return this.GetEnableUpdate(commandContext, componentId, FuncData.ClientName, FuncData.UserName, FuncData.ApplicationName);
        }

        /// <summary>
        /// ロック状態取得
        /// </summary>
        /// <param name="commandContext">コマンドコンテキスト</param>
        /// <param name="componentId">コンポーネントID</param>
        /// <param name="computerName">コンピュータ名</param>
        /// <param name="userName">ユーザ名</param>
        /// <param name="applicationName">アプリケーション名</param>
        /// <returns>実行結果</returns>
        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        public bool GetEnableUpdate(CommandContext commandContext, string componentId, string computerName, string userName, string applicationName)
        {
            logger.DebugFormat("Before LoadLockInfo(componentId:{0}, computerName{1}, userName{2}, applicationName:{3});", componentId, computerName, userName, applicationName);

            #region ID存在判定
            // An unknown ID is an error rather than an answer of false, so callers must be ready
            // for `ObjectNotFoundException`.
            if (!this.ExistsComponent(componentId))
            {
                //該当データなしの場合、異常。
                throw new ObjectNotFoundException(componentId, "ComponentID Not Found.");
            }
            #endregion

            #region 更新可否設定
            // デフォルト更新可能にしておく
            bool postResult = true;

            List<IDictionary<string, object>> LockInfoList = null;
            // Only `LockOthersLocked` can deny the update. `LockSharedLocked`, `LockHaveLock`,
            // `LockOk` and the no-target code 1 all keep the default of true.
            if (LoadLockStatus(commandContext, componentId, computerName, userName, applicationName, out LockInfoList) == (int)LockStateEnum.LockOthersLocked)
            { // 他者ロックの場合
                bool alertFlg = false;

                // Under a foreign lock, the update is allowed only if the calling application is
                // on the configured allow-list, compared without regard to case.
                if (ComponentFunctions.GetContainsIgnoreCase(
                    vSDDInfo.AllowUpdateAppNameOnLocked,
                    applicationName))
                {
                    // アプリケーション名がロック中の更新を許可されたアプリケーションの場合

                    bool allCandidateLock = true;
                    // Each entry was built by `loadLockStatus` as a `Dictionary<string, object>`,
                    // so this cast matches. A single entry that fails either test below ends the
                    // scan with false.
                    foreach (Dictionary<string, object> LockItem in LockInfoList)
                    {
                        if (!ComponentFunctions.GetContainsIgnoreCase(
                            vSDDInfo.AllowUpdateAppNameOnLocked,
                            LockItem["ApplicationName"].ToString()))
                        {
                            // ロック元が許可されたアプリケーション以外の場合
                            allCandidateLock = false;
                            break;
                        }

                        // `LockType` was stored as an int when the lock row was read, so this
                        // unboxing cast compares numbers.
                        if ((int)LockItem["LockType"] != 2)
                        {
                            // ロック種別が 2 でない場合
                            allCandidateLock = false;
                            break;
                        }
                    };

                    if (allCandidateLock)
                    {
                        // 全ロック情報が許可されたアプリケーションでロック種別 2 の場合
                        alertFlg = true;
                    }
                }

                // False unless both the caller and every foreign lock passed the allow-list tests;
                // for example, one foreign lock of type 1 gives false.
                postResult = alertFlg;
            }
            #endregion

            logger.DebugFormat("After LoadLockInfo(); {0}", postResult);

            return postResult;
        }

        /// <summary>
        /// <para>コンポーネント ID のコンポーネントが存在するかどうか調べます。</para>
        /// </summary>
        /// <param name="componentId">コンポーネント ID。</param>
        /// <returns>コンポーネントが存在する場合は true。それ以外は false。</returns>
        private bool ExistsComponent(string componentId)
        {
            // A null accessor is treated as a hard failure, not as "component missing".
            IDbComponent accessor = this.FuncData.DBManager.GetServerHandlingComponent();

            if (accessor == null)
            {
                throw new Exception();
            }

            // Looks up the real ID, the same normalisation the lock lookups apply.
            Hashtable parameters = new Hashtable
                                           {
                                               { 
                                                   "@componentId", 
                                                   Component.GetRealId(componentId)
                                               }
                                           };

            bool result = false;
            // Reads every row; any row at all sets the result to true, and the reader is disposed
            // when the block ends.
            using (VSDDDataReader reader = accessor.LoadComponent(parameters))
            {
                while (reader.Read())
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// ロック状態取得
        /// </summary>
        /// <param name="componentId">コンポーネントID</param>
        /// <param name="computerName">コンピュータ名</param>
        /// <param name="userName">ユーザ名</param>
        /// <param name="applicationName">アプリケーション名</param>
        /// <returns>実行結果</returns>
        private int loadLockStatus(string componentId, string computerName, string userName, string applicationName)
        {
            try
            {
                // Lookup by component tree; it only tells apart an own lock, a foreign lock and no
                // lock.
                logger.DebugFormat("Before LoadLockStatus(componentId:{0}, computerName{1}, userName{2}, applicationName{3});", componentId, computerName, userName, applicationName);

                //自分自身がロック状態かどうか
                bool existComponetLockByOwn = false;
                int retCode = 0;

                //ComponentIDのリアルIDを取得
                var realComponentId = Component.GetRealId(componentId);

                //コンポーネントツリー情報を取得
                ComSelectComponetTree comSelectComponetTree = new ComSelectComponetTree(this.FuncData);
                // Fetches the component and the tree entries beneath it. These are the items whose
                // locks are checked.
                List<Dictionary<string, string>> components = comSelectComponetTree.selectComponetTree(realComponentId);

                // With an empty tree the own-lock test is skipped, and the foreign-lock test runs
                // on the empty list.
                if (components.Count > 0)
                {
                    //コンポーネントロック情報内にコンポーネントの自分自身がロックされているかどうかを判定する
                    ComExistComponetLockByOwn ComExistComponetLockByOwn = new ComExistComponetLockByOwn(this.FuncData);
                    // True when one of the tree's lock rows matches all three of the caller's
                    // names.
                    existComponetLockByOwn = ComExistComponetLockByOwn.ExistComponetLockByOwn(components, computerName, userName, applicationName);
                }

                // An own lock short-circuits: `retCode` keeps its initial 0 and foreign locks are
                // not checked, so a shared lock is reported like an own lock here.
                if (!existComponetLockByOwn)
                {
                    //コンポーネントロック情報内にコンポーネントの他者のロックがあるかどうか
                    ComExistComponetLockByAnotherUser comExistComponetLockByAnotherUser = new ComExistComponetLockByAnotherUser(this.FuncData);
                    if (comExistComponetLockByAnotherUser.existComponetLockByAnotherUser(components, computerName, userName, applicationName))
                    {
                        retCode = (int)LockStateEnum.LockOthersLocked;
                    }
                    else
                    {
                        retCode = (int)LockStateEnum.LockOk;
                    }
                }

                // Returns 0 for an own lock, otherwise `LockOthersLocked` or `LockOk`.
                return retCode;
            }
            finally
            {
                logger.Debug("After LoadLockStatus();");
            }
        }

        /// <summary>
        /// ロック状態取得
        /// </summary>
        /// <param name="componentId">コンポーネントID</param>
        /// <param name="computerName">コンピュータ名</param>
        /// <param name="userName">ユーザ名</param>
        /// <param name="applicationName">アプリケーション名</param>
        /// <param name="LockInfoList">ロック情報リスト</param>
        /// <returns>実行結果</returns>
        private int loadLockStatus(string componentId, string computerName, string userName, string applicationName, out List<IDictionary<string, object>> LockInfoList)
        {
            try
            {
                logger.DebugFormat("Before LoadLockStatus(componentId:{0}, computerName{1}, userName{2}, applicationName{3});",
                    componentId, computerName, userName, applicationName);

                // 他者のみがロックしている場合：2
                // 自分のみがロックしている場合：0
                // 自分と他者がロックしている場合：4
                // ロックされていない場合：3
                // ロック対象が0件の場合：1

                #region ロック情報取得
                ComGetLockTargetList comGetLockTargetList = new ComGetLockTargetList(this.FuncData);
                // Componentの階層ごとの判定を粗くするか否か
                comGetLockTargetList.componentLevel = componentLevel;

                //ロック対象取得
                var realComponentId = Component.GetRealId(componentId);
                // The lock targets depend on `componentLevel`, which is set on the helper just
                // above.
                List<Dictionary<string, object>> lockTarget = comGetLockTargetList.GetLockTargetList(realComponentId);

                // Code 1 means there is nothing to check. The callers rank it above every lock
                // state.
                if (lockTarget.Count == 0)
                {
                    LockInfoList = null;
                    return 1;
                }

                // Builds a comma-separated list of single-quoted real IDs, doubling any embedded
                // quote. For example, `A` and `B'C` become `'A','B''C'`.
                StringBuilder sbComponents = new StringBuilder();
                bool loopFirst = true;

                foreach (Dictionary<string, object> dt in lockTarget)
                {
                    if (loopFirst)
                    {
                        loopFirst = false;
                    }
                    else
                    {
                        sbComponents.Append(",");
                    }
                    sbComponents.Append("'");
                    //ロック情報を探索する前はコンポーネントIDをRealIdにしておく
                    sbComponents.Append((Component.GetRealId(dt["ComponentID"].ToString()) ?? string.Empty).Replace("'", "''"));
                    sbComponents.Append("'");
                }
                #endregion

                // The bracketed key carries the prebuilt quoted list into the accessor's query as
                // a single value.
                Hashtable lockComponentsParms = new Hashtable
                                                    {
                                                        { 
                                                            "[@ComponentID]", sbComponents.ToString() 
                                                        }
                                                    };

                // Returns every lock row on any of the targets, whoever holds it.
                List<IDictionary<string, string>> lockComponents =
                    DBManager.GetServerHandlingComponentLock().selectLockComponentsByComponents(lockComponentsParms);

                bool lockFromMySelf = false;
                bool lockFromOtherUser = false;
                LockInfoList = null;

                foreach (IDictionary<string, string> dt in lockComponents)
                {
                    // A row counts as the caller's own only when computer, user and application
                    // all match, ignoring case; any difference makes it a foreign lock.
                    if (dt["ComputerName"].Equals(computerName, StringComparison.OrdinalIgnoreCase)
                        && dt["UserName"].Equals(userName, StringComparison.OrdinalIgnoreCase)
                        && dt["ApplicationName"].Equals(applicationName, StringComparison.OrdinalIgnoreCase))
                    {
                        // 自分がロック中の場合
                        lockFromMySelf = true;
                    }
                    else
                    {
                        // 他のコンピュータ or 異なるユーザ
                        // 自分以外の異なるロックがかかっているとき
                        lockFromOtherUser = true;

                        // The list is created only when a foreign lock is seen, so it stays null
                        // when there are none.
                        if (LockInfoList == null)
                        {
                            LockInfoList = new List<IDictionary<string, object>>();
                        }
                        IDictionary<string, object> lockInfo = new Dictionary<string, object>();
                        lockInfo.Add("ComputerName", dt["ComputerName"]);
                        lockInfo.Add("UserName", dt["UserName"]);
                        lockInfo.Add("CreationTime", dt["CreationTime"]);
                        lockInfo.Add("ApplicationName", dt["ApplicationName"]);
                        lockInfo.Add("DisplayName", dt["DisplayName"]);

                        // LockTypeは数字として処理する
                        int lockTypeTMPValue = 1;
                        // A non-numeric `LockType` is left out of the entry. The int stored here
                        // is what `GetEnableUpdate` compares with 2.
                        if (int.TryParse(dt["LockType"], out lockTypeTMPValue))
                        {
                            lockInfo.Add("LockType", lockTypeTMPValue);
                        }

                        LockInfoList.Add(lockInfo);
                    }
                }

                // Maps the two flags to exactly one of the four states; together the four
                // conditions cover every combination.
                int retCode = 0;
                //結果の判定
                //① 自分も他の人にロックされていない場合 結果：３
                if (!lockFromMySelf && !lockFromOtherUser)
                {
                    retCode = (int)LockStateEnum.LockOk;
                }
                else if (lockFromMySelf && !lockFromOtherUser)
                {
                    //② 自分のみロック状態の場合   結果：０
                    retCode = (int)LockStateEnum.LockHaveLock;
                }
                else if (!lockFromMySelf && lockFromOtherUser)
                {
                    //③ 他者のみロック状態の場合 結果：２
                    retCode = (int)LockStateEnum.LockOthersLocked;
                }
                else if (lockFromMySelf && lockFromOtherUser)
                {
                    //④ 自分と他の人にロックされている場合 結果：４
                    retCode = (int)LockStateEnum.LockSharedLocked;
                }
                //結果返却
                return retCode;
            }
            finally
            {
                // Runs even when a lookup throws, so the before and after debug lines always pair
                // up.
                logger.Debug("After LoadLockStatus();");
            }
        }
    }
}
