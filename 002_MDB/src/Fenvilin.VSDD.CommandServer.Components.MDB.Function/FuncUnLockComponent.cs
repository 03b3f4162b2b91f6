/*
 * Releases a component lock by passing the request to FuncUnLockComponentTree, which works on the
 * whole component tree. Both overloads end in that same call, and the client name, user name and
 * application name sent on are taken from FuncData.
 */
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Stores;
using Fenvilin.VSDD.Components.Constants;
using Fenvilin.VSDD.CommandServer.Engine;
using System.Runtime.CompilerServices;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// Summary description for FuncUnLockComponent
    /// <生産システム向け>
    /// 金型コンポーネントのロックを解除する関数
    /// 【参考情報】
    /// Ver1.24；2009/03/08現在の実装について
    /// 借り込みサーバ・クォーラム型に対応していません。
    /// 将来的にはVCSを通じた呼び出しが求められます。
    /// </summary>
    public class FuncUnLockComponent : BaseFunction
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public FuncUnLockComponent(FuncData funcData) : base(funcData) { }

        /// <summary>
        /// UnLockComponent
        /// ロック解除
        /// </summary>
        /// <param name="commandContext">commandContext</param>
        /// <param name="componentId">解除するComponentのフルパス</param>
        /// <param name="applicationName">呼出したApplication名</param>
        /// <returns>int</returns>
        /// 0:成功
        /// 2:解除可能なロックなし
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int UnLockComponent(CommandContext commandContext, string componentId, string applicationName)
        {
            // Synchronized takes a lock on this instance, so concurrent calls on the same object
            // run one at a time. The call is delegated with FuncData.ClientName and
            // FuncData.UserName as the computer and user names.
            return UnLockComponent(commandContext, componentId, FuncData.ClientName, FuncData.UserName);
        }

        /// <summary>
        /// UnLockComponent
        /// ロック解除
        /// </summary>
        /// <param name="commandContext">commandContext</param>
        /// <param name="componentId">ComponentのID</param>
        /// <param name="computerName">呼出したComputer名</param>
        /// <param name="userName">呼出したUser名</param>
        /// <returns>int</returns>
        /// 0:成功
        /// 2:解除可能なロックなし
        public int UnLockComponent(CommandContext commandContext, string componentId, string computerName, string userName)
        {

            // The log line shows the FuncData values, because those are the ones passed to the
            // tree release.
            log.InfoFormat("UnLockComponent -> UnLockComponentTree(componentId : {0}, computerName : {1}, userName : {2}, applicationName : {3});",
                componentId, FuncData.ClientName, FuncData.UserName, FuncData.ApplicationName);
            FuncUnLockComponentTree funcUnLockComponentTree = new FuncUnLockComponentTree(FuncData);
            // Returns the tree release code unchanged: 0, 2 or 4 as set by UnLockComponentTree.
            return funcUnLockComponentTree.UnLockComponentTree(commandContext, componentId, FuncData.ClientName, FuncData.UserName, FuncData.ApplicationName);
        }
    }
}
