/*
 * Gives the tests an in-process entry to the service's command API. Call serializes the arguments
 * as ExecuteCommand receives them and creates a new VsddWcfService for each call. It then unpacks
 * the reply: element 0 is the return value and element 1 holds the arguments after the call. The
 * other helpers build on Call to create folders and parts, find IDs and run SQL. Stream uses the
 * streaming service, and WithFuncData runs code on the service's own FuncData and commits it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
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
            // Runs the full overload and discards the arguments returned after the call.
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
            // Every call uses the same fixed client PC, user and application names.
            byte[] reply = new VsddWcfService.VsddWcfService().ExecuteCommand("test-pc", "tester", "Tests", command, request);
            using (var stream = new MemoryStream(reply))
            {
                object[] result = (object[])formatter.Deserialize(stream);
                // result[1] is the argument array after the call, where values written into ref or
                // out parameters are read.
                after = (object[])result[1];
                return result[0];
            }
        }

        /// <summary>フォルダを作成し、フォルダIDを返す (CreateFolder コマンド)。</summary>
        public static string CreateFolder(string parentPath, string name)
        {
            object[] after;
            Call("CreateFolder", new object[] { new EntityKey(null, parentPath), name, "comment", "" }, out after);
            // CreateFolder writes the new folder ID into its fourth argument, which is index 3 of
            // after.
            return (string)after[3];
        }

        /// <summary>フォルダに部品を作成し、部品のパスを返す (CreateComponent コマンド)。</summary>
        public static string CreateComponent(string folderPath, string title, string type)
        {
            Call("CreateComponent", new EntityKey(null, folderPath), title, type, "", "comment");
            // The path is built locally from the folder path, the title,
            // vSDDPath.TypeSeparatorChar and the type, not read back from the service.
            return vSDDPath.Combine(folderPath, title + vSDDPath.TypeSeparatorChar + type);
        }

        /// <summary>ストリーミングサービスでコマンドを実行し、返った LargeData を読む。</summary>
        public static byte[] Stream(string command, params object[] args)
        {
            var request = new MemoryStream();
            new BinaryFormatter().Serialize(request, args);
            // The whole returned stream is copied into memory, and using disposes the stream
            // afterwards.
            using (Stream stream = new VsddWcfService.VsddWcfStreamingService().ExecuteStreamingCommand("test-pc", "tester", "Tests", command, request.ToArray()))
            {
                var bytes = new MemoryStream();
                stream.CopyTo(bytes);
                return bytes.ToArray();
            }
        }

        /// <summary>SQL の結果行を「列,列,...」で返す (GetDBRecordByQueryForTest コマンド、パラメータは @id)。</summary>
        public static List<string> Query(string sql, string id)
        {
            return (List<string>)Call("GetDBRecordByQueryForTest", sql, new Dictionary<string, object> { { "@id", id } });
        }

        /// <summary>部品パスから部品ID (LoadComponent コマンド) を得る。</summary>
        public static string ComponentId(string path)
        {
            // LoadComponent returns the part's fields as a dictionary, and the ID is read from the
            // "ComponentID" key.
            return (string)((IDictionary<string, object>)Call("LoadComponent", new EntityKey(null, path)))["ComponentID"];
        }

        /// <summary>サービスと同じ FuncData で処理を実行してコミットする。</summary>
        public static void WithFuncData(Action<FuncData> body)
        {
            Assembly assm;
            FuncData funcData = VsddWcfService.VsddWcfService.CreateFuncData("test-pc", "tester", "Tests", out assm);
            try
            {
                body(funcData);
                // Commits only if body returns without throwing, and the finally block always
                // disconnects.
                funcData.DBManager.Commit();
            }
            finally
            {
                funcData.DBManager.DisConnection();
            }
        }

        /// <summary>衝突しない名前を作る。</summary>
        public static string NewName(string prefix)
        {
            // Adds the first 8 hex digits of a new GUID, so names from different runs are very
            // unlikely to clash.
            return prefix + System.Guid.NewGuid().ToString("N").Substring(0, 8);
        }
    }
}
