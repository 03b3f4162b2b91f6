/*
 * Locks a component on behalf of the current session. Both overloads end up in
 * `FuncLockComponentTree.LockComponentTree`, called with the client, user and application names
 * held in `FuncData`; its result code is returned unchanged.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    using log4net;
    using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
    using Fenvilin.VSDD.CommandServer.Engine;
    using Fenvilin.VSDD.Components;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// ロック処理クラス
    /// </summary>
    public class FuncLockComponent : BaseFunction
    {
        /// <summary>ロガー</summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// プログラムロック処理クラスのインスタンスを初期化します。
        /// </summary>
        /// <param name="funcData">ファンクションデータ。</param>
        public FuncLockComponent(FuncData funcData)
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
        public int LockComponent(CommandContext commandContext, string componentId, string applicationName)
        {
            // Forwards to the four-argument overload.
            return this.LockComponent(commandContext, componentId, FuncData.ClientName, FuncData.UserName);
        }

        /// <summary>
        /// ロック処理
        /// </summary>
        /// <param name="commandContext">コマンドコンテキスト</param>
        /// <param name="componentId">コンポーネントID</param>
        /// <param name="computerName">コンピュータ名</param>
        /// <param name="userName">ユーザー名</param>
        /// <returns>実行結果</returns>
        public int LockComponent(
            CommandContext commandContext,
            string componentId,
            string computerName,
            string userName
            )
        {
            // Logs the `FuncData` names, which are the values actually sent on to the tree lock.
            log.InfoFormat("LockComponent -> LockComponentTree(componentId : {0}, computerName : {1}, userName : {2}, applicationName : {3});",
                componentId, FuncData.ClientName, FuncData.UserName, FuncData.ApplicationName);
            FuncLockComponentTree funcLockComponentTree = new FuncLockComponentTree(FuncData);
            // A new `FuncLockComponentTree` shares this call's `FuncData`. Its return value, 0 or
            // 2, is this method's result.
            return funcLockComponentTree.LockComponentTree(commandContext, componentId, FuncData.ClientName, FuncData.UserName, FuncData.ApplicationName);
        }
    }
}
