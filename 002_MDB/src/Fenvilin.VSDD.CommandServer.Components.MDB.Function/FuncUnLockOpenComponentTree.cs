/*
 * Releases the caller's open locks on a component tree and reports whether other clients still
 * hold locks. Missing computer, user or application names are filled from FuncData. Nothing is
 * done when the loaded open-lock setting is 0. Otherwise the lock targets for the component and
 * level are collected. Lock rows for the caller are deleted with mode value 2. Shared-reference
 * locks (LockType 3) in the collected list are rewritten to LockType 1. The result is 2 when
 * isLockedOther finds another holder, else 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Components.MDB;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// FuncUnLockOpenComponentTree
    /// </summary>
    public class FuncUnLockOpenComponentTree : BaseFunction
    {
        private static readonly log4net.ILog log =
            log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The tree level for the current call. It is overwritten at the start of every
        /// full-argument call, so it carries nothing between calls.
        /// </summary>
        private ComponentLevel _componentLevel;
        protected ComponentLevel componentLevel { get { return _componentLevel; } set { _componentLevel = value; } }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="funcData">FuncData</param>
        public FuncUnLockOpenComponentTree(FuncData funcData)
            : base(funcData)
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public int UnLockOpenComponentTree(CommandContext commandContext, string componentId)
        {
            // Passing null identity values makes the full overload use the client, user and
            // application names from FuncData.
            return UnLockOpenComponentTree(commandContext, null, null, null, componentId);
        }

        public int UnLockOpenComponentTree(CommandContext commandContext, string computerName, string userName, string applicationName, string componentId)
        {


            // Level 0 is cast to ComponentLevel in the full overload.
            return UnLockOpenComponentTree(commandContext, computerName, userName, applicationName, componentId, 0);
        }

        //ツリーレベルの指定の対応としてコンストラクタ化しないほうがよいと決定し、完全引数付ロジックを新規作成しました。
        public int UnLockOpenComponentTree(CommandContext commandContext, string computerName, string userName, string applicationName, string componentId, int cLevel)
        {
            // The integer is cast without a range check, so any value reaches
            // GetLockTargetComponents.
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
                log.DebugFormat("Before UnLockOpenComponentTree(componentId:{0}, computerName:{1}, userName:{2}, applicationName:{3});", componentId, computerName, userName, applicationName);

                int reVal = 0;

                FuncLoadOpenLockSetting funcLoadOpenLockSetting = new FuncLoadOpenLockSetting(this.FuncData);
                int openLockSetting = funcLoadOpenLockSetting.LoadOpenLockSetting(commandContext);

                // With the open-lock setting at 0, the method returns 0 without reading or
                // deleting any lock.
                if (openLockSetting == 0)
                {
                    return 0;
                }

                ComComponentLock comCompLock = new ComComponentLock(this.FuncData);

                //component_lock削除対象を取得
                List<Dictionary<String, Object>> lckList
                                    = comCompLock.GetLockTargetComponents(componentId, componentLevel);

                //component_lock削除SQL発行
                ComDeleteLockTableByComponents comDelLock = new ComDeleteLockTableByComponents(this.FuncData);

                comDelLock.deleteLockTableByComponents(lckList,
                                    computerName, userName, applicationName,
                                    2);

                Hashtable updParam = new Hashtable();

                IDbComponentLock dbComLock = DBManager.GetServerHandlingComponentLock();

                //削除対象から共用参照判定(LOCK_TYPE = 3)は残す
                //共用参照のLOCK_TYPEを書き戻し
                foreach (Dictionary<String, Object> vsdDict in lckList)
                {
                    // LockType must be a boxed int in each dictionary, or the unboxing cast throws
                    // InvalidCastException.
                    int lType = (int)vsdDict["LockType"];

                    if (3 == lType)
                    {
                        // One Hashtable is reused for every update, so it is cleared before each
                        // set of parameters is added.
                        updParam.Clear();

                        updParam.Add("@ComponentID", vsdDict["ComponentID"]);
                        updParam.Add("@ComputerName", computerName);
                        updParam.Add("@UserName", userName);
                        updParam.Add("@ApplicationName", applicationName);

                        // The new lock type is passed as the string "1".
                        updParam.Add("@LockType", 1.ToString());

                        dbComLock.UpdateLockType(updParam);
                        
                    }
                }

                Dictionary<String, Object> cont;
                // The other-holder check runs on the same target list after the delete and
                // rewrite. Its contact details are not used here.
                if (comCompLock.isLockedOther(lckList, computerName, userName,applicationName,out cont))
                {
                    reVal = 2;
                }

                return reVal;
            }
            finally
            {
                log.Debug("After UnLockOpenComponentTree();");
            }
        }
    }
}
