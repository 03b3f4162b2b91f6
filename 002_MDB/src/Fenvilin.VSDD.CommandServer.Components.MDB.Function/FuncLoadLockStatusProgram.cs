/*
 * Handles the lock-status request for a program. It logs the call, converts the program ID to its
 * real ID with `Program.GetRealId` and returns a status code; every path that completes returns 0.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    using System.Diagnostics;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
    using Fenvilin.VSDD.CommandServer.Engine;
    using Fenvilin.VSDD.Components;
    using Fenvilin.VSDD.Shell;

    /// <summary>
    /// プログラム群ロック状態取得クラス
    /// </summary>
    public class FuncLoadLockStatusProgram : BaseFunction
    {
        /// <summary>ロガー</summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// プログラム群ロック状態取得処理
        /// </summary>
        /// <param name="funcData">ファンクションデータ</param>
        public FuncLoadLockStatusProgram(FuncData funcData) : base(funcData)
        {
        }

        /// <summary>
        /// ロック状態取得
        /// </summary>
        /// <param name="commandContext">コマンドコンテキスト</param>
        /// <param name="programId">プログラムID</param>
        /// <param name="computerName">コンピュータ名</param>
        /// <param name="userName">ユーザ名</param>
        /// <param name="applicationName">アプリケーション名</param>
        /// <returns>実行結果</returns>
        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        public int LoadLockStatusProgram(CommandContext commandContext, string programId, string computerName, string userName, string applicationName)
        {
            // Logs on entry, again with the arguments inside the `try`, and a third time in
            // `finally`, which runs even if `GetRealId` throws.
            log.Debug("Before LoadLockStatusProgram();");
            try
            {
                log.DebugFormat("Before LoadLockStatusProgram(programId:{0}, computerName{1}, userName{2}, applicationName{3});",
                    programId, computerName, userName, applicationName);

                // プログラムIDのRealIdを取得しておく
                programId = Program.GetRealId(programId);

                // This is the only return value, whatever the arguments are.
                return 0;
            }
            finally
            {
                log.Debug("After LoadLockStatusProgram();");
            }
        }
    }
}
