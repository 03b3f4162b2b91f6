/*
 * Moves components and folders to the recycle bin with BulkMoveToRecycleBin and checks where they
 * land and whether they can be restored. Each deleted item lands in its own RECYCLER\key folder.
 * The Recycler helper finds that folder from the item's original path. CanRestoreRecycleFolders
 * takes a map from a recycle-bin path to the original parent folder. As the assertions show, it
 * returns the entries that cannot be restored, so an empty list means every selected folder can go
 * back.
 */
using System.Collections.Generic;
using System.Linq;
using Fenvilin.VSDD.Components.Persistences;
using Xunit;

namespace Fenvilin.VSDD.Tests
{
    /// <summary>
    /// J15 ごみ箱: 一括でごみ箱へ移す、戻せるかの確認 (サービスのコマンド操作経由)
    /// </summary>
    public class ComponentRecycleTests
    {
        [Fact]
        public void BulkMoveToRecycleBinAndRestoreCheck()
        {
            string f = Parts.Folder(), s = Vsdd.NewName("s");
            string p = Parts.SaveSem(f, "p");
            Vsdd.CreateFolder(f, s);
            Parts.SaveSem(f + @"\" + s, "q");
            // One call moves both a component and a folder that holds another component.
            Vsdd.Call("BulkMoveToRecycleBin", new List<string> { p, f + @"\" + s });

            Assert.Null(Parts.Load(p));
            // After the move, f has no subfolders left.
            Assert.Empty(((IDictionary<string, IDictionary<string, object>>)Vsdd.Call("LoadSubFolders", new EntityKey(null, f))).Keys);
            // ごみ箱の中の部品は削除元のパスを持ち、文書も移っている
            string pBin = Recycler(f + @"\p.SEM"), sBin = Recycler(f + @"\" + s);
            Assert.Contains("Name=\"p\"", Parts.Download(pBin + @"\p.SEM\p.SEM.11000"));
            Assert.Contains("Name=\"q\"", Parts.Download(sBin + @"\" + s + @"\q.SEM\q.SEM.11000"));

            // 元の場所以外に同じ名前のフォルダがあると戻せない
            var selected = new Dictionary<string, string> { { sBin, f } };
            // Nothing blocks the restore yet, so the result is empty.
            Assert.Empty((List<string>)Vsdd.Call("CanRestoreRecycleFolders", selected));
            // A folder with the same name under another root now blocks the restore.
            Vsdd.CreateFolder(Parts.Folder(), s);
            Assert.Equal(new[] { sBin }, (List<string>)Vsdd.Call("CanRestoreRecycleFolders", selected));
        }

        [Fact]
        public void RestoreCheckFindsClashesInsideTheRecycleBin()
        {
            string f = Parts.Folder(), g = Parts.Folder(), a = Vsdd.NewName("a"), t = Vsdd.NewName("t");
            // 同じ名前のフォルダを含むフォルダ
            Vsdd.CreateFolder(f, a);
            Vsdd.CreateFolder(f + @"\" + a, t);
            // a contains t, and that t contains another t. Restoring a is reported as a clash by
            // itself, with no other folder selected.
            Vsdd.CreateFolder(f + @"\" + a + @"\" + t, t);
            // 別々の場所から捨てた同じ名前のフォルダ
            Vsdd.CreateFolder(f, t);
            Vsdd.CreateFolder(g, t);
            Vsdd.Call("BulkMoveToRecycleBin", new List<string> { f + @"\" + a, f + @"\" + t, g + @"\" + t });
            string aBin = Recycler(f + @"\" + a), ftBin = Recycler(f + @"\" + t), gtBin = Recycler(g + @"\" + t);

            Assert.Equal(new[] { aBin }, (List<string>)Vsdd.Call("CanRestoreRecycleFolders", new Dictionary<string, string> { { aBin, f } }));
            // When both t folders are selected together, they clash with each other, so both are
            // listed.
            Assert.Equal(new[] { ftBin, gtBin }, (List<string>)Vsdd.Call("CanRestoreRecycleFolders", new Dictionary<string, string> { { ftBin, f }, { gtBin, g } }));
            // 元の場所に同じ名前のフォルダがあっても戻せる
            Vsdd.CreateFolder(f, t);
            // When ftBin is restored alone, a t that already exists at its own original location f
            // does not block it.
            Assert.Empty((List<string>)Vsdd.Call("CanRestoreRecycleFolders", new Dictionary<string, string> { { ftBin, f } }));
        }

        [Fact]
        public void RelatedPartsGoToTheRecycleBinTogether()
        {
            string f = Parts.Folder(), sem = f + @"\s.SEM", sdd = f + @"\s.SDD";
            // The SEM and the SDD are saved as one related pair. The SDD has no documents.
            Parts.Save(false, Parts.Pair(Parts.Items(sem, "c", null, "s.SEM", "11000", Parts.Sem("s")), Parts.Items(sdd, "c", null)));
            Vsdd.Call("BulkMoveToRecycleBin", new List<string> { sem, sdd });
            // After the move, neither original path loads a component.
            Assert.Equal(new string[] { null, null }, ((IList<Fenvilin.VSDD.Components.Component>)Vsdd.Call("LoadComponents", new List<string> { sem, sdd })).Select(c => c == null ? null : c.Path));
            // 関連部品 (SDD) は SEM と一緒に、別のごみ箱フォルダへ移る
            Assert.Equal(new[] { Recycler(sem) + @"\s.SEM", Recycler(sdd) + @"\s.SDD" },
                ((IList<Fenvilin.VSDD.Components.Component>)Vsdd.Call("LoadComponents", new List<string> { Recycler(sem) + @"\s.SEM", Recycler(sdd) + @"\s.SDD" })).Select(c => c.Path));
        }

        /// <summary>削除元のパスからごみ箱フォルダ (RECYCLER\削除キー) のパスを返す。</summary>
        private static string Recycler(string deletedPath)
        {
            // Single fails the test if no entry, or more than one, ends with the path. The leading
            // backslash stops a folder whose name only ends with the same text from matching.
            var items = (IList<IDictionary<string, object>>)Vsdd.Call("LoadRecycler", "RECYCLER");
            return @"RECYCLER\" + items.Single(i => ((string)i["DeletionPath"]).EndsWith(@"\" + deletedPath))["DeletionKey"];
        }
    }
}
