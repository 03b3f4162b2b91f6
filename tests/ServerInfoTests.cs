/*
 * Checks the service's diagnostic commands in one sequential test: the connection test, the server
 * time, application versions read from a registry key, and the test-only query command that
 * refuses anything but SELECT.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Microsoft.Win32;
using Xunit;

namespace Fenvilin.VSDD.Tests
{
    /// <summary>
    /// J40 サーバー情報と診断: 接続確認、バージョン、時刻、テスト用クエリ
    /// </summary>
    public class ServerInfoTests
    {
        [Fact]
        public void ServerAnswersConnectionVersionsTimeAndQuery()
        {
            Assert.Equal(true, Vsdd.Call("ConnectionTest", "id"));
            // The offset string is parsed with the invariant culture, and the server clock must be
            // within one minute of the local one.
            var offset = DateTimeOffset.Parse((string)Vsdd.Call("GetCurrentTimeOffset"), System.Globalization.CultureInfo.InvariantCulture);
            Assert.True(Math.Abs((offset - DateTimeOffset.Now).TotalMinutes) < 1);

            // アプリケーションのバージョンはインストール時にレジストリへ登録される
            const string versionsKey = @"SOFTWARE\FENVILIN\VSDD Service\ApplicationVersions";
            // Deleting the key tree (false means no error if it is missing) makes
            // GetApplicationVersions fault. Recreating the key with one value then makes the
            // command return that value.
            Registry.LocalMachine.DeleteSubKeyTree(versionsKey, false);
            Assert.Contains("GetApplicationVersions Error", Assert.ThrowsAny<FaultException>(() => Vsdd.Call("GetApplicationVersions")).Message);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(versionsKey))
            {
                key.SetValue("vSDD Client", "2.4.0");
            }
            Assert.Equal("2.4.0", ((Dictionary<string, string>)Vsdd.Call("GetApplicationVersions"))["vSDD Client"]);

            string name = Vsdd.NewName("q");
            string id = Vsdd.CreateFolder("", name);
            // Each row comes back as comma-joined column values, so the single match reads
            // "id,name".
            var rows = (List<string>)Vsdd.Call("GetDBRecordByQueryForTest", "SELECT FolderID, Name FROM Folders WHERE Name = @Name", new Dictionary<string, object> { { "@Name", name } });
            Assert.Equal(new[] { id + "," + name }, rows);
            // A non-SELECT statement is refused with a fault whose message contains "SELECT query
            // Only".
            var error = Assert.ThrowsAny<FaultException>(() => Vsdd.Call("GetDBRecordByQueryForTest", "DELETE FROM Folders", new Dictionary<string, object>()));
            Assert.Contains("SELECT query Only", error.Message);
        }
    }
}
