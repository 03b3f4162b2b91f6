/*
 * Tests the folder commands: create, list, rename, update, the component paths of a folder tree,
 * and the detection and renaming of duplicate folder names. Each test makes folders and components
 * with generated names through the Vsdd helpers, then checks what the commands return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using Fenvilin.VSDD.Components.Persistences;
using Xunit;

namespace Fenvilin.VSDD.Tests
{
    /// <summary>
    /// J1/J2 フォルダ: 作成・一覧・名前変更・同名フォルダの検出と名前変更 (サービスのコマンド操作経由)
    /// </summary>
    public class FolderTests
    {
        [Fact]
        public void CreateListAndRenameNestedFolders()
        {
            string top = Vsdd.NewName("top"), sub = Vsdd.NewName("sub");
            // CreateFolder takes the parent path, empty for the top level, and returns the new
            // folder's ID.
            string topId = Vsdd.CreateFolder("", top);
            string subId = Vsdd.CreateFolder(top, sub);

            // GetRootFolders maps folder name to ID, and its keys must not include RECYCLER.
            var roots = (Dictionary<string, string>)Vsdd.Call("GetRootFolders");
            Assert.Equal(topId, roots[top]);
            Assert.DoesNotContain("RECYCLER", roots.Keys);

            // The first lookup passes both ID and name; the one after the rename passes only the
            // name, so a folder can be found by path alone.
            var subFolders = (IDictionary<string, IDictionary<string, object>>)Vsdd.Call("LoadSubFolders", new EntityKey(topId, top));
            Assert.Equal(new[] { sub }, subFolders.Keys);
            Assert.Equal(subId, subFolders[sub]["FolderID"]);

            string renamed = Vsdd.NewName("renamed");
            // RenameFolder returns the folder's new full path, the parent path and the new name
            // joined by a backslash.
            Assert.Equal(top + @"\" + renamed, Vsdd.Call("RenameFolder", new EntityKey(subId, null), renamed));
            subFolders = (IDictionary<string, IDictionary<string, object>>)Vsdd.Call("LoadSubFolders", new EntityKey(null, top));
            Assert.Equal(subId, subFolders[renamed]["FolderID"]);

            // 引数に現れない型 (ここでは Uri) は復元されない
            Assert.ThrowsAny<SerializationException>(() => Vsdd.Call("RenameFolder", new EntityKey(subId, null), new Uri("http://localhost/x")));
        }

        [Fact]
        public void FolderUpdateAndTheComponentPathsOfAFolderTree()
        {
            string top = Vsdd.NewName("tree");
            Vsdd.CreateFolder("", top);
            Vsdd.CreateFolder(top, "sub");
            string a = Vsdd.CreateComponent(top, "a", "SEM"), b = Vsdd.CreateComponent(top + @"\sub", "b", "SEM");

            // UpdateFolder returns true after changing the comment of a folder given by path only.
            Assert.Equal(true, Vsdd.Call("UpdateFolder", new EntityKey(null, top), new Dictionary<string, object> { { "Comment", "changed" } }));
            // 直下の部品のパス (ID → パス)、フォルダツリー全体の部品のパス、関連部品を除く部品のパス
            Assert.Equal(new object[] { a }, ((IDictionary<string, object>)Vsdd.Call("LoadComponentPaths", new EntityKey(null, top), true)).Values);
            var map = (IDictionary<string, string>)Vsdd.Call("BuildComponentPathMap", null, false, false, new EntityKey(null, top), true, true);
            Assert.Equal(new[] { a, b }, map.Values.OrderBy(path => path));
            Assert.Equal(new[] { a, b }, ((List<string>)Vsdd.Call("GetComponentPathsWithoutRelated", top, true)).OrderBy(path => path));
            // With false, only the components directly in top are listed.
            Assert.Equal(new[] { a }, (List<string>)Vsdd.Call("GetComponentPathsWithoutRelated", top, false));
        }

        [Fact]
        public void SecondFolderOfTheSameNameIsRefused()
        {
            string name = Vsdd.NewName("same");
            Vsdd.CreateFolder("", name);
            // A second folder with the same name at the same level faults with "folder already
            // exists".
            var error = Assert.ThrowsAny<FaultException>(() => Vsdd.CreateFolder("", name));
            Assert.Contains("folder already exists", error.Message);
        }

        [Fact]
        public void DuplicateFoldersAreFoundAndRenamed()
        {
            string a = Vsdd.NewName("a"), b = Vsdd.NewName("b"), twin = Vsdd.NewName("twin");
            Vsdd.CreateFolder("", a);
            Vsdd.CreateFolder("", b);
            string twinA = Vsdd.CreateFolder(a, twin);
            string twinB = Vsdd.CreateFolder(b, twin);

            // Each line starts with the folder ID and contains its path; only the two twin folders
            // from this test are counted.
            var duplicates = (List<string>)Vsdd.Call("LoadDuplicateFolders");
            List<string> mine = duplicates.FindAll(line => line.Contains(twin));
            Assert.Equal(2, mine.Count);
            Assert.Contains(mine, line => line.StartsWith(twinA) && line.Contains(a + @"\" + twin));

            // 新しい名前が同名になる場合は変更しない
            Assert.Equal(0, Vsdd.Call("RenameDuplicateFolders", new Dictionary<string, string> { { twinA, twin + "x" }, { twinB, twin + "x" } }));
            // Renaming one twin returns 1 and leaves no duplicate of that name.
            Assert.Equal(1, Vsdd.Call("RenameDuplicateFolders", new Dictionary<string, string> { { twinB, twin + "b" } }));
            duplicates = (List<string>)Vsdd.Call("LoadDuplicateFolders");
            Assert.DoesNotContain(duplicates, line => line.Contains(twin));
        }
    }
}
