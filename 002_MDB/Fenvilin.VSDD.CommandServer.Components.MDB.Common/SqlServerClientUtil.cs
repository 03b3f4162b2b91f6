/*
 * Searches the local machine registry for SQL Server client tool folders, newest version first,
 * and returns the first bcp.exe that exists on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Common
{
    /// <summary>
    /// SQLサーバーのクライアントツールのユーティリティ
    /// </summary>
    public static class SqlServerClientUtil
    {
        /// <summary>SQLサーバーのレジストリキー</summary>
        private const string SqlServerRegistryKey = @"SOFTWARE\Microsoft\Microsoft SQL Server";

        /// <summary>
        /// インストールされているSQLサーバーのクライアントツール(新しいバージョン優先)から bcp.exe のフルパスを取得します。
        /// </summary>
        /// <returns>bcp.exe のフルパス。見つからない場合は空文字</returns>
        public static string GetFullPathBcp()
        {
            // A missing SQL Server key means no client tools are registered, so the method returns
            // an empty string.
            using (RegistryKey root = Registry.LocalMachine.OpenSubKey(SqlServerRegistryKey))
            {
                if (root == null) return string.Empty;

                List<int> versions = new List<int>();
                foreach (string name in root.GetSubKeyNames())
                {
                    int version;
                    // Only subkey names that parse as integers count as versions. Other subkeys,
                    // such as instance lists, are ignored.
                    if (int.TryParse(name, out version)) versions.Add(version);
                }
                // Sorting ascending and then reversing puts the highest number first. Example:
                // subkeys 90 and 130 are tried in the order 130, 90.
                versions.Sort();
                versions.Reverse();
                foreach (int version in versions)
                {
                    using (RegistryKey clientSetup = root.OpenSubKey(version + @"\Tools\ClientSetup"))
                    {
                        if (clientSetup == null) continue;
                        // ODBCToolsPath is tried before Path. A folder that is listed but has no
                        // bcp.exe moves on to the next value or the next version.
                        foreach (string valueName in new[] { "ODBCToolsPath", "Path" })
                        {
                            string dir = clientSetup.GetValue(valueName) as string;
                            if (string.IsNullOrEmpty(dir)) continue;
                            string bcp = Path.Combine(dir, "bcp.exe");
                            if (File.Exists(bcp)) return bcp;
                        }
                    }
                }
            }
            return string.Empty;
        }
    }
}
