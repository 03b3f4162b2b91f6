using System;
using System.Collections.Generic;
using System.IO;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.Shell;
using Xunit;

namespace Fenvilin.VSDD.Tests
{
    /// <summary>
    /// J16 ごみ箱の自動削除: 設定の保存・読込 (タスク スケジューラへの登録) と古いごみ箱フォルダの削除
    /// </summary>
    public class AutoDeleteTests
    {
        private const string TaskName = "Fenvilin-VPSS3i-AutoRecycler";

        public AutoDeleteTests()
        {
            Hosts.OnPath();
        }

        [Fact]
        public void SavedSettingRegistersTaskAndPurgeDeletesRecycledFolders()
        {
            // Zero delete days lets the folder recycled moments later qualify for the purge.
            var setting = new vSDDAutoDeleteSetting { autoDeleteEnable = true, settingDeleteDays = 0, settingDeleteTime = "01:30:00" };
            Assert.Equal(true, Vsdd.Call("SaveAutoDeleteSetting", setting));
            var loaded = (vSDDAutoDeleteSetting)Vsdd.Call("LoadAutoDeleteSetting");
            Assert.Equal(new object[] { true, 0, "01:30:00" }, new object[] { loaded.autoDeleteEnable, loaded.settingDeleteDays, loaded.settingDeleteTime });
            string task = File.ReadAllText(Hosts.TaskFile(TaskName));
            // The saved time ends up in the task's StartBoundary, after its date part.
            Assert.Contains("T01:30:00</StartBoundary>", task);
            string install = ComponentsUtil.GetRegistryValue(ComponentsConst.RegistryVsddInstallLocationKey);
            // The task's command is the AutoDelete program under the install location read from
            // the registry.
            Assert.Contains("<Command>" + Path.Combine(install, "AutoDelete", "AutoDelete.exe") + "</Command>", task);

            string recycled = Recycle();
            Assert.Equal(true, Vsdd.Call("DeleteFolderAutomatically"));
            Assert.Empty(Vsdd.Query("SELECT FolderID FROM Folders WHERE FolderID = @id", recycled));
        }

        [Fact]
        public void DisablingRemovesTheTaskOnce()
        {
            Vsdd.Call("SaveAutoDeleteSetting", new vSDDAutoDeleteSetting { autoDeleteEnable = true, settingDeleteDays = 30 });
            var off = new vSDDAutoDeleteSetting { autoDeleteEnable = false, settingDeleteDays = 30 };
            // The first save enabled the setting and registered the task, so this disabling save
            // finds the task and removes its file.
            Assert.Equal(true, Vsdd.Call("SaveAutoDeleteSetting", off));
            Assert.False(File.Exists(Hosts.TaskFile(TaskName)));
            // 登録のないタスクの削除は失敗する
            Assert.Equal(false, Vsdd.Call("SaveAutoDeleteSetting", off));
            Assert.False(((vSDDAutoDeleteSetting)Vsdd.Call("LoadAutoDeleteSetting")).autoDeleteEnable);
        }

        [Fact]
        public void PurgeKeepsFoldersYoungerThanTheSetting()
        {
            string recycled = Recycle();
            // 日数に満たないフォルダは残る
            Vsdd.Call("SaveAutoDeleteSetting", new vSDDAutoDeleteSetting { autoDeleteEnable = false, settingDeleteDays = 1 });
            Assert.Equal(true, Vsdd.Call("DeleteFolderAutomatically"));
            Assert.Single(Vsdd.Query("SELECT FolderID FROM Folders WHERE FolderID = @id", recycled));

        }

        /// <summary>部品を持つフォルダを作ってごみ箱へ移し、ごみ箱内のフォルダIDを返す。</summary>
        private static string Recycle()
        {
            string folder = Vsdd.NewName("old");
            Vsdd.CreateFolder("", folder);
            string part = Vsdd.CreateComponent(folder, Vsdd.NewName("p"), "SEM");
            Vsdd.Call("BulkMoveToRecycleBin", new List<string> { part });
            // The recycle-bin folder is found by the part's name, derived from its path through
            // vSDD. Assert.Single below fails unless exactly one folder matches.
            List<string> ids = Vsdd.Query("SELECT F.FolderID FROM Folders F INNER JOIN Components C ON C.ParentID = F.FolderID WHERE F.ParentID = '1f' AND C.Name = @id", vSDD(part));
            return Assert.Single(ids);
        }

        private static string vSDD(string path)
        {
            return Fenvilin.VSDD.Commons.vSDDPath.GetElementTitle(Fenvilin.VSDD.Commons.vSDDPath.GetElementName(path));
        }
    }

    /// <summary>
    /// サービスが起動する外部プログラム (stubs の代替) を PATH から見つけられるようにする。
    /// </summary>
    internal static class Hosts
    {
        /// <summary>代替プログラムのあるフォルダ (ビルド出力 bin/install)</summary>
        public static readonly string InstallDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "install"));

        public static void OnPath()
        {
            string path = Environment.GetEnvironmentVariable("PATH") ?? "";
            // The folder is prepended only when it is not already first, so constructing the class
            // for each test does not keep growing PATH.
            if (!path.StartsWith(InstallDir + Path.PathSeparator))
            {
                Environment.SetEnvironmentVariable("PATH", InstallDir + Path.PathSeparator + path);
            }
        }

        /// <summary>schtasks の代替が登録したタスクの定義ファイル</summary>
        public static string TaskFile(string name)
        {
            return Path.Combine(InstallDir, "Tasks", name + ".xml");
        }
    }
}
