/*
 * Forcibly removes lock rows for each listed component together with its whole tree. For each id
 * it first checks whether a lock exists. Only then does it fetch the tree and delete the lock rows
 * through the ComDeleteLockTableByComponents overload that takes no computer, user or application
 * arguments.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Components;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// 引数のリストに従って、指定コンポーネント以下のロックを強制的に解除する。
    /// ロックコンポーネント一括解除から使用される。
    /// </summary>
    public class FuncUnLockComponentListCompulsorily : BaseFunction
    {
        private static readonly log4net.ILog log =
            log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        public FuncUnLockComponentListCompulsorily(FuncData funcData) : base(funcData)
        {
        }

        /// <summary>
        /// UnLockComponentListCompulsorily
        /// ロック解除
        /// </summary>
        /// <param name="commandContext">commandContext</param>
        /// <param name="componentIdList">解除するComponentのComponentIDリスト</param>
        /// <returns>int</returns>
        /// 0:成功
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int UnLockComponentListCompulsorily(CommandContext commandContext, List<string> componentIdList)
        {
            // A null list throws at once; an empty list runs no queries and returns 0.
            if (componentIdList == null)
            {
                throw new ArgumentNullException("componentIdList");
            }

            try
            {
                log.DebugFormat("Before UnLockComponentListCompulsorily();");

                int lockCount = 0;
                IDbComponentLock componentLock = this.DBManager.GetServerHandlingComponentLock();
                ComDeleteLockTableByComponents cmnDeleteLockTableByComponents =
                    new ComDeleteLockTableByComponents(FuncData);

                foreach (string targetId in componentIdList)
                {
                    // Each entry is normalized with GetRealId before the lock check and the tree
                    // lookup.
                    string id = Component.GetRealId(targetId);
                    bool existLock = componentLock.existComponetLock(id);
                    // Components without a lock are skipped, so their trees are never queried.
                    if (existLock == true)
                    {
                        List<Dictionary<string, string>> components = componentLock.selectComponetTree(id);
                        lockCount += cmnDeleteLockTableByComponents.deleteLockTableByComponents(components);
                    }
                }

                // The result is 0 whenever the loop completes; exceptions from the handlers
                // propagate to the caller after the finally block logs.
                return 0;
            }
            finally
            {
                log.Debug("After UnLockComponentListCompulsorily();");
            }
        }
    }
}
