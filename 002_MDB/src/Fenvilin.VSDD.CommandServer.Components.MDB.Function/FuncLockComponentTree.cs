/*
 * Locks a component's tree together with its related item's tree for a computer, user and
 * application. It gathers every component ID involved and deletes the caller's own lock rows on
 * them. It then reads whatever lock rows remain and inserts new rows only when none remain, or
 * when each remaining row and the caller all pass the allow-list and type-2 test. The result is 0
 * when locks were written and 2 when they were refused. The overloads only fill in missing
 * identity values and an empty display name before reaching the six-argument method.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    using log4net;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
    using Fenvilin.VSDD.CommandServer.Engine;
    using Fenvilin.VSDD.Components;
    using Fenvilin.VSDD.Shell;
    using Fenvilin.VSDD.Commons;
    using Fenvilin.VSDD.Shell.Utility;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Accessor;

    /// <summary>
    /// ロック処理クラス
    /// </summary>
    public class FuncLockComponentTree : BaseFunction
    {
        /// <summary>ロガー</summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// ロック処理クラスのインスタンスを初期化します。
        /// </summary>
        /// <param name="funcData">ファンクションデータ。</param>
        public FuncLockComponentTree(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// ロック処理
        /// </summary>
        /// <param name="commandContext">コマンドコンテキスト</param>
        /// <param name="componentId">コンポーネントID</param>
        /// <param name="applicationName">アプリケーション名</param>
        /// <returns>実行結果</returns>
        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        public int LockComponentTree(CommandContext commandContext, string componentId, string applicationName)
        {
            // Takes computer, user and application from `FuncData` and uses an empty display name,
            // so the stored display name falls back to the application name.
            return this.LockComponentTree(commandContext, componentId, FuncData.ClientName, FuncData.UserName, FuncData.ApplicationName);
        }

        /// <summary>
        /// ロック処理
        /// </summary>
        /// <param name="commandContext">コマンドコンテキスト</param>
        /// <param name="componentId">コンポーネントID</param>
        /// <param name="applicationName">アプリケーション名</param>
        /// <param name="displayName">表示名</param>
        /// <returns>実行結果</returns>
        public int LockComponentTree(CommandContext commandContext, string componentId, string applicationName, string displayName)
        {
            // Same identity source as the overload above, but keeps the caller's display name.
            return this.LockComponentTree(commandContext, componentId, FuncData.ClientName, FuncData.UserName, FuncData.ApplicationName, displayName);
        }

        /// <summary>
        /// ロック処理
        /// </summary>
        /// <param name="commandContext">コマンドコンテキスト</param>
        /// <param name="componentId">コンポーネントID</param>
        /// <param name="computerName">コンピュータ名</param>
        /// <param name="userName">ユーザ名</param>
        /// <param name="applicationName">アプリケーション名</param>
        /// <returns>実行結果</returns>
        public int LockComponentTree(CommandContext commandContext, string componentId, string computerName, string userName, string applicationName)
        {
            // An empty display name makes `insertLockTable` store the application name in its
            // place.
            return this.LockComponentTree(commandContext, componentId, computerName, userName, applicationName, "");
        }

        /// <summary>
        /// ロック処理
        /// </summary>
        /// <param name="commandContext">コマンドコンテキスト</param>
        /// <param name="componentId">コンポーネントID</param>
        /// <param name="computerName">コンピュータ名</param>
        /// <param name="userName">ユーザ名</param>
        /// <param name="applicationName">アプリケーション名</param>
        /// <param name="displayName">表示名</param>
        /// <returns>実行結果</returns>
        public int LockComponentTree(CommandContext commandContext, string componentId, string computerName, string userName, string applicationName, string displayName)
        {
            try
            {
                log.DebugFormat("Before LockComponentTree(componentId:{0}, computerName{1}, userName{2}, applicationName{3}, displayName{4});",
                    componentId, computerName, userName, applicationName, displayName);

                int result = 0;

                //コンポーネントツリーと関連アイテムのツリーをロック対象とする。
                var realComponentId = Component.GetRealId(componentId);
                IDbComponentLock serverHandlingComponentLock = DBManager.GetServerHandlingComponentLock();
                // Reads the component's tree through the component-lock accessor, using the real
                // ID.
                List<Dictionary<string, string>> components = serverHandlingComponentLock.selectComponetTree(realComponentId);

                FuncRelatedPart funcRelatedPart = new FuncRelatedPart(this.FuncData);
                // The related lookup receives the ID as passed in. Only its result is converted to
                // a real ID before its tree is read.
                string relatedID = funcRelatedPart.GetRelatedID(componentId);

                if (!string.IsNullOrEmpty(relatedID))
                {
                    var realRelatedID = Component.GetRealId(relatedID);
                    List<Dictionary<string, string>> relatedCompoennts = serverHandlingComponentLock.selectComponetTree(realRelatedID);
                    // Appends the related tree to the same list, so one delete, one query and one
                    // insert cover both trees. An ID found in both trees appears twice.
                    components.AddRange(relatedCompoennts);
                }

                //自分のロック情報をすべて削除
                ComDeleteLockTableByComponents comDeleteLockTableByComponents = new ComDeleteLockTableByComponents(this.FuncData);
                // The caller's own rows are removed before anything is checked. This step is never
                // undone, so a call that ends with 2 leaves the caller with no lock rows on these
                // components.
                comDeleteLockTableByComponents.deleteLockTableByComponents(components, computerName, userName, applicationName);

                // Builds a comma-separated list of quoted IDs with inner quotes doubled, for
                // example `'A','B''C'`, for the lock query below.
                StringBuilder sbComponents = new StringBuilder();
                bool loopFirst = true;

                foreach (Dictionary<string, string> dt in components)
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
                    sbComponents.Append((dt["ComponentID"] ?? string.Empty).Replace("'", "''"));
                    sbComponents.Append("'");
                }

                // Passes the prebuilt list as one value under the bracketed key.
                Hashtable lockComponentsParms = new Hashtable
                {
                    { 
                        "[@ComponentID]", 
                        sbComponents.ToString() 
                    }
                };

                // Since the caller's rows were just deleted, every row returned here belongs to
                // someone else.
                List<IDictionary<string, string>> lockComponents = serverHandlingComponentLock.selectLockComponentsByComponents(lockComponentsParms);

                //自分のロック情報を削除して、他のユーザーからのロックがなければロックする
                //他のユーザーからのロックがあっても、自分と全ロック情報のアプリケーション名が
                //ロック中の更新を許可されたアプリケーションで、ロック種別が 2 の場合はロックする
                if (lockComponents.Count == 0)
                {
                    // No other locks remain, so a row is written for every collected component and
                    // the result is 0.
                    insertLockTable(
                        components,
                        computerName,
                        userName,
                        applicationName,
                        displayName
                    );

                    result = 0;
                }
                else
                {
                    // Other locks remain. The caller can still lock only if its application is on
                    // the allow-list, compared without regard to case.
                    if (ComponentFunctions.GetContainsIgnoreCase(
                        vSDDInfo.AllowUpdateAppNameOnLocked,
                        applicationName))
                    {
                        // アプリケーション名がロック中の更新を許可されたアプリケーションの場合
                        bool allCandidateLock = true;

                        // Each remaining row must also name an allowed application; the first one
                        // that does not ends the scan.
                        foreach (IDictionary<string, string> dt in lockComponents)
                        {
                            if (!ComponentFunctions.GetContainsIgnoreCase(
                                vSDDInfo.AllowUpdateAppNameOnLocked,
                                dt["ApplicationName"]))
                            {
                                // ロック元が許可されたアプリケーション以外の場合
                                allCandidateLock = false;
                                break;
                            }

                            // LockTypeは数字として処理する
                            int lockTypeTMPValue = 1;
                            // A `LockType` that is not a number is treated as 1, so that row fails
                            // the type-2 test below.
                            if (!int.TryParse(dt["LockType"], out lockTypeTMPValue))
                            {
                                lockTypeTMPValue = 1;
                            }

                            // Only type 2 can share. The rows written by `insertLockTable` carry
                            // type 1, so those rows never pass this test.
                            if (lockTypeTMPValue != 2)
                            {
                                // ロック種別が 2 以外の場合
                                allCandidateLock = false;
                                break;
                            }
                        };

                        // All remaining rows passed, so the caller's rows are inserted alongside
                        // them.
                        if (allCandidateLock)
                        {
                            // 全ロック情報が許可されたアプリケーションでロック種別 2 の場合
                            insertLockTable(
                                components,
                                computerName,
                                userName,
                                applicationName,
                                displayName
                            );

                            result = 0;
                        }
                        else
                        {
                            // The caller's application is allowed, but at least one remaining row
                            // is not; nothing is inserted.
                            result = 2;
                        }
                    }
                    else
                    {
                        // The caller's application is not on the list, so any remaining lock means
                        // refusal.
                        result = 2;
                    }
                }

                return result;
            }
            finally
            {
                log.Debug("After LockComponentTree();");
            }
        }

        /// <summary>
        /// コンテンツロック情報登録
        /// </summary>
        /// <param name="components">対象コンポーネントリスト</param>
        /// <param name="computerName">コンピュータ名</param>
        /// <param name="userName">ユーザ名</param>
        /// <param name="applicationName">アプリケーション名</param>
        /// <param name="displayName">表示名</param>
        /// <returns>実行結果</returns>
        private int insertLockTable(List<Dictionary<string, string>> components, string computerName, string userName, string applicationName, string displayName)
        {
            log.DebugFormat("Before insertLockTable;");

            // One table is reused for every row: it is cleared at the top of the loop and refilled
            // with the same keys each time.
            Hashtable insertComponentTreeParam = new Hashtable();

            IDbComponentLock serverHandlingComponentLock = DBManager.GetServerHandlingComponentLock();

            int result = 0;

            foreach (Dictionary<string, string> component in components)
            {
                insertComponentTreeParam.Clear();

                insertComponentTreeParam.Add("@ComponentID", component["ComponentID"]);
                insertComponentTreeParam.Add("@Name", component["Name"]);
                insertComponentTreeParam.Add("@Type", component["Type"]);
                insertComponentTreeParam.Add("@ComputerName", computerName);
                insertComponentTreeParam.Add("@UserName", userName);
                insertComponentTreeParam.Add("@ApplicationName", applicationName);

                // 表示名が空の場合はアプリケーション名を表示名とする
                if (!"".Equals(displayName))
                {
                    // Only the exact empty string switches to the application name; a null display
                    // name is stored as null.
                    insertComponentTreeParam.Add("@DisplayName", displayName);

                }
                else
                {
                    // With no display name given, the application name is what appears as the
                    // lock's display name.
                    insertComponentTreeParam.Add("@DisplayName", applicationName);
                }

                // ロック種別 1 として登録
                insertComponentTreeParam.Add("@LockType", 1.ToString());

                // Each call writes one lock row with type "1". Only the last call's return value
                // is kept.
                result = serverHandlingComponentLock.insertLockTable(insertComponentTreeParam);
            }

            log.DebugFormat("After insertLockTable;");

            // Returns the last insert's result, or 0 when the component list is empty.
            return result;
        }
    }
}
