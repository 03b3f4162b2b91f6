/*
 * Reports lock status for the items under a folder. The folder key is resolved to a folder ID
 * first, then the work is handed to `ComLoadLockStatusInFolderTree` with the caller's computer,
 * user and application names.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    using System;
    using System.Runtime.CompilerServices;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Accessor;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
    using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
    using Fenvilin.VSDD.CommandServer.Engine;
    using Fenvilin.VSDD.Components;
    using Fenvilin.VSDD.Components.Persistences;
    using Fenvilin.VSDD.Shell;
    using Fenvilin.VSDD.Commons;

    /// <summary>
    /// フォルダツリー配下ロック状態取得クラス
    /// </summary>
    public class FuncLoadLockStatusInFolderTree : BaseFunction
    {
        /// <summary>ロガー</summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// フォルダツリー配下ロック状態取得処理クラスのインスタンスを初期化します。
        /// </summary>
        /// <param name="funcData">ファンクションデータ。</param>
        public FuncLoadLockStatusInFolderTree(FuncData funcData) : base(funcData)
        {
        }

        /// <summary>
        /// フォルダツリー配下ロック状態取得処理
        /// </summary>
        /// <param name="ctx">コマンドコンテキスト。</param>
        /// <param name="folderKey">フォルダ キー。</param>
        /// <param name="computerName">コンピュータ名。</param>
        /// <param name="userName">ユーザー名。</param>
        /// <param name="applicationName">アプリケーション名。</param>
        public int LoadLockStatusInFolderTree(
            CommandContext ctx,
            IEntityKey folderKey,
            string computerName,
            string userName,
            string applicationName)
        {
            if (folderKey == null)
            {
                throw new ArgumentNullException("folderKey");
            }

            var dbfolder = this.DBManager.GetServerHandlingFolder();

            //フォルダIDが指定無しのときはパス名から算出
            if (String.IsNullOrEmpty(folderKey.Handle))
            {
                // When the handle is null or empty, it is looked up from the path and written back
                // into the caller's key object, so the caller sees the resolved ID afterwards.
                folderKey.Handle = dbfolder.FindFolderId(folderKey.Path);
            }

            var comLoadLockStatusInFolderTree =
                new ComLoadLockStatusInFolderTree(this.FuncData);

            // Whatever integer status the helper returns is passed through unchanged.
            return comLoadLockStatusInFolderTree.LoadLockStatusInFolderTree(
                                                        folderKey,
                                                        computerName,
                                                        userName,
                                                        applicationName
                                                    );
        }
    }
}
