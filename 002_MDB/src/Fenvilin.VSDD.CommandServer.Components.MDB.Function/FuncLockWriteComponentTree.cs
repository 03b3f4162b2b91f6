/*
 * Places an edit (write) lock on a component and on the components GetLockTargetComponents returns
 * for the given level, and reports the result under "LockStatus". The shorter overloads default
 * the client values and the level, then call the seven-argument one. Unlike the open lock, no lock
 * setting is consulted, so write locking always runs. Targets are gathered, isLockedOther is
 * called with its extra flag set to true, and lock rows are written with mode 1 only when no other
 * client holds a target. Status 0 means the lock was set, 1 means there are no components, and 2
 * means another client holds a target.
 */
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Components;
using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{

    [CLSCompliant(false)]
    public class FuncLockWriteComponentTree : BaseFunction
    {
        /// <summary>
        /// Level from the latest call, cast from cLevel and passed to GetLockTargetComponents; each
        /// call overwrites it.
        /// </summary>
        private ComponentLevel _componentLevel;

        protected ComponentLevel componentLevel
        {
            get { return this._componentLevel; }
            set { this._componentLevel = value; }
        }

        public FuncLockWriteComponentTree(DataStore.FuncData funcData) : base(funcData) { }


        /// <summary>
        /// ユーザーが指定した部品単体およびその子部品に 編集(Write) ロックを設定する。
        /// </summary>
        /// <param name="commandContext">The command context.</param>
        /// <param name="componentId">部品のComponentId</param>
        /// <param name="displayName">表示名</param>
        /// <returns>Lock結果一覧</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public Dictionary<string, object> LockWriteComponentTree(CommandContext commandContext, string componentId, string displayName)
        {
            // Null client values make the full overload use FuncData's client, user and
            // application names.
            return LockWriteComponentTree(commandContext, null, null, null, componentId, displayName);
        }

        /// <summary>
        /// ユーザーが指定した部品単体およびその子部品に 編集(Write) ロックを設定する。
        /// </summary>
        /// <param name="commandContext">The command context.</param>
        /// <param name="computerName">Client Machine Name</param>
        /// <param name="userName">Client User Name</param>
        /// <param name="applicationName">Client Application Name</param>
        /// <param name="componentId">部品のComponentId</param>
        /// <param name="displayName">Display Name</param>
        /// <returns>ComponentID and Key 一覧</returns>
        public Dictionary<string, object> LockWriteComponentTree(CommandContext commandContext, string computerName, string userName, string applicationName, string componentId, string displayName)
        {
            // When no level is given, 0 cast to ComponentLevel is used.
            return LockWriteComponentTree(commandContext, computerName, userName, applicationName, componentId, displayName, 0);
        }

        /// <summary>
        /// ユーザーが指定した部品単体およびその子部品に 編集(Write) ロックを設定する。
        /// </summary>
        /// <param name="commandContext">The command context.</param>
        /// <param name="computerName">Client Machine Name</param>
        /// <param name="userName">Client User Name</param>
        /// <param name="applicationName">Client Application Name</param>
        /// <param name="componentId">部品のComponentId</param>
        /// <param name="displayName">Display Name</param>
        /// <param name="cLevel">(int)ComponentLevel</param>
        /// <returns>ComponentID and Key 一覧</returns>
        public Dictionary<string, object> LockWriteComponentTree(CommandContext commandContext, string computerName, string userName, string applicationName, string componentId, string displayName, int cLevel)
        {
            //引数を保持する
            componentLevel = (ComponentLevel)cLevel;

            // Only null triggers a default; an empty string is kept as given.
            if (computerName == null)
            {
                computerName = FuncData.ClientName;
            }
            if (userName == null)
            {
                userName = FuncData.UserName;
            }
            if (applicationName == null)
            {
                applicationName = FuncData.ApplicationName;
            }

            Dictionary<string, object> ret = null;

            try
            {
                log.DebugFormat("Before LockWriteComponentTree(componentId:{0}, computerName{1}, userName{2}, applicationName{3}, displayName{4});",
                            componentId, computerName, userName, applicationName, displayName);

                // There is no lock-setting check before this point, so a write lock is always
                // attempted.
                var compLock = new ComComponentLock(FuncData);

                //ロック対象の部品リストを取得
                List<Dictionary<string, object>> list = compLock.GetLockTargetComponents(componentId, componentLevel);

                // if list == 0 → 部品なし
                if (list.Count == 0)
                {
                    // 実体なしをreturn
                    ret = new Dictionary<string, object>();
                    // Status 1 when GetLockTargetComponents finds no components.
                    ret.Add("LockStatus", 1);
                    return ret;
                }

                // if Loack 取得されているいないかを判定
                if (compLock.isLockedOther(list, computerName, userName, applicationName, out ret, true))
                {
                    // 制約解除に失敗をreturn
                    if (ret == null)
                    {
                        // isLockedOther may supply details through ret; the status is added to
                        // that dictionary, or to a new one when it supplied none.
                        ret = new Dictionary<string, object>();
                    }
                    ret.Add("LockStatus", 2);
                    return ret;

                }
                else
                {
                    // ロックを取得
                    var compLock2 = new ComComponentLock(FuncData);
                    // A separate ComComponentLock writes the lock rows with mode 1, the value this
                    // class uses for write locks.
                    compLock2.SetLockTable(list, computerName, userName, applicationName, displayName, 1);
                    if (ret == null)
                    {
                        ret = new Dictionary<string, object>();
                    }
                    // 制約解除成功Returnコード
                    ret.Add("LockStatus", 0);
                    // On success, any details isLockedOther placed in ret are kept alongside the
                    // status.
                    return ret;
                }
            }
            finally
            {
                // Logged on every exit, including the early return and any exception.
                log.Debug("After LockWriteComponentTree();");
            }
        }

        #region Field
        private static readonly ILog log = LogManager.GetLogger(
            MethodBase.GetCurrentMethod().DeclaringType);
        #endregion Field
    }
}
