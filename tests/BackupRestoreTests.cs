/*
 * Tests backup and restore through service calls and through FuncBackupRestore used directly. The
 * first test backs up the Components data, creates a folder, and restores from the CSV output;
 * afterwards the earlier folder is present and the later one is gone. The second test saves backup
 * settings and loads them back. The third test renames a folder while a backup counts as running.
 * Each test puts back the shared state it changes: the settings test saves the original settings
 * again, and the vault test clears the static running flag in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Shell.Settings;
using Xunit;
using Service = Fenvilin.VSDD.VsddWcfService.VsddWcfService;

namespace Fenvilin.VSDD.Tests
{
    /// <summary>
    /// J19 バックアップ・リストア: 設定、bcp によるテーブルの書き出しと BULK INSERT による復元、バックアップ中のVault削除の保留
    /// </summary>
    public class BackupRestoreTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test method, so this runs before every test.
        /// </summary>
        public BackupRestoreTests()
        {
            Hosts.OnPath();
        }

        [Fact]
        public void BackupWritesEveryTableAndRestoreBringsItBack()
        {
            string kept = Vsdd.NewName("kept"), lost = Vsdd.NewName("lost");
            string keptId = Vsdd.CreateFolder("", kept);
            string csv = ComponentsConst.OutputFolderToBackupCsvPathComponents;
            // Deleting any CSV folder left from an earlier run means the Folders.csv check below
            // can only pass if this backup wrote the file.
            if (Directory.Exists(csv)) Directory.Delete(csv, true);
            Vsdd.WithFuncData(funcData => new FuncBackupRestore(funcData, ServiceType.Components).Backup());
            Assert.True(File.Exists(Path.Combine(ComponentsConst.OutputFolderToBackupFormatPath, "Components.fmt")));
            // The CSV is read as UTF-16 (Encoding.Unicode). It must contain the folder created
            // before the backup.
            Assert.Contains(kept, File.ReadAllText(Path.Combine(csv, "Folders.csv"), System.Text.Encoding.Unicode));

            // This folder is created after the backup, so restoring should remove it.
            Vsdd.CreateFolder("", lost);
            Vsdd.WithFuncData(funcData =>
            {
                var restore = new FuncBackupRestore(funcData, ServiceType.Components);
                // The four restore steps run in this order inside one WithFuncData callback. Only
                // the root folder list is checked afterwards.
                restore.RestoreSqlserver(csv);
                restore.DeleteLockSQLServer();
                restore.UpdateNullToEmpty();
                restore.UpdateBendingFolder();
            });
            var roots = (Dictionary<string, string>)Vsdd.Call("GetRootFolders");
            // The restored folder keeps the ID it had before the backup.
            Assert.Equal(keptId, roots[kept]);
            Assert.DoesNotContain(lost, roots.Keys);
        }

        [Fact]
        public void BackupSettingIsSavedAndLoaded()
        {
            var before = (vSDDBackupSetting)Vsdd.Call("LoadBackupSetting");
            var setting = new vSDDBackupSetting { BackupEnable = true, BackupPath = "/backup", Generations = 3, IntervalDays = 2, NextBackupTime = new DateTime(2030, 1, 2, 3, 4, 5) };
            try
            {
                Vsdd.Call("SaveBackupSetting", setting);
                var loaded = (vSDDBackupSetting)Vsdd.Call("LoadBackupSetting");
                Assert.Equal(new object[] { true, "/backup", 3, 2, setting.NextBackupTime },
                    new object[] { loaded.BackupEnable, loaded.BackupPath, loaded.Generations, loaded.IntervalDays, loaded.NextBackupTime });
            }
            finally
            {
                // Saves back the setting loaded at the start, even when an assertion fails, so
                // other tests see the original configuration.
                Vsdd.Call("SaveBackupSetting", before);
            }
        }

        [Fact]
        public void VaultDeletionsWaitForTheEndOfTheBackup()
        {
            string name = Vsdd.NewName("bk"), renamed = Vsdd.NewName("bk");
            string id = Vsdd.CreateFolder("", name);
            // フォルダのVault (文書を持つ部品の格納先)
            string vault = Path.Combine(vSDDInfo.VaultDirectoryPath, "Components"), oldFolder = Path.Combine(vault, name + ".FOLDER");
            // A document inside a .SEM subfolder gives the vault folder content that must reappear
            // under the renamed folder.
            Directory.CreateDirectory(Path.Combine(oldFolder, "p.SEM"));
            File.WriteAllText(Path.Combine(oldFolder, "p.SEM", "p.1"), "sem");

            // While this static flag is true, the rename keeps the old vault folder. The finally
            // block must reset the flag, or every later test would run as if a backup were in
            // progress.
            BackupRestoreRunningState.backupRunningState = true;
            try
            {
                Vsdd.Call("RenameFolder", new Fenvilin.VSDD.Components.Persistences.EntityKey(id, null), renamed);
                // バックアップ中は古いVaultフォルダを残し、削除リストに登録する
                Assert.True(Directory.Exists(oldFolder));
                // List entries can end with '/', so the trailing slash is trimmed before comparing
                // with the path.
                Assert.Contains(BackupRestoreRunningState.LoadBackUpMdbVaultList(), p => p.TrimEnd('/') == oldFolder);
            }
            finally
            {
                BackupRestoreRunningState.backupRunningState = false;
            }
            // Once the flag is cleared, the old folder is gone, its document is found under the
            // renamed folder, and the deletion list is empty.
            Assert.False(Directory.Exists(oldFolder));
            Assert.Equal("sem", File.ReadAllText(Path.Combine(vault, renamed + ".FOLDER", "p.SEM", "p.1")));
            Assert.Empty(BackupRestoreRunningState.LoadBackUpMdbVaultList());
        }
    }
}
