/*
 * Runs the service's startup background checks in-process by calling its static methods directly.
 * The tests cover auto-delete task sync with the setting, removal of Vault leftovers after a
 * backup, and the registry restore flag that blocks auto delete. They also cover the SQL Server
 * watch and licence threads. Log output is captured in a MemoryAppender so that Logged can look
 * for exact messages, and WaitFor polls for effects of the background threads.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.Shell;
using log4net.Appender;
using log4net.Config;
using Microsoft.Win32;
using Xunit;
using Service = Fenvilin.VSDD.VsddWcfService.VsddWcfService;

namespace Fenvilin.VSDD.Tests
{
    /// <summary>
    /// J0 サービス起動時のスレッド: 自動削除タスク、バックアップ後のVault削除、SQL Server監視、リストア状態、ライセンス
    /// </summary>
    public class ServiceThreadTests
    {
        /// <summary>
        /// One appender for the whole test class, configured once by the static constructor, so it
        /// collects every log event from then on.
        /// </summary>
        private static readonly MemoryAppender logs = new MemoryAppender();

        static ServiceThreadTests()
        {
            BasicConfigurator.Configure(logs);
        }

        public ServiceThreadTests()
        {
            // xUnit creates a new instance for each test, so this runs before every test.
            Hosts.OnPath();
        }

        [Fact]
        public void AutoDeleteTaskFollowsTheSetting()
        {
            // kept is a backup copy of the task file so that the disabled case can put the task
            // back before checking that it is removed.
            string task = Hosts.TaskFile("Fenvilin-VPSS3i-AutoRecycler"), kept = task + ".kept";
            Assert.Equal(true, Vsdd.Call("SaveAutoDeleteSetting", new vSDDAutoDeleteSetting { autoDeleteEnable = true, settingDeleteDays = 7 }));
            // 有効な設定: 消えたタスクを登録し直す
            File.Copy(task, kept, true);
            File.Delete(task);
            // With auto delete enabled, the check registers the task again, which recreates the
            // missing task file.
            Service.CheckAutoDeleteTaskSetting();
            Assert.True(File.Exists(task));

            // 無効な設定: 残っているタスクを削除する
            Vsdd.Call("SaveAutoDeleteSetting", new vSDDAutoDeleteSetting { autoDeleteEnable = false, settingDeleteDays = 7 });
            File.Copy(kept, task, true);
            Service.CheckAutoDeleteTaskSetting();
            Assert.False(File.Exists(task));
        }

        [Fact]
        public void VaultFilesLeftFromABackupAreDeletedOnceTheBackupEnds()
        {
            string file = Path.Combine(Path.GetTempPath(), Vsdd.NewName("vault")), dir = file + ".dir";
            File.WriteAllText(file, "x");
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            File.WriteAllText(Path.Combine(dir, "sub", "a.1"), "x");
            // 前回のバックアップ中に削除されたファイルの一覧 (Vaultが削除を保留したもの)
            BackupRestoreRunningState.AddBackUpMdbVaultList(file);
            BackupRestoreRunningState.AddBackUpMdbVaultList(dir);

            // Both the file and the directory with its contents are deleted, and the pending list
            // is emptied.
            Service.CheckBackupMdbVault();
            Assert.False(File.Exists(file));
            Assert.False(Directory.Exists(dir));
            Assert.Empty(BackupRestoreRunningState.LoadBackUpMdbVaultList());
        }

        [Fact]
        public void RestoreFlagInRegistryStopsTheAutoDelete()
        {
            Vsdd.Call("SaveAutoDeleteSetting", new vSDDAutoDeleteSetting { autoDeleteEnable = false, settingDeleteDays = 0 });
            // The restore thread watches the registry: a flag of "1" sets the restore state, and
            // DeleteFolderAutomatically then returns false.
            Service.StartRestoreResistryThread();
            SetRestoreRunning("1");
            try
            {
                Assert.True(WaitFor(() => BackupRestoreRunningState.restoreRunnningState));
                Assert.Equal(false, Vsdd.Call("DeleteFolderAutomatically"));
            }
            finally
            {
                // Clearing the flag in finally keeps a failed assert from leaving auto delete
                // blocked for later tests.
                SetRestoreRunning("0");
            }
            Assert.True(WaitFor(() => !BackupRestoreRunningState.restoreRunnningState));
            // Once the thread has seen the cleared flag, auto delete runs again and returns true.
            Assert.Equal(true, Vsdd.Call("DeleteFolderAutomatically"));
        }

        [Fact]
        public void SqlServerIsWatchedAndLicenceIsNeverConfirmed()
        {
            Service.StartSQLServerServiceThread();
            Service.StartLicenceCheckThread();
            // Both threads log asynchronously, so the test waits until both messages are present.
            Assert.True(WaitFor(() => Logged("SQL Server connected") && Logged("Licence could not be confirmed")));
            Assert.False(Service.IsLicensed);
            // ライセンスを確認できなくてもコマンドは実行できる
            Assert.Equal(true, Vsdd.Call("ConnectionTest", "id"));
        }

        private static void SetRestoreRunning(string value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\FENVILIN\VSDD Service"))
            {
                key.SetValue("RestoreRunning", value);
            }
        }

        private static bool Logged(string message)
        {
            // The rendered message must match exactly, so changing the wording of a log line
            // breaks the match.
            return logs.GetEvents().Any(e => e.RenderedMessage == message);
        }

        private static bool WaitFor(Func<bool> condition)
        {
            // Polls up to 100 times at 100 ms, about 10 seconds. The final call checks again, so a
            // condition that turns true during the last pause still counts.
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            return condition();
        }
    }
}
