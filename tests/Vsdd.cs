using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.VsddWcfService;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fenvilin.VSDD.Tests
{
    /// <summary>
    /// サービスのコマンド操作 (VsddWcfService.ExecuteCommand) を呼ぶテスト用の入口。
    /// run-tests.sh が SQL Server の代替とレジストリ (MONO_REGISTRY_PATH) を用意する。
    /// </summary>
    internal static class Vsdd
    {
        /// <summary>コマンドを実行し、戻り値を返す。</summary>
        public static object Call(string command, params object[] args)
        {
            object[] after;
            return Call(command, args, out after);
        }

        /// <summary>コマンドを実行し、戻り値と呼出し後の引数 (ref/out) を返す。</summary>
        public static object Call(string command, object[] args, out object[] after)
        {
            var formatter = new BinaryFormatter();
            byte[] request;
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, args);
                request = stream.ToArray();
            }
            byte[] reply = new VsddWcfService.VsddWcfService().ExecuteCommand("test-pc", "tester", "Tests", command, request);
            using (var stream = new MemoryStream(reply))
            {
                object[] result = (object[])formatter.Deserialize(stream);
                after = (object[])result[1];
                return result[0];
            }
        }

        /// <summary>フォルダを作成し、フォルダIDを返す (CreateFolder コマンド)。</summary>
        public static string CreateFolder(string parentPath, string name)
        {
            object[] after;
            Call("CreateFolder", new object[] { new EntityKey(null, parentPath), name, "comment", "" }, out after);
            return (string)after[3];
        }

        /// <summary>フォルダに部品を作成し、部品のパスを返す (CreateComponent コマンド)。</summary>
        public static string CreateComponent(string folderPath, string title, string type)
        {
            Call("CreateComponent", new EntityKey(null, folderPath), title, type, "", "comment");
            return vSDDPath.Combine(folderPath, title + vSDDPath.TypeSeparatorChar + type);
        }

        /// <summary>衝突しない名前を作る。</summary>
        public static string NewName(string prefix)
        {
            return prefix + System.Guid.NewGuid().ToString("N").Substring(0, 8);
        }
    }
}
