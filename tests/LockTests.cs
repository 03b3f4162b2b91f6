/*
 * Drives the lock commands through the service under several client identities and reads the lock
 * rows back to check who holds what. Tree builds a fresh folder with an assembly, its child and a
 * separate part and returns their IDs in that order. CallAs sends a command as another computer,
 * user and application by calling ExecuteCommand directly with binary-serialized arguments. Locks
 * groups lock rows by component into sorted owner strings, and two disposable helpers change the
 * open-lock setting file and a registry value for the length of a using block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Shell;
using Microsoft.Win32;
using Xunit;

namespace Fenvilin.VSDD.Tests
{
    /// <summary>
    /// J13 ロックの取得・解除 と J14 ロック状態・ロック一覧 (サービスのコマンド操作経由)。
    /// Vsdd.Call のクライアントは test-pc / tester / Tests。別のクライアントは CallAs で名乗る。
    /// </summary>
    public class LockTests
    {
        private const string Pc = "test-pc", User = "tester", App = "Tests";
        private const string RegistryKeyPath = @"SOFTWARE\FENVILIN\VSDD Service";

        #region ヘルパー

        /// <summary>
        /// Converts a component path to its ID with the same helper ReferenceTests uses.
        /// </summary>
        private static string Id(string path)
        {
            return ReferenceTests.Id(path);
        }

        /// <summary>別のコンピュータ・ユーザー・アプリケーションとしてコマンドを実行する。</summary>
        private static object CallAs(string computer, string user, string application, string command, params object[] args)
        {
            // The arguments are packed as one object array with BinaryFormatter to fit the byte
            // payload ExecuteCommand takes. The reply deserializes to an object array whose first
            // element is the command's return value.
            var formatter = new BinaryFormatter();
            byte[] request;
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, args);
                request = stream.ToArray();
            }
            // A new service instance is created for each call and given the client names directly.
            byte[] reply = new VsddWcfService.VsddWcfService().ExecuteCommand(computer, user, application, command, request);
            using (var stream = new MemoryStream(reply))
            {
                return ((object[])formatter.Deserialize(stream))[0];
            }
        }

        /// <summary>部品ツリーのロック行 (ComponentID → 「コンピュータ/ユーザー/アプリ/種別」の一覧)</summary>
        private static Dictionary<string, string[]> Locks(string componentId)
        {
            // LoadLockComponents for one component returns rows for its whole tree, as the first
            // test shows with the child ID. Each group's strings are sorted so comparisons do not
            // depend on row order. A component with no rows has no key, so indexing it throws
            // KeyNotFoundException.
            return ((List<IDictionary<string, string>>)Vsdd.Call("LoadLockComponents", componentId))
                .GroupBy(row => row["ComponentID"])
                .ToDictionary(g => g.Key, g => g.Select(r => r["ComputerName"] + "/" + r["UserName"] + "/" + r["ApplicationName"] + "/" + r["LockType"]).OrderBy(s => s).ToArray());
        }

        private static Dictionary<string, object> LockWrite(string computer, string user, string application, string componentId, string displayName)
        {
            // The lock level is omitted here; LockLevelChoosesTheComponents passes it as a sixth
            // argument.
            return (Dictionary<string, object>)Vsdd.Call("LockWriteComponentTree", computer, user, application, componentId, displayName);
        }

        private static Dictionary<string, object> LockOpen(string computer, string user, string application, string componentId)
        {
            // Open locks always carry the display name "open".
            return (Dictionary<string, object>)Vsdd.Call("LockOpenComponentTree", computer, user, application, componentId, "open");
        }

        /// <summary>組立 (子部品 1 つ) と別の部品をフォルダに作る。</summary>
        private static string[] Tree(out string folder)
        {
            folder = Vsdd.NewName("lock");
            Vsdd.CreateFolder("", folder);
            string assy = Vsdd.CreateComponent(folder, "top", "ASSY");
            // The child is created inside the assembly by component key, so its path is the
            // assembly path plus \child.SEM. The returned array is always ordered assembly, child,
            // separate part.
            Vsdd.Call("CreateComponent", new EntityKey(Id(assy), null), "child", "SEM", "", "");
            string part = Vsdd.CreateComponent(folder, "single", "SEM");
            return new[] { Id(assy), Id(assy + @"\child.SEM"), Id(part) };
        }

        /// <summary>
        /// システム設定 (インストール先\VSDDCommons\SystemConfig.xml) のオープン時ロック設定を一時的に変える。
        /// 保存するコマンドは無いので、FuncLoadOpenLockSetting が読むファイルを直接書く。
        /// </summary>
        private sealed class OpenLockSetting : IDisposable
        {
            /// <summary>
            /// Full path of SystemConfig.xml under the install location read from the registry.
            /// </summary>
            private readonly string path;
            /// <summary>
            /// Bytes of the file before the change, or null when it did not exist, so Dispose knows
            /// whether to restore it or delete it.
            /// </summary>
            private readonly byte[] original;

            public OpenLockSetting(int value)
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryKeyPath))
                {
                    path = Path.Combine((string)key.GetValue("InstallLocation"), "VSDDCommons", "SystemConfig.xml");
                }
                // When the file exists, its other settings are kept by deserializing it before
                // OpenLock is changed, and the raw bytes are kept for an exact restore.
                original = File.Exists(path) ? File.ReadAllBytes(path) : null;
                var serializer = new XmlSerializer(typeof(vSDDSystem));
                vSDDSystem config = new vSDDSystem();
                if (original != null)
                {
                    using (var stream = new MemoryStream(original))
                    {
                        config = (vSDDSystem)serializer.Deserialize(stream);
                    }
                }
                config.OpenLock = value;
                // The VSDDCommons directory may be missing when there was no file.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // FileMode.Create truncates an existing file, so a shorter serialization leaves no
                // stale trailing bytes.
                using (var stream = new FileStream(path, FileMode.Create))
                {
                    serializer.Serialize(stream, config);
                }
            }

            public void Dispose()
            {
                // A file that did not exist before is removed again rather than left holding the
                // test value.
                if (original == null)
                {
                    File.Delete(path);
                }
                else
                {
                    File.WriteAllBytes(path, original);
                }
            }
        }

        /// <summary>ロック中の更新を許可するアプリケーション (レジストリ AllowUpdateAppNameOnLocked) を一時的に設定する。</summary>
        private sealed class AllowedApplications : IDisposable
        {
            public AllowedApplications(string names)
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryKeyPath, true))
                {
                    // The tests pass application names joined by semicolons, for example
                    // Tests;Viewer.
                    key.SetValue("AllowUpdateAppNameOnLocked", names);
                }
            }

            public void Dispose()
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryKeyPath, true))
                {
                    // With false, DeleteValue does not throw when the value is already absent.
                    key.DeleteValue("AllowUpdateAppNameOnLocked", false);
                }
            }
        }

        #endregion

        #region J13 ロックの取得・解除

        [Fact]
        public void WriteLockRefusesSecondClientUntilReleased()
        {
            string folder;
            string[] ids = Tree(out folder);
            string assy = ids[0], child = ids[1];
            // Null computer, user and application fall back to the calling client, since the rows
            // carry test-pc/tester/Tests. The write lock on the assembly also covers the child,
            // with lock type 1 and the given display name.
            Assert.Equal(0, LockWrite(null, null, null, assy, "editor")["LockStatus"]);
            var rows = (List<IDictionary<string, string>>)Vsdd.Call("LoadLockComponents", child);
            Assert.Equal(new[] { assy, child }.OrderBy(s => s), rows.Select(r => r["ComponentID"]).OrderBy(s => s));
            Assert.All(rows, r => Assert.Equal(Pc + User + App + "editor1", r["ComputerName"] + r["UserName"] + r["ApplicationName"] + r["DisplayName"] + r["LockType"]));

            // 別のコンピュータからは子部品を指定しても組立ツリーごと拒否され、ロックの持ち主が返る
            var refused = LockWrite("pc2", "user2", "App2", child, "other");
            // Status 2 means refused, and the refusal reports the holder's names and display name;
            // LockComponent from pc2 is refused the same way.
            Assert.Equal(2, refused["LockStatus"]);
            Assert.Equal(new object[] { Pc, User, App, "editor" }, new[] { refused["ComputerName"], refused["UserName"], refused["ApplicationName"], refused["DisplayName"] });
            Assert.Equal(2, CallAs("pc2", User, App, "LockComponent", child, App));

            // Releasing the assembly tree clears all its rows, after which pc2 can lock through
            // the child.
            Assert.Equal(0, Vsdd.Call("UnLockWriteComponentTree", assy));
            Assert.Empty(Locks(assy));
            Assert.Equal(0, LockWrite("pc2", "user2", "App2", child, "other")["LockStatus"]);
            Assert.Equal(new[] { "pc2/user2/App2/1" }, Locks(assy)[child]);
        }

        [Fact]
        public void LockComponentCoversRelatedPartAndUnlocksOnlyOwnRows()
        {
            string folder;
            string[] ids = Tree(out folder);
            string sem = folder + @"\single.SEM", sdd = Vsdd.CreateComponent(folder, "single", "SDD");
            // Linking the SEM to the SDD of the same name makes a lock on one also lock the other.
            Vsdd.Call("UpdateRelatedComponent", sem, sdd);

            Assert.Equal(0, Vsdd.Call("LockComponent", ids[2], App));
            Assert.Equal(0, Vsdd.Call("LockComponent", ids[2], App));
            // 同じクライアントの再ロックは行を増やさない。関連部品 (SDD) も同じ表示名 (アプリ名) でロックされる
            Assert.Equal(new[] { Pc + "/" + User + "/" + App + "/1" }, Locks(ids[2])[ids[2]]);
            Assert.Equal(App, ((List<IDictionary<string, string>>)Vsdd.Call("LoadLockComponents", Id(sdd))).Single()["DisplayName"]);

            // ユーザー名やアプリケーション名が違えば別のクライアント
            Assert.Equal(2, CallAs(Pc, "user2", App, "LockComponent", Id(sdd), App));
            Assert.Equal(2, CallAs(Pc, User, "App2", "LockComponent", ids[2], App));
            Assert.Equal(2, CallAs(Pc, User, "App2", "UnLockComponent", ids[2], App));
            // Unlocking the SDD as its owner also releases the SEM's row, so both trees end up
            // empty.
            Assert.Single(Locks(Id(sdd)));
            Assert.Equal(0, Vsdd.Call("UnLockComponent", Id(sdd), App));
            Assert.Empty(Locks(ids[2]));
            Assert.Empty(Locks(Id(sdd)));
        }

        [Fact]
        public void OpenLocksFollowTheOpenLockSetting()
        {
            string folder;
            string[] ids = Tree(out folder);
            string assy = ids[0];
            string own = Pc + "/" + User + "/" + App;
            // With setting 1, an open lock is stored as a type-2 row on the tree. Another computer
            // is then refused, and a name that matches no component gives 1.
            using (new OpenLockSetting(1))
            {
                Assert.Equal(0, LockOpen(Pc, User, App, assy)["LockStatus"]);
                Assert.Equal(new[] { own + "/2" }, Locks(assy)[ids[1]]);
                var refused = LockOpen("pc2", User, App, assy);
                Assert.Equal(2, refused["LockStatus"]);
                Assert.Equal(Pc, refused["ComputerName"]);
                Assert.Equal(1, LockOpen(Pc, User, App, Vsdd.NewName("none"))["LockStatus"]);

                // 開いている部品を同じクライアントが編集すると種別 3 (オープン + 編集)、編集を解除すると 2 に戻る
                Assert.Equal(0, LockWrite(Pc, User, App, assy, "w")["LockStatus"]);
                Assert.Equal(new[] { own + "/3" }, Locks(assy)[assy]);
                Assert.Equal(0, Vsdd.Call("UnLockWriteComponentTree", assy));
                Assert.Equal(new[] { own + "/2" }, Locks(assy)[assy]);
                // 他者のロックが残っていれば 2
                Assert.Equal(2, Vsdd.Call("UnLockOpenComponentTree", "pc2", User, App, assy));
            }
            using (new OpenLockSetting(0))
            {
                // 0: オープンではロックも解除もしない
                Assert.Equal(0, LockOpen("pc2", User, App, assy)["LockStatus"]);
                // With setting 0, neither pc2's open nor this unlock changes anything, so the
                // type-2 row from before remains.
                Assert.Equal(0, Vsdd.Call("UnLockOpenComponentTree", assy));
                Assert.Equal(new[] { own + "/2" }, Locks(assy)[assy]);
            }
            using (new OpenLockSetting(1))
            {
                // Back on setting 1, the unlock removes the remaining open lock.
                Assert.Equal(0, Vsdd.Call("UnLockOpenComponentTree", assy));
                Assert.Empty(Locks(assy));
            }
        }

        [Fact]
        public void AllowedApplicationsMayEditWhatTheOtherOnlyOpened()
        {
            string folder;
            string[] ids = Tree(out folder);
            string part = ids[2];
            using (new OpenLockSetting(1))
            using (new AllowedApplications("Tests;Viewer"))
            {
                // Viewer on pc2 only opens the part, which leaves a type-2 row.
                Assert.Equal(0, LockOpen("pc2", "user2", "Viewer", part)["LockStatus"]);
                // 許可されたアプリケーション同士: オープン (種別 2) だけなら編集ロックを取れる
                Assert.Equal(0, LockWrite(Pc, User, App, part, "w")["LockStatus"]);
                Assert.Equal(new[] { "pc2/user2/Viewer/2", Pc + "/" + User + "/" + App + "/1" }.OrderBy(s => s), Locks(part)[part]);
                // In this mixed state, with this client's write lock beside another client's open
                // lock, both the status query and the unlock below return 4.
                Assert.Equal(4, Vsdd.Call("LoadLockStatus", part, App, null));
                // 編集ロックがあれば許可されたアプリケーションでも拒否
                Assert.Equal(2, LockWrite("pc3", "user3", "Viewer", part, "w")["LockStatus"]);
                Assert.Equal(2, LockWrite("pc3", "user3", "Other", part, "w")["LockStatus"]);
                Assert.Equal(4, Vsdd.Call("UnLockComponent", part, App));
            }
            // Outside the using blocks the settings are restored, but another client's lock is
            // still on the part, so LockComponent is refused with 2.
            Assert.Equal(2, Vsdd.Call("LockComponent", part, App));
        }

        [Fact]
        public void LockLevelChoosesTheComponents()
        {
            string folder;
            string[] ids = Tree(out folder);
            string assy = ids[0], child = ids[1], part = ids[2];
            // Registering the assembly as referencing the separate part gives level 3 a further
            // component to pick up.
            Vsdd.Call("RegistComponentReference", assy, part, 1);

            // 1: 自分だけ
            Assert.Equal(0, ((Dictionary<string, object>)Vsdd.Call("LockWriteComponentTree", Pc, User, App, assy, "w", 1))["LockStatus"]);
            Assert.Equal(new[] { assy }, Locks(assy).Keys);
            // Level 1 left the child free, so pc2 can lock it; the compulsory unlock of the
            // assembly then clears its rows before level 3 is tried.
            Assert.Equal(0, ((Dictionary<string, object>)Vsdd.Call("LockWriteComponentTree", "pc2", User, App, child, "w", 1))["LockStatus"]);
            Vsdd.Call("UnLockComponentListCompulsorily", new List<string> { assy });

            // 3: 自分と直下の子部品と参照する部品
            Assert.Equal(0, ((Dictionary<string, object>)Vsdd.Call("LockWriteComponentTree", Pc, User, App, assy, "w", 3))["LockStatus"]);
            // Level 3 locks the assembly and its child, and the referenced part gets one row that
            // makes pc2's level-1 lock on it fail.
            Assert.Equal(new[] { assy, child }.OrderBy(s => s), Locks(assy).Keys.OrderBy(s => s));
            Assert.Single(Locks(part));
            Assert.Equal(2, ((Dictionary<string, object>)Vsdd.Call("LockWriteComponentTree", "pc2", User, App, part, "w", 1))["LockStatus"]);
            // Unlocking with the same level 3 also releases the referenced part.
            Assert.Equal(0, Vsdd.Call("UnLockWriteComponentTree", Pc, User, App, assy, 3));
            Assert.Empty(Locks(part));
        }

        [Fact]
        public void CompulsoryUnlockRemovesEveryClientsLocks()
        {
            string folder;
            string[] ids = Tree(out folder);
            // The assembly tree is locked by pc2 and the separate part by pc3, so two components
            // appear in the lock rows.
            LockWrite("pc2", "user2", "App2", ids[0], "w");
            CallAs("pc3", "user3", "App3", "LockComponent", ids[2], "App3");
            Assert.Equal(2, Locks(ids[0]).Count);

            // Owners are ignored here. Passing the child clears pc2's assembly-tree lock and the
            // part's lock goes too, while an unknown ID in the list does not stop the call.
            Assert.Equal(0, Vsdd.Call("UnLockComponentListCompulsorily", new List<string> { ids[1], ids[2], Vsdd.NewName("none") }));
            Assert.Empty(Locks(ids[0]));
            Assert.Empty(Locks(ids[2]));
            // The assembly is then free for this client to lock.
            Assert.Equal(0, Vsdd.Call("LockComponent", ids[0], App));
        }

        #endregion

        #region J14 ロック状態・ロック一覧

        [Fact]
        public void LockStatusAndListsReadBack()
        {
            string folder;
            string[] ids = Tree(out folder);
            string assy = ids[0], child = ids[1];
            LockWrite("pc2", "user2", "App2", assy, "editor");

            // The holder pc2 is given by name in the four-argument form and gets 0, while the
            // calling client gets 2.
            Assert.Equal(2, Vsdd.Call("LoadLockStatus", child, App));
            Assert.Equal(0, Vsdd.Call("LoadLockStatus", child, "pc2", "user2", "App2"));

            // One info row is returned per locked component in the tree, assembly and child, each
            // with the holder, lock type 1 and status 2.
            var info = (IList<IDictionary<string, object>>)Vsdd.Call("LoadLockStatusReturnsLockInfo", Pc, User, child, App, 0);
            Assert.Equal(2, info.Count);
            Assert.All(info, i => Assert.Equal("pc2/user2/App2/editor/1/2", i["ComputerName"] + "/" + i["UserName"] + "/" + i["ApplicationName"] + "/" + i["DisplayName"] + "/" + i["LockType"] + "/" + i["LockStatus"]));

            object[] after;
            // The object-array form passes arguments by reference, and the fifth slot comes back
            // filled with the holder rows.
            Assert.Equal(2, Vsdd.Call("LoadMultiLockStatus", new object[] { assy, Pc, User, App, null }, out after));
            Assert.Equal("pc2", ((List<IDictionary<string, object>>)after[4])[0]["ComputerName"]);
            // The path-list forms give one entry per path with the status for the given
            // application.
            var byPath = (IList<IDictionary<string, object>>)Vsdd.Call("LoadLockStatusReturnsLockInfo", new List<string> { folder + @"\top.ASSY" }, App);
            Assert.Equal(2, byPath.Single()["LockStatus"]);
            var multi = (IList<IDictionary<string, object>>)Vsdd.Call("LoadMultiLockStatus", new List<string> { folder + @"\single.SEM", folder + @"\top.ASSY" }, App);
            Assert.Equal(2, multi[0]["LockStatus"]);
            Assert.Equal("user2", multi[0]["UserName"]);

            // The folder-tree status is 2 for this client, which does not hold the lock, and 0 for
            // the holder pc2.
            Assert.Equal(2, Vsdd.Call("LoadLockStatusInFolderTree", new EntityKey(null, folder), Pc, User, App));
            Assert.Equal(0, Vsdd.Call("LoadLockStatusInFolderTree", new EntityKey(null, folder), "pc2", "user2", "App2"));

            // With version 1.11.0 the rows carry a Path column and the 32-character component ID.
            var all = (List<IDictionary<string, string>>)Vsdd.Call("LoadLockComponentsAll", "1.11.0");
            var mine = all.Where(r => r["ComponentID"] == assy.Substring(0, 32) || r["ComponentID"] == child.Substring(0, 32)).ToList();
            Assert.Equal(new[] { folder + @"\top.ASSY", folder + @"\top.ASSY\child.SEM" }, mine.Select(r => r["Path"]).OrderBy(p => p));
            Assert.All(mine, r => Assert.Equal("pc2user2App2editor", r["ComputerName"] + r["UserName"] + r["ApplicationName"] + r["DisplayName"]));
        }

        [Fact]
        public void StatusCodesForFreeOwnOtherAndUnknown()
        {
            string folder;
            string[] ids = Tree(out folder);
            string sub = Vsdd.NewName("sub");
            Vsdd.CreateFolder(folder, sub);
            string nested = Vsdd.CreateComponent(folder + @"\" + sub, "n", "SEM");
            object[] after;

            // 3: ロックなし
            Assert.Equal(3, Vsdd.Call("LoadLockStatus", ids[2], App));
            Assert.Equal(3, Vsdd.Call("LoadMultiLockStatus", new object[] { ids[2], Pc, User, App, null }, out after));
            Assert.Equal(3, Vsdd.Call("LoadLockStatusInFolderTree", new EntityKey(null, folder), Pc, User, App));
            Assert.Equal(3, ((IList<IDictionary<string, object>>)Vsdd.Call("LoadMultiLockStatus", new List<string> { folder + @"\single.SEM" }, App))[0]["LockStatus"]);

            // 0: 自分だけ (サブフォルダの部品も対象)
            Vsdd.Call("LockComponent", Id(nested), App);
            Assert.Equal(0, Vsdd.Call("LoadLockStatus", Id(nested), App));
            Assert.Equal(0, Vsdd.Call("LoadLockStatusInFolderTree", new EntityKey(null, folder), Pc, User, App));
            Assert.Equal(0, ((IList<IDictionary<string, object>>)Vsdd.Call("LoadMultiLockStatus", new List<string> { folder + @"\single.SEM", folder + @"\" + sub + @"\n.SEM" }, App))[0]["LockStatus"]);
            // Another computer sees the subfolder tree as 2, because the nested part is locked.
            Assert.Equal(2, Vsdd.Call("LoadLockStatusInFolderTree", new EntityKey(null, folder + @"\" + sub), "pc2", User, App));
            Assert.Equal(0, ((IList<IDictionary<string, object>>)Vsdd.Call("LoadLockStatusReturnsLockInfo", new List<string> { folder + @"\" + sub + @"\n.SEM" }, App)).Single()["LockStatus"]);

            // 1: 無い部品
            Assert.Equal(1, LockWrite(null, null, null, Vsdd.NewName("none"), "editor")["LockStatus"]);
            Assert.Equal(1, Vsdd.Call("LoadMultiLockStatus", new object[] { Vsdd.NewName("none"), Pc, User, App, null }, out after));
            Assert.Equal(1, ((IList<IDictionary<string, object>>)Vsdd.Call("LoadMultiLockStatus", new List<string> { folder + @"\none.SEM" }, App))[0]["LockStatus"]);

            // 旧版 (1.11.0 より前) の一覧は実IDで、パスの代わりに最上位部品と階層を持つ
            Vsdd.Call("LockComponent", ids[0], App);
            // A version below 1.11.0 gives rows with the full ID and with TopComponetID, Hop and
            // Name in place of Path; for the child this is the assembly, hop 1 and its name.
            var old = (List<IDictionary<string, string>>)Vsdd.Call("LoadLockComponentsAll", "1.10.9");
            var row = old.Single(r => r["ComponentID"] == ids[1]);
            Assert.False(row.ContainsKey("Path"));
            Assert.Equal(ids[0] + "/1/child", row["TopComponetID"] + "/" + row["Hop"] + "/" + row["Name"]);
            // A call without a version returns as many rows as the old format.
            Assert.Equal(old.Count, ((List<IDictionary<string, string>>)Vsdd.Call("LoadLockComponentsAll")).Count);
        }

        #endregion
    }
}
