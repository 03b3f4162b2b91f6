/*
 * Parts builds the item lists that SaveComponentList expects, saves them, and reads components and
 * documents back, all through service calls. ComponentTests uses Parts to test loading by path and
 * by ID, saving, comment changes, TP registration, update and rollback, copying and renaming. Each
 * test creates fresh root folders with Parts.Folder, so paths from different tests do not collide.
 * A save call maps each component's item list to the item list of its related component, which is
 * how a SEM and its SDD go in as one pair. Documents are handed over as temporary files written
 * from strings, and Download reads the stored copy back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Shell;
using Xunit;

namespace Fenvilin.VSDD.Tests
{
    /// <summary>
    /// 部品の登録・読み出しの補助 (SaveComponentList の項目、文書のダウンロード、DB の照会)。すべてサービスのコマンド経由。
    /// </summary>
    internal static class Parts
    {
        /// <summary>ルートにフォルダを作成し、そのパスを返す。</summary>
        public static string Folder()
        {
            string name = Vsdd.NewName("f");
            // The folder is created under the empty root path, so its name also serves as its
            // path.
            Vsdd.CreateFolder("", name);
            return name;
        }

        /// <summary>SEM ファイルの内容 (SemConvertUtil の XML。Name・Comment・ProcessInformation は SEMHandler の代替が読み書きする)。</summary>
        public static string Sem(string name, string inner = "")
        {
            // inner goes inside the root element. Tests use it for Comment and ProcessInformation.
            return "<SEM ConvertedFromBMF=\"false\" Name=\"" + name + "\">" + inner + "</SEM>";
        }

        /// <summary>SaveComponentList の項目 (Path・Component・文書)。docs は 名前, ファイルタイプNo, 内容 の繰り返し。</summary>
        public static List<IDictionary<string, object>> Items(string path, string comment, string id, params string[] docs)
        {
            DateTime now = DateTime.Now;
            // The first item names the path. The second is the component record, and callers add
            // attributes to its Attributes dictionary through items[1].
            var items = new List<IDictionary<string, object>>
            {
                new Dictionary<string, object> { { "ItemType", "Path" }, { "Path", path } },
                new Dictionary<string, object> { { "ItemType", "Component" }, { "Path", path }, { "ID", id },
                    { "Title", vSDDPath.GetElementTitle(path) }, { "Type", vSDDPath.GetElementType(path) }, { "Uses", "" },
                    { "Comment", comment }, { "CreationTime", now }, { "LastWriteTime", now },
                    { "Attributes", new Dictionary<string, vSDDAttribute>() } },
            };
            // docs is read in triples of title, file type number and content. For example, a
            // length of 4 reads docs[4] on the second pass and throws IndexOutOfRangeException.
            for (int i = 0; i < docs.Length; i += 3)
            {
                // Each document gets its own temporary file, which is passed as both FilePath and
                // WcfTempFilePath.
                string file = Path.GetTempFileName();
                File.WriteAllText(file, docs[i + 2]);
                items.Add(new Dictionary<string, object> { { "ItemType", "Document" }, { "Path", vSDDPath.Combine(path, docs[i]) }, { "ID", null },
                    { "Title", docs[i] }, { "Type", docs[i + 1] }, { "Comment", "" }, { "CreationTime", now }, { "LastWriteTime", now },
                    { "FilePath", file }, { "WcfTempFilePath", file } });
            }
            return items;
        }

        /// <summary>SaveComponentList を呼ぶ (組の値 = 関連部品の項目、無ければ null)。戻り値はパス→部品ID。</summary>
        public static Dictionary<string, string> Save(bool isUpdate, params KeyValuePair<List<IDictionary<string, object>>, List<IDictionary<string, object>>>[] pairs)
        {
            var list = new Dictionary<IList<IDictionary<string, object>>, IList<IDictionary<string, object>>>();
            foreach (var pair in pairs)
            {
                // Item lists are dictionary keys compared by reference, so the same list instance
                // cannot be added twice. Add would throw ArgumentException.
                list.Add(pair.Key, pair.Value);
            }
            // The result maps each saved path to its component ID.
            return (Dictionary<string, string>)Vsdd.Call("SaveComponentList", list, isUpdate, "test-pc", "tester", "Tests", "1.0");
        }

        /// <summary>関連部品なしの組。</summary>
        public static KeyValuePair<List<IDictionary<string, object>>, List<IDictionary<string, object>>> Pair(List<IDictionary<string, object>> items, List<IDictionary<string, object>> related = null)
        {
            return new KeyValuePair<List<IDictionary<string, object>>, List<IDictionary<string, object>>>(items, related);
        }

        /// <summary>SEM ファイル (文書 title.SEM、タイプ 11000) を持つ SEM 部品を登録し、パスを返す。</summary>
        public static string SaveSem(string folder, string title, string inner = "", string comment = "c")
        {
            string path = vSDDPath.Combine(folder, title + ".SEM");
            Save(false, Pair(Items(path, comment, null, title + ".SEM", "11000", Sem(title, inner))));
            return path;
        }

        /// <summary>部品を読み込む (無ければ null)。</summary>
        public static Component Load(string path)
        {
            // Sends a single path and returns the first element, which is null when no component
            // exists at that path.
            return ((IList<Component>)Vsdd.Call("LoadComponents", new List<string> { path }))[0];
        }

        /// <summary>文書をダウンロードして内容を返す (保管庫に無ければ空)。</summary>
        public static string Download(string documentPath)
        {
            // The service returns a local file path, and that file is read as text.
            return File.ReadAllText((string)Vsdd.Call("GetDownloadDocumentPath", new EntityKey(null, documentPath)));
        }

        /// <summary>部品の公開ID (末尾の種類文字を除いたもの)。</summary>
        public static string Pub(string id)
        {
            // Keeps the first 32 characters. For example, the 33-character ID in
            // LoadSortsAndReportsMissing loses its last character. An ID shorter than 32 throws
            // ArgumentOutOfRangeException.
            return id.Substring(0, 32);
        }
    }

    /// <summary>
    /// J3 部品の読み出し、J4 登録・編集、J5 複写・名前変更 (サービスのコマンド操作経由)
    /// </summary>
    public class ComponentTests
    {
        #region J3 読み出し

        [Fact]
        public void LoadComponentsByPathAndId()
        {
            string f = Parts.Folder();
            string p1 = Parts.SaveSem(f, "p1"), p2 = Parts.SaveSem(f, "p2");
            // Order 2 on ComponentName returns p2 before p1, so 2 sorts in descending order.
            var loaded = (IList<Component>)Vsdd.Call("LoadComponentsPlain", new List<string> { p1, p2 }, "ComponentName", 2);
            Assert.Equal(new[] { p2, p1 }, new[] { loaded[0].Path, loaded[1].Path });
            // The IDs are reversed back into the order p1, p2.
            var ids = new List<string> { loaded[1].ID, loaded[0].ID };

            var byId = (IList<Component>)Vsdd.Call("LoadComponentsPlainById", ids);
            Assert.Equal(new[] { p1, p2 }, byId.Select(c => c.Path).OrderBy(x => x));
            Assert.Equal(p1 + @"\p1.SEM.11000", Parts.Load(p1).Documents[0].Path);
            // The returned paths follow the order of the IDs passed in.
            Assert.Equal(new[] { p1, p2 }, (IList<string>)Vsdd.Call("GetComponentPathsById", ids));
            // Both a 32-character public ID and a full ID resolve to a path.
            Assert.Equal(new[] { p1, p2 }, (IList<string>)Vsdd.Call("GetElementPathsById", new List<string> { Parts.Pub(ids[0]), ids[1] }));
            Assert.Equal(new[] { "p1", "p2" }, (IList<string>)Vsdd.Call("GetComponentTitles", ids));
            // The last write time comes back as a string in the universal sortable "u" format.
            Assert.Equal(((DateTime)Parts.Load(p1).Data["LastWriteTime"]).ToString("u"), Vsdd.Call("GetLastWriteTime", new EntityKey(null, p1)));
        }

        [Fact]
        public void LoadSortsAndReportsMissing()
        {
            string f = Parts.Folder(), missing = f + @"\x.SEM";
            // Material is set opposite to the path order: a has B and b has A. This lets sorting
            // by material and by path give different results.
            string a = Save(f + @"\a.SEM", "B"), b = Save(f + @"\b.SEM", "A");
            var paths = new List<string> { a, missing, b };
            // A missing path gives null at its own position in the result.
            Assert.Equal(new[] { a, null, b }, Paths(a, missing, b));
            Func<string, int, IEnumerable<string>> sorted = (key, order) =>
                ((IList<Component>)Vsdd.Call("LoadComponentsPlain", paths, key, order)).Select(c => c.Path);
            // Order 0 sorts ascending, so A (component b) comes before B (component a). Order 2
            // reverses this.
            Assert.Equal(new[] { b, a }, sorted("Attribute.Material", 0));
            Assert.Equal(new[] { a, b }, sorted("Attribute.Material", 2));
            Assert.Equal(new[] { b, a }, sorted("ComponentPath", 2));

            // The second ID has no component.
            var ids = new List<string> { Parts.Load(a).ID, "0123456789abcdef0123456789abcdefc" };
            // For an unknown ID, the component path is null, while the element path and the title
            // are empty strings.
            Assert.Equal(new[] { a, null }, (IList<string>)Vsdd.Call("GetComponentPathsById", ids));
            Assert.Equal(new[] { a, "" }, (IList<string>)Vsdd.Call("GetElementPathsById", ids));
            Assert.Equal(new[] { "a", "" }, (IList<string>)Vsdd.Call("GetComponentTitles", ids));
            Assert.Contains("Path not found.", Assert.Throws<FaultException>(() => Vsdd.Call("GetLastWriteTime", new EntityKey(null, missing))).Message);
        }

        #endregion

        #region J4 登録・編集

        [Fact]
        public void SaveListTPCommentAndAssemblySize()
        {
            string f = Parts.Folder(), p = f + @"\p.SEM";
            var items = Parts.Items(p, "c1", null, "p.SEM", "11000", Parts.Sem("p",
                "<Comment>c1</Comment><ProcessInformation part_name=\"p\" InstanceName=\"i1\" AssySizeX=\"10\" AssySizeY=\"20\" AssySizeZ=\"30\" />"));
            ((IDictionary<string, vSDDAttribute>)items[1]["Attributes"]).Add("Material", new vSDDAttribute("Material", "SPCC"));
            string id = Parts.Save(false, Parts.Pair(items))[p];
            Component c = Parts.Load(p);
            Assert.Equal(new object[] { id, "c1", "SPCC" }, new object[] { c.ID, c.Data["Comment"], c.Attributes["Material"].Value });
            Assert.Equal(new[] { "i1" }, InstanceNames(id));
            const string assySize = "SELECT AssySizeX, AssySizeY, AssySizeZ FROM Components WHERE ComponentID = @id";
            // Query joins a row's columns with commas, so the three sizes give "10,20,30". After
            // they are cleared, the same query gives ",,".
            Assert.Equal("10,20,30", Vsdd.Query(assySize, id)[0]);

            // コメントは DB と SEM ファイルに書かれる
            Assert.True((bool)Vsdd.Call("BulkChangeComment", new List<string> { p }, "c2"));
            Assert.Equal("c2", Parts.Load(p).Data["Comment"]);
            Assert.Contains("<Comment>c2</Comment>", Parts.Download(p + @"\p.SEM.11000"));

            // ClearAssemblySize takes the 32-character public ID.
            Vsdd.Call("ClearAssemblySize", Parts.Pub(id));
            Assert.Equal(",,", Vsdd.Query(assySize, id)[0]);

            string tp = f + @"\t.WELD-TP";
            // A TP is saved from program rows, not documents. Its instance list is DEFAULT.
            string tpId = (string)Vsdd.Call("SaveTP", tp, "tc", new List<IDictionary<string, object>> { TP("JOB1") });
            Assert.Equal("tc", Parts.Load(tp).Data["Comment"]);
            Assert.Equal(new[] { "DEFAULT" }, InstanceNames(tpId));
            Assert.Equal(new[] { "JOB1" }, Vsdd.Query("SELECT ProgramName FROM ToolSetup WHERE ComponentID = @id", tpId));
        }

        [Fact]
        public void SheetCommentUpdateAndRollback()
        {
            string f = Parts.Folder(), sheet = f + @"\s.SHEET", utlx = sheet + @"\s.UTLX.21000", vcam = sheet + @"\s.VCAM.30000";
            // The sheet has three documents: UTLX, VCAM, and a memo with no extension.
            string id = Parts.Save(false, Parts.Pair(Parts.Items(sheet, "c1", null,
                "s.UTLX", "21000", "<UTLX><Comment>c1</Comment></UTLX>", "s.VCAM", "30000", "<VCAM><Comment>c1</Comment></VCAM>", "memo", "90000", "m")))[sheet];

            // シートのコメントは UTLX と VCAM にも書かれる (CamInfoUtil)。拡張子の無い文書は飛ばす
            Vsdd.Call("BulkChangeComment", new List<string> { sheet }, "c2");
            Assert.Contains("<Comment>c2</Comment>", Parts.Download(utlx));
            Assert.Contains("<Comment>c2</Comment>", Parts.Download(vcam));

            // 更新登録は同じIDで文書を置き換える
            Assert.Equal(id, Parts.Save(true, Parts.Pair(Parts.Items(sheet, "c3", id, "s.UTLX", "21000", "u3")))[sheet]);
            Component c = Parts.Load(sheet);
            Assert.Equal(new[] { utlx }, c.Documents.Select(d => d.Path));
            Assert.Equal(new object[] { "c3", "u3", "" }, new object[] { c.Data["Comment"], Parts.Download(utlx), Parts.Download(vcam) });

            // 同じ呼出しの後の部品が失敗すると (同名の MOL があるフォルダへの SEM)、先の更新も DB・保管庫とも戻る
            Vsdd.CreateComponent(f, "m", "MOL");
            // One call saves two pairs. The first pair updates the sheet and the second fails. The
            // checks below show that the sheet update was undone as well.
            var error = Assert.Throws<FaultException>(() => Parts.Save(true,
                Parts.Pair(Parts.Items(sheet, "c4", id, "s.UTLX", "21000", "u4")),
                Parts.Pair(Parts.Items(f + @"\m.SEM", "c", null, "m.SEM", "11000", Parts.Sem("m")))));
            Assert.Contains("path duplicated", error.Message);
            Assert.Equal(new object[] { "c3", "u3" }, new object[] { Parts.Load(sheet).Data["Comment"], Parts.Download(utlx) });
            Assert.Null(Parts.Load(f + @"\m.SEM"));
        }

        [Fact]
        public void SaveTPChecksItsItems()
        {
            string f = Parts.Folder(), tp = f + @"\t.WELD-TP";
            // Each key is part of the expected fault message. Its value is a program list that
            // triggers it: an empty machine name, the program name P1, JOB1 twice on M1, or status
            // 5.
            var cases = new Dictionary<string, IDictionary<string, object>[]>
            {
                { "MachineName is not specified.", new[] { TP("JOB1", machineName: "") } },
                { "ProgramName is Invalid Format", new[] { TP("P1") } },
                { "ProgramName is Duplicated", new[] { TP("JOB1"), TP("JOB1") } },
                { "ProgramStatus is Invalid Format", new[] { TP("JOB1", status: "5") } },
            };
            foreach (var c in cases)
            {
                Assert.Contains(c.Key, Assert.Throws<FaultException>(() => Vsdd.Call("SaveTP", tp, "c", new List<IDictionary<string, object>>(c.Value))).Message);
            }
            // The folder f + "x" was never created.
            Assert.Contains("folder does not exists", Assert.Throws<FaultException>(() => Vsdd.Call("SaveTP", f + @"x\t.WELD-TP", "c", new List<IDictionary<string, object>> { TP("JOB1") })).Message);
            // None of the failed calls left a component behind.
            Assert.Null(Parts.Load(tp));

            // 更新では別のプログラムが追加され、部品は同じIDのまま
            string id = (string)Vsdd.Call("SaveTP", tp, "c1", new List<IDictionary<string, object>> { TP("JOB1"), TP("JOB1", machineName: "M2") });
            Assert.Equal(id, Vsdd.Call("SaveTP", tp, "c2", new List<IDictionary<string, object>> { TP("JOB2") }));
            Assert.Equal("c2", Parts.Load(tp).Data["Comment"]);
            var programs = Vsdd.Query("SELECT ProgramName FROM ToolSetup WHERE ComponentID = @id ORDER BY ProgramName", id);
            // The update with JOB2 keeps both JOB1 rows and adds JOB2, which gives three rows
            // sorted by name.
            Assert.Equal(new[] { "JOB1", "JOB1", "JOB2" }, programs);
        }

        #endregion

        #region J5 複写・名前変更

        [Fact]
        public void CopyWithNewTitleAndBulkRename()
        {
            string f = Parts.Folder(), g = Parts.Folder();
            string p = Parts.SaveSem(f, "p", "<ProcessInformation part_name=\"p\" InstanceName=\"i1\" />");
            string id = Parts.Load(p).ID;

            // 新しい名前で複写すると SEM ファイルの名前も変わり、GUID が振り直される
            Assert.True((bool)Vsdd.Call("CopyWithNewTitle", p, g, "q"));
            Component q = Parts.Load(g + @"\q.SEM");
            Assert.Equal(new[] { g + @"\q.SEM\q.SEM.11000" }, q.Documents.Select(d => d.Path));
            string copied = Parts.Download(g + @"\q.SEM\q.SEM.11000");
            Assert.Contains("Name=\"q\"", copied);
            Assert.Contains("Guid=", copied);
            // The source SEM still has no Guid, so only the copy received one.
            Assert.DoesNotContain("Guid=", Parts.Download(p + @"\p.SEM.11000"));
            Assert.Equal(new[] { "q" }, (List<string>)Vsdd.Call("GetComponentTitlesUsedCopying", new List<string> { "q.SEM" }, g));

            // 同じ名前で別のフォルダへ複写すると工程情報も SEM ファイルから登録される
            Vsdd.Call("CopyWithNewTitle", p, g, "p");
            Assert.Equal(new[] { "i1" }, InstanceNames(Parts.Load(g + @"\p.SEM").ID));

            Vsdd.Call("BulkRenameComponents", new List<string> { p }, "r");
            Assert.Null(Parts.Load(p));
            Component r = Parts.Load(f + @"\r.SEM");
            // A rename keeps the component ID and moves the document to a path under the new name.
            Assert.Equal(new[] { id, f + @"\r.SEM\r.SEM.11000" }, new[] { r.ID, r.Documents[0].Path });
            Assert.Contains("Name=\"r\"", Parts.Download(f + @"\r.SEM\r.SEM.11000"));
        }

        [Fact]
        public void CopyAndRenameRefuseNameClashes()
        {
            string f = Parts.Folder();
            string p = Parts.SaveSem(f, "p"), e = Parts.SaveSem(f, "e");
            Vsdd.CreateComponent(f, "m", "MOL");
            // Each kind of clash gives its own fault text: copying onto an existing SEM name,
            // renaming onto one, and renaming onto a name taken by the MOL.
            Assert.Contains("PathDuplicateException", Assert.Throws<FaultException>(() => Vsdd.Call("CopyWithNewTitle", p, f, "e")).Message);
            Assert.Contains("duplicate key", Assert.Throws<FaultException>(() => Vsdd.Call("BulkRenameComponents", new List<string> { p }, "e")).Message);
            Assert.Contains("path duplicated", Assert.Throws<FaultException>(() => Vsdd.Call("BulkRenameComponents", new List<string> { p }, "m")).Message);
            // Both SEM files still hold their original Name after the refused operations.
            Assert.Contains("Name=\"p\"", Parts.Download(p + @"\p.SEM.11000"));
            Assert.Contains("Name=\"e\"", Parts.Download(e + @"\e.SEM.11000"));
        }

        [Fact]
        public void RelatedPartsMoveTogether()
        {
            string f = Parts.Folder(), g = Parts.Folder();
            string sem = f + @"\s.SEM", sdd = f + @"\s.SDD";
            Parts.Save(false, Parts.Pair(Parts.Items(sem, "c", null, "s.SEM", "11000", Parts.Sem("s")), Parts.Items(sdd, "c", null)));
            // 関連部品 (SEM と SDD) は組で登録され、複写・名前変更も組で行われる
            Assert.Equal(new[] { "s" }, (List<string>)Vsdd.Call("GetComponentTitlesUsedCopying", sem, f));
            // Copying the SEM also creates k.SDD next to it.
            Vsdd.Call("CopyWithNewTitle", sem, g, "k");
            Assert.Equal(new[] { g + @"\k.SEM", g + @"\k.SDD" }, Paths(g + @"\k.SEM", g + @"\k.SDD"));
            Vsdd.Call("BulkRenameComponents", new List<string> { sem, sdd }, "n");
            // The old paths load as null after the rename.
            Assert.Equal(new[] { f + @"\n.SEM", f + @"\n.SDD", null, null }, Paths(f + @"\n.SEM", f + @"\n.SDD", sem, sdd));
        }

        #endregion

        #region 補助

        private static List<string> InstanceNames(string id)
        {
            // The result is keyed by the 32-character public ID.
            return ((Dictionary<string, List<string>>)Vsdd.Call("GetInstanceNameList", new List<string> { Parts.Pub(id) }))[Parts.Pub(id)];
        }

        /// <summary>属性 Material を持つ部品を登録する。</summary>
        private static string Save(string path, string material)
        {
            var items = Parts.Items(path, "c", null);
            ((IDictionary<string, vSDDAttribute>)items[1]["Attributes"]).Add("Material", new vSDDAttribute("Material", material));
            Parts.Save(false, Parts.Pair(items));
            return path;
        }

        private static IEnumerable<string> Paths(params string[] paths)
        {
            // A path with no component maps to null.
            return ((IList<Component>)Vsdd.Call("LoadComponents", new List<string>(paths))).Select(c => c == null ? null : c.Path);
        }

        private static IDictionary<string, object> TP(string programName, string machineName = "M1", string status = "1")
        {
            // The defaults M1 and status "1", with program name JOB1, form a row that SaveTP
            // accepts.
            return new Dictionary<string, object> { { "MachineName", machineName }, { "AssySetupName", "A1" }, { "ProgramName", programName }, { "ProgramStatus", status } };
        }

        #endregion
    }
}
