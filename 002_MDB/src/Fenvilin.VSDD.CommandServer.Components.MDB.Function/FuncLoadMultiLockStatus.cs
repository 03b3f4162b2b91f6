/*
 * Reports the lock state of one or more components for the calling client, user and application,
 * as a list of lock-info dictionaries that each carry a "LockStatus" code. The list overload
 * resolves each path to a component ID, asks the per-ID overload for a code, and merges the codes:
 * 2 when any lock is held by someone else, otherwise 0, otherwise 3. It returns 1 early when the
 * first path can't be resolved or its own code is 1. The per-ID overload checks the component and,
 * if there is one, its related part through the private helper, and keeps the higher-priority
 * code. The helper reads the component tree and its lock rows from the lock handler that DBManager
 * supplies, and classifies them against the caller's own lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Shell;
using log4net;
using Fenvilin.VSDD.Components.Persistences;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// ロック情報を読み取る
    /// </summary>
    /// <remarks></remarks>
    public class FuncLoadMultiLockStatus : BaseFunction
    {

        // ===========================================================================
        // = Private Fields
        // ===========================================================================

        #region Private Fields

        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>デバッグ</summary>
        /// <remarks>デバッグモードフラグ</remarks>
        private Boolean isDebug = false;

        #endregion


        // ===========================================================================
        // = Constructors
        // ===========================================================================

        #region Constructors


        /// <summary>
        /// コンストラクタです。
        /// </summary>
        /// <param name="funcData">機能に渡されるデータ</param>
        /// <remarks></remarks>
        public FuncLoadMultiLockStatus(Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore.FuncData funcData)
            : base(funcData)
        {
        }

        #endregion


        // ===========================================================================
        // = Public Methods
        // ===========================================================================

        #region Public Methods


        /// <summary>
        /// ロック情報を読み取ります
        /// </summary>
        /// <param name="commandContext">コマンドコンテキスト</param>
        /// <param name="elementPathList">ロック情報を取得するコンポーネントのパスリスト</param>
        /// <param name="applicationName">アプリケーション名</param>
        /// <returns>ロック情報リスト</returns>
        /// <remarks></remarks>
        public IList<IDictionary<String, Object>> LoadMultiLockStatus(CommandContext commandContext,
            IList<String> elementPathList, String applicationName)
        {
            // A null list is rejected here; an empty list is not checked, so indexing element 0
            // below would throw ArgumentOutOfRangeException.
            if (elementPathList == null)
            {
                throw new ArgumentNullException("elementPathList");
            }

            // Result list; when the first component reports code 2 it is replaced by that
            // component's own list, and later components append to that same list object.
            IList<IDictionary<String, Object>> LockInfoList = new List<IDictionary<string, Object>>();
            Boolean hasLockedSomeone = false;
            Boolean hasUnlockable = false;

            String componentId = null;
            // The first path is treated differently from the rest: failing to resolve it, or a
            // code of 1 for it, ends the call, while later paths that fail are skipped silently.
            String path = elementPathList[0];

            Common.ComCheckExisting existingChecker = new Common.ComCheckExisting(FuncData);
            // CheckExisting returns the resolved component ID and a possibly rewritten path
            // through its out parameters, which overwrite componentId and path.
            if (!existingChecker.CheckExisting(commandContext, "ComponentVerify", null, path, out componentId, out path))
            {
                // Unresolvable first path: the caller gets a single entry holding only LockStatus
                // 1 and no lock details.
                LockInfoList.Add(new System.Collections.Generic.Dictionary<string, object> { { "LockStatus", 1 } });
                return LockInfoList;
            }

            List<IDictionary<string, object>> lockInfoListTmp = null;
            // Client and user names come from the FuncData passed to the constructor, so the
            // caller's identity is fixed per instance.
            Int32 lockStatus = LoadMultiLockStatus(commandContext, componentId, FuncData.ClientName, FuncData.UserName, applicationName, out lockInfoListTmp);
            if (lockStatus == 1)
            {
                LockInfoList.Add(new System.Collections.Generic.Dictionary<string, object> { { "LockStatus", 1 } });
                return LockInfoList;
            }
            else
            {
                // Codes other than 1 only raise flags here; the final code is decided after all
                // paths are scanned.
                if (lockStatus == 2)
                {
                    hasLockedSomeone = true;
                    // For code 2 the per-ID overload always returns a non-empty list, so this
                    // assignment takes the first component's lock entries as the start of the
                    // result.
                    LockInfoList = lockInfoListTmp;
                }
                else if (lockStatus == 0)
                {
                    hasUnlockable = true;
                }
            }

            // Later paths are scanned from index 1; a code of 1 for any of them is ignored rather
            // than ending the call.
            for (int i = 1; i < elementPathList.Count; i++)
            {
                string tmpComponentId = null;
                String tmppath = elementPathList[i];
                if (existingChecker.CheckExisting(commandContext, "ComponentVerify", null, tmppath, out tmpComponentId, out tmppath))
                {
                    lockStatus = LoadMultiLockStatus(commandContext, tmpComponentId, FuncData.ClientName, FuncData.UserName, applicationName, out lockInfoListTmp);
                    if (lockStatus == 2)
                    {
                        hasLockedSomeone = true;
                        // Entries from every component locked by others are appended, so the
                        // result can hold several rows for the same lock owner.
                        if (lockInfoListTmp != null)
                        {
                            foreach (var lockInfo in lockInfoListTmp)
                            {
                                LockInfoList.Add(lockInfo);
                            }
                        }
                    }
                    else if (lockStatus == 0)
                    {
                        hasUnlockable = true;
                    }
                }
            }

            // Merge rule for the whole batch: 2 beats 0, and 0 beats 3. For example, codes 0, 3, 2
            // for three paths give 2; codes 0 and 3 give 0; all 3 give 3.
            lockStatus = 3;

            if (hasLockedSomeone)
            {
                lockStatus = 2;
            }
            else if (hasUnlockable)
            {
                lockStatus = 0;
            }

            // With no lock entries, a single entry carrying only the merged code is returned so
            // the caller always gets at least one row.
            if (LockInfoList == null || LockInfoList.Count == 0)
            {
                LockInfoList.Add(new System.Collections.Generic.Dictionary<string, object> { { "LockStatus", lockStatus } });
            }
            else
            {
                // The merged batch code is stamped on every entry that has no LockStatus yet, so
                // all rows share the same overall code.
                foreach (var item in LockInfoList)
                {
                    if (!item.ContainsKey("LockStatus"))
                    {
                        item.Add("LockStatus", lockStatus);
                    }
                }
            }

            return LockInfoList;
        }
        #endregion


        /// <summary>
        /// ロック情報を読み取ります
        /// </summary>
        /// <param name="commandContext">コマンドコンテキスト</param>
        /// <param name="componentId">ロック情報を取得するコンポーネントのID</param>
        /// <param name="computerName">コンピュータ名</param>
        /// <param name="userName">ユーザー名</param>
        /// <param name="applicationName">アプリケーション名</param>
        /// <returns>ロック状態</returns>
        /// <remarks></remarks>
        public Int32 LoadMultiLockStatus(CommandContext commandContext,
       String componentId, String computerName, String userName, String applicationName, out List<IDictionary<String, Object>> LockInfoList)
        {
            // The out list starts as null and stays null unless a helper call or the merge below
            // supplies one.
            LockInfoList = null;
            String realId = Fenvilin.VSDD.Components.Component.GetRealId(componentId);
            int status = 0;

            List<IDictionary<string, object>> LockInfoListTmp = null;
            // The helper's list for the component itself is held in a separate variable so it can
            // replace the related part's list when the component's own code wins.
            status = loadMultiLockStatus(realId, computerName, userName, applicationName, out LockInfoListTmp);

            int statusRelated = 3;
            int retRelStatus = 3;
            var relatedTrackFunc = new FuncRelatedPart(FuncData);
            // FuncRelatedPart supplies the ID of a related part; when it is null or empty, only
            // the component's own code counts.
            var relatedId = relatedTrackFunc.GetRelatedID(realId);
            if (string.IsNullOrEmpty(relatedId))
            {
                // retRelStatus stays 3 in this case, so the merge below yields the component's own
                // code unchanged.
                statusRelated = status;
            }
            else
            {
                // The related part's lock entries go straight into the out list and remain there
                // unless the component's own code wins the merge.
                retRelStatus = loadMultiLockStatus(relatedId, computerName, userName, applicationName, out LockInfoList);
            }
            // Priority order is 1, then 2, then 0, then 3. For example, own code 0 with related
            // code 2 gives 2 and returns the related part's entries, while own code 2 with related
            // code 0 gives 2 with the component's own entries.
            if (status == 1 || retRelStatus == 1)
            {
                statusRelated = 1;
                if (status == 1)
                {
                    LockInfoList = LockInfoListTmp;
                }
            }
            else if (status == 2 || retRelStatus == 2)
            {
                statusRelated = 2;
                if (status == 2)
                {
                    LockInfoList = LockInfoListTmp;
                }
            }
            else if (status == 0 || retRelStatus == 0)
            {
                statusRelated = 0;
                if (status == 0)
                {
                    LockInfoList = LockInfoListTmp;
                } 
            }
            else
            {
                statusRelated = 3;
                if (status == 0)
                {
                    LockInfoList = LockInfoListTmp;
                }
            }
            // Returns one of 0, 1, 2 or 3; the list is non-empty only when the winning code is 2.
            return statusRelated;
        }

        #region Private Methods


        /// <summary>
        /// ロック情報を読み取ります
        /// </summary>
        /// <param name="componentId">ロック情報を取得するコンポーネントのID</param>
        /// <param name="computerName">コンピュータ名</param>
        /// <param name="userName">ユーザー名</param>
        /// <param name="applicationName">アプリケーション名</param>
        /// <returns>ロック情報リスト</returns>
        /// <remarks></remarks>
        private Int32 loadMultiLockStatus(String componentId, String computerName, String userName, String applicationName,
            out List<IDictionary<String, Object>> LockInfoList)
        {
            Int32 lockStatus;


            try
            {
                // Entry and exit are logged at debug level; the finally block logs the exit even
                // when parsing or the database calls throw.
                logger.DebugFormat("Before LoadLockStatus(componentId:{0}, computerName{1}, userName{2}, applicationName{3});", 
                    componentId, computerName, userName, applicationName);


                string realId = Fenvilin.VSDD.Components.Component.GetRealId(componentId);


                // The lock handler provides both queries used below: the component tree under the
                // ID, and the lock rows for a set of component IDs.
                IDbComponentLock handler = DBManager.GetServerHandlingComponentLock();
                List<Dictionary<String, String>> treeInfoList = handler.selectComponetTree(realId);
                Int32 treeCount = treeInfoList.Count;

                // No tree rows means the component is not found, reported as code 1 with no list.
                if (treeInfoList.Count == 0)
                {
                    LockInfoList = null;
                    return 1;
                }
                //ID 목록 취득
                StringBuilder idString = new StringBuilder();
                // Builds a SQL-style quoted, comma-separated ID list, doubling embedded single
                // quotes. For example, IDs A and B'C give 'A','B''C'.
                bool firstFlg = true;
                foreach (Dictionary<String, String> treeInfo in treeInfoList)
                {
                    if (firstFlg)
                    {
                        firstFlg = false;
                    }
                    else
                    {
                        idString.Append(",");
                    }
                    idString.Append("'");
                    // A null ComponentID value becomes an empty quoted string rather than being
                    // skipped.
                    idString.Append((treeInfo["ComponentID"] ?? string.Empty).Replace("'", "''"));
                    idString.Append("'");
                }

                //로크 정보 공통 변수
                Hashtable htLockInfoList = new Hashtable();
                // The ID list is passed as the value of the "[@ComponentID]" key in the parameter
                // table that the handler's lock query receives.
                htLockInfoList.Add("[@ComponentID]", idString.ToString());


                //ロック情報
                List<IDictionary<String, String>> lockInfoRecords = handler.selectLockComponentsByComponents(htLockInfoList);
                // No lock rows on any component in the tree gives code 3 and a null list.
                LockInfoList = null;
                if((lockInfoRecords == null) || (lockInfoRecords.Count == 0))
                {
                    return 3;
                }

                //自分のロックのタイプ
                int ownLockType = 0;
                int iStatus = 0;
                // Finds the caller's own lock by matching computer, user and application names
                // case-insensitively; if several rows match, the last one's LockType wins, and a
                // non-numeric LockType makes Int32.Parse throw FormatException.
                foreach (IDictionary<String, String> i in lockInfoRecords)
                {
                    if (i["ComputerName"].Equals(computerName, StringComparison.OrdinalIgnoreCase)
                        && i["UserName"].Equals(userName, StringComparison.OrdinalIgnoreCase)
                        && i["ApplicationName"].Equals(applicationName, StringComparison.OrdinalIgnoreCase))
                    {
                        ownLockType = Int32.Parse(i["LockType"]);
                    }
                }

                // ownLockType 0 means the caller holds no lock in the tree: every other lock row
                // is reported, and the result is 2 if any remain after filtering, otherwise 3.
                if (ownLockType == 0)
                {
                    foreach (IDictionary<String, String> i in lockInfoRecords)
                    {

                        // A type-2 row is left out only when both the caller's application and the
                        // row's application are listed in AllowUpdateAppNameOnLocked.
                        if(ComponentFunctions.GetContainsIgnoreCase(Fenvilin.VSDD.Commons.vSDDInfo.AllowUpdateAppNameOnLocked, applicationName)
                            && ComponentFunctions.GetContainsIgnoreCase(Fenvilin.VSDD.Commons.vSDDInfo.AllowUpdateAppNameOnLocked, i["ApplicationName"].ToString()))
                        {
                            var lockTypeParent = 1;
                            // If LockType can't be parsed, TryParse sets the value to 0 despite
                            // the initial 1, so the row is not skipped.
                            int.TryParse(i["LockType"], out lockTypeParent);
                            if (lockTypeParent == 2)
                            {
                                continue;
                            }
                        }

                        if (LockInfoList == null)
                        {
                            LockInfoList = new List<IDictionary<String, Object>>();
                        }
                        // Each reported entry copies only the owner and timing fields; LockStatus
                        // is added later by the list overload.
                        IDictionary<String, Object> lockInfo = new System.Collections.Generic.Dictionary<String, Object>();
                        lockInfo.Add("ComputerName", i["ComputerName"]);
                        lockInfo.Add("UserName", i["UserName"]);
                        lockInfo.Add("CreationTime", i["CreationTime"]);
                        lockInfo.Add("ApplicationName", i["ApplicationName"]);
                        lockInfo.Add("DisplayName", i["DisplayName"]);
                        LockInfoList.Add(lockInfo);


                        if (iStatus == 0)
                        {
                            iStatus = Int32.Parse(i["LockType"]);
                        }
                        else if (iStatus == 2)
                        {
                            Int32 lockType = Int32.Parse(i["LockType"]);
                            if (lockType == 1 || lockType == 3)
                            {
                                iStatus = lockType;
                            }
                        }
                        else if (iStatus == 1)
                        {
                            Int32 lockType = Int32.Parse(i["LockType"]);
                            if (lockType == 3)
                            {
                                iStatus = lockType;
                            }
                        }
                    }
                    if (LockInfoList != null && LockInfoList.Count > 0)
                    {
                        return 2;
                    }
                    else
                    {
                        return 3;
                    }
                    
                }
                else if (ownLockType == 2)
                {
                    // The caller holds a type-2 lock: only other owners' type-1 or type-3 locks
                    // are reported, giving 2; if none exist the result is 0.
                    foreach (IDictionary<String, String> i in lockInfoRecords)
                    {
                        // A row counts as another owner's when any one of the three names differs,
                        // ignoring case.
                        if (!i["ComputerName"].Equals(computerName, StringComparison.OrdinalIgnoreCase)
                            || !i["UserName"].Equals(userName, StringComparison.OrdinalIgnoreCase)
                            || !i["ApplicationName"].Equals(applicationName, StringComparison.OrdinalIgnoreCase))
                        {
                            Int32 lockType = Int32.Parse(i["LockType"]);
                            if (lockType == 1 || lockType == 3)
                            {
                                if (LockInfoList == null)
                                {
                                    LockInfoList = new List<IDictionary<String, Object>>();
                                }
                                IDictionary<String, Object> lockInfo = new System.Collections.Generic.Dictionary<String, Object>();
                                lockInfo.Add("ComputerName", i["ComputerName"]);
                                lockInfo.Add("UserName", i["UserName"]);
                                lockInfo.Add("CreationTime", i["CreationTime"]);
                                lockInfo.Add("ApplicationName", i["ApplicationName"]);
                                lockInfo.Add("DisplayName", i["DisplayName"]);
                                LockInfoList.Add(lockInfo);
                                iStatus = lockType;
                            }
                        }
                    }
                    if (LockInfoList != null && LockInfoList.Count > 0)
                    {
                        return 2;
                    }
                    else
                    {
                        return 0;
                    }

                    
                }
                else if (ownLockType == 1 || ownLockType == 3)
                {
                    // A caller holding a type-1 or type-3 lock gets code 0 and no list, whatever
                    // other rows exist.
                    lockStatus = 0;
                }
                else
                {
                    // Any other LockType value for the caller's own lock gives code 3 and no list.
                    lockStatus = 3;
                }
            }
            finally
            {
                logger.Debug("After LoadLockStatus();");
            }

            return lockStatus;
        }


        #endregion
    }
}
