using System;
using System.Collections.Generic;
using System.IO;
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
            Vsdd.CreateFolder("", name);
            return name;
        }

        /// <summary>SEM ファイルの内容 (SemConvertUtil の XML。Name・Comment・ProcessInformation は SEMHandler の代替が読み書きする)。</summary>
        public static string Sem(string name, string inner = "")
        {
            return "<SEM ConvertedFromBMF=\"false\" Name=\"" + name + "\">" + inner + "</SEM>";
        }

        /// <summary>SaveComponentList の項目 (Path・Component・文書)。docs は 名前, ファイルタイプNo, 内容 の繰り返し。</summary>
        public static List<IDictionary<string, object>> Items(string path, string comment, string id, params string[] docs)
        {
            DateTime now = DateTime.Now;
            var items = new List<IDictionary<string, object>>
            {
                new Dictionary<string, object> { { "ItemType", "Path" }, { "Path", path } },
                new Dictionary<string, object> { { "ItemType", "Component" }, { "Path", path }, { "ID", id },
                    { "Title", vSDDPath.GetElementTitle(path) }, { "Type", vSDDPath.GetElementType(path) }, { "Uses", "" },
                    { "Comment", comment }, { "CreationTime", now }, { "LastWriteTime", now },
                    { "Attributes", new Dictionary<string, vSDDAttribute>() } },
            };
            for (int i = 0; i < docs.Length; i += 3)
            {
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
                list.Add(pair.Key, pair.Value);
            }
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
            return ((IList<Component>)Vsdd.Call("LoadComponents", new List<string> { path }))[0];
        }

        /// <summary>文書をダウンロードして内容を返す (保管庫に無ければ空)。</summary>
        public static string Download(string documentPath)
        {
            return File.ReadAllText((string)Vsdd.Call("GetDownloadDocumentPath", new EntityKey(null, documentPath)));
        }

        /// <summary>DB を照会する (GetDBRecordByQueryForTest、パラメータ @id)。</summary>
        public static List<string> Query(string sql, string id)
        {
            return (List<string>)Vsdd.Call("GetDBRecordByQueryForTest", sql, new Dictionary<string, object> { { "@id", id } });
        }

        /// <summary>部品の公開ID (末尾の種類文字を除いたもの)。</summary>
        public static string Pub(string id)
        {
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
            var loaded = (IList<Component>)Vsdd.Call("LoadComponentsPlain", new List<string> { p1, p2 }, "ComponentName", 2);
            Assert.Equal(new[] { p2, p1 }, new[] { loaded[0].Path, loaded[1].Path });
            var ids = new List<string> { loaded[1].ID, loaded[0].ID };

            var byId = (IList<Component>)Vsdd.Call("LoadComponentsPlainById", ids);
            Assert.Equal(2, byId.Count);
            Assert.Equal(p1 + @"\p1.SEM.11000", Parts.Load(p1).Documents[0].Path);
            Assert.Equal(new[] { p1, p2 }, (IList<string>)Vsdd.Call("GetComponentPathsById", ids));
            Assert.Equal(new[] { p1, p2 }, (IList<string>)Vsdd.Call("GetElementPathsById", new List<string> { Parts.Pub(ids[0]), ids[1] }));
            Assert.Equal(new[] { "p1", "p2" }, (IList<string>)Vsdd.Call("GetComponentTitles", ids));
            Assert.Equal(((DateTime)Parts.Load(p1).Data["LastWriteTime"]).ToString("u"), Vsdd.Call("GetLastWriteTime", new EntityKey(null, p1)));
        }

        #endregion
    }
}
