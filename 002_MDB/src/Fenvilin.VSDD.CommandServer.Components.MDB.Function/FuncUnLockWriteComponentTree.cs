/*
 * Releases the caller's write locks on a component tree and reports whether other clients still
 * hold locks. Missing computer, user or application names are filled from FuncData. Unlike the
 * open-lock release, there is no setting check, so the release always runs. The lock targets for
 * the component and level are collected. Lock rows for the caller are deleted with mode value 1.
 * Shared-reference locks (LockType 3) in the collected list are rewritten to LockType 2. The
 * result is 2 when isLockedOther finds another holder, else 0.
 */
using System;
using System.Collections;

using log4net;

using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// FuncUnLockWriteComponentTree
    /// </summary>  
    public class FuncUnLockWriteComponentTree : BaseFunction
    {
        private static readonly ILog log =
            LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The tree level for the current call, overwritten at the start of every full-argument
        /// call.
        /// </summary>
        private ComponentLevel _componentLevel;
        protected ComponentLevel componentLevel { get { return _componentLevel; } set { _componentLevel = value; } }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="funcData">FuncData</param>
        public FuncUnLockWriteComponentTree(FuncData funcData)
            : base(funcData)
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public int UnLockWriteComponentTree(CommandContext commandContext, string componentId)
        {
            // Null identity values are replaced with the FuncData client, user and application
            // names in the full overload.
            return UnLockWriteComponentTree(commandContext, null, null, null, componentId);
        }

        public int UnLockWriteComponentTree(CommandContext commandContext, string computerName, string userName, string applicationName, string componentId)
        {
            // Level 0 is cast to ComponentLevel in the full overload.
            return UnLockWriteComponentTree(commandContext, computerName, userName, applicationName, componentId, 0);
        }

        //ツリーレベルの指定の対応としてコンストラクタ化しないほうがよいと決定し、完全引数付ロジックを新規作成しました。
        public int UnLockWriteComponentTree(CommandContext commandContext, string computerName, string userName, string applicationName, string componentId, int cLevel)
        {
            // The integer is cast without a range check.
            componentLevel = (ComponentLevel)cLevel;

            if (computerName == null)
            {
                computerName = this.FuncData.ClientName;
            }

            if (userName == null)
            {
                userName = this.FuncData.UserName;
            }

            if (applicationName == null)
            {
                applicationName = this.FuncData.ApplicationName;
            }

            try
            {
                log.DebugFormat("Before UnLockWriteComponentTree(componentId:{0}, computerName:{1}, userName:{2}, applicationName:{3});", componentId, computerName, userName, applicationName);

                int reVal = 0;

                ComComponentLock comCompLock = new ComComponentLock(this.FuncData);

                //component_lock削除対象を取得
                List<Dictionary<String, Object>> lckList
                                    = comCompLock.GetLockTargetComponents(componentId, componentLevel);

                //component_lock削除SQL発行
                ComDeleteLockTableByComponents comDelLock = new ComDeleteLockTableByComponents(this.FuncData);
                comDelLock.deleteLockTableByComponents(lckList,
                                        computerName, userName, applicationName,
                                        1);

                Hashtable updParam = new Hashtable();

                IDbComponentLock dbComLock = DBManager.GetServerHandlingComponentLock();

                //削除対象から共用参照判定(LOCK_TYPE = 3)は残す
                //共用参照のLOCK_TYPEを書き戻し
                foreach (Dictionary<String, Object> vsdDict in lckList)
                {
                    // LockType must be a boxed int or the cast throws InvalidCastException.
                    int lType = (int)vsdDict["LockType"];

                    if (3 == lType)
                    {
                        updParam.Clear();

                        updParam.Add("@ComponentID", vsdDict["ComponentID"]);
                        updParam.Add("@ComputerName", computerName);
                        updParam.Add("@UserName", userName);
                        updParam.Add("@ApplicationName", applicationName);

                        // Shared-reference locks are written back as the string "2" here, where
                        // the open-lock release writes "1".
                        updParam.Add("@LockType", 2.ToString());

                        dbComLock.UpdateLockType(updParam);
                    }
                }

                Dictionary<String, Object> cont;
                // Any lock still held by a different computer, user or application on the target
                // list yields 2.
                if (comCompLock.isLockedOther(lckList, computerName, userName, applicationName, out cont))
                {
                    reVal = 2;
                }

                return reVal;
            }
            finally
            {
                log.Debug("After UnLockWriteComponentTree();");
            }
        }
    }
}
