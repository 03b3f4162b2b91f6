/*
 * Reads service settings from one registry key under HKEY_LOCAL_MACHINE through GetValue, which
 * opens the key on each call and returns null when the key or the value is missing. Each property
 * reads the registry again on every access, so a changed value is seen on the next read. Each
 * property applies its own default when the value is absent: an empty list, false, or a folder
 * under InstallLocation or the application base directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace Fenvilin.VSDD.Commons
{
    /// <summary>
    /// vSDD サービスの設定情報 (レジストリ SOFTWARE\FENVILIN\VSDD Service の値) を提供する。
    /// </summary>
    public static class vSDDInfo
    {
        #region 定数

        /// <summary>設定のレジストリキー</summary>
        private const string RegistryKey = @"SOFTWARE\FENVILIN\VSDD Service";

        /// <summary>保管庫内のプログラムドキュメントを表す要素パスの先頭 (<c>PROGRAM.DOCUMENT\プログラムID</c>)</summary>
        public const string VaultProgramDocumentFolder = "PROGRAM.DOCUMENT";

        #endregion

        #region プロパティ

        /// <summary>
        /// 一時作業フォルダ。無ければ作成する。
        /// </summary>
        public static string TempDirectoryPath
        {
            get
            {
                // The temp path comes from the running account's environment, and CreateDirectory
                // does nothing when the folder already exists.
                string path = Path.Combine(Path.GetTempPath(), "vSDD");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// 保管庫のフォルダ (MDBBasePath 配下の Vault。MDBBasePath が無い場合は InstallLocation\Components_1.0.0.0 配下)。
        /// </summary>
        public static string VaultDirectoryPath
        {
            get
            {
                string basePath = GetValue("MDBBasePath");
                if (string.IsNullOrEmpty(basePath))
                {
                    basePath = Path.Combine(GetValue("InstallLocation") ?? AppDomain.CurrentDomain.BaseDirectory, "Components_1.0.0.0");
                }
                return Path.Combine(basePath, "Vault");
            }
        }

        /// <summary>
        /// ロック中でも更新を許可するアプリケーション名の一覧 (値 AllowUpdateAppNameOnLocked、"," または ";" 区切り)。
        /// </summary>
        public static IList<string> AllowUpdateAppNameOnLocked
        {
            get
            {
                // Example: " A; B,,C " gives [A, B, C]. Empty pieces from doubled separators are
                // removed by Split, and pieces that are only whitespace are dropped after Trim.
                return (GetValue("AllowUpdateAppNameOnLocked") ?? string.Empty)
                    .Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
            }
        }

        /// <summary>
        /// SEMから溶接プログラム (ポイント設定) を読み込まない設定 (値 NotLoadWeldProgramFromSem が "1" または "true")。
        /// </summary>
        public static bool NotLoadWeldProgramFromSem
        {
            get
            {
                string value = GetValue("NotLoadWeldProgramFromSem");
                // The compare ignores case, so TRUE and True also count; null or any other text
                // gives false.
                return "1".Equals(value) || string.Compare("true", value, true) == 0;
            }
        }

        #endregion

        #region private

        private static string GetValue(string name)
        {
            // OpenSubKey returns null for a missing key, and using a null reference in a using
            // statement is allowed.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryKey))
            {
                object value = key == null ? null : key.GetValue(name);
                // A value that is not a string, such as a DWORD, comes back through ToString, so a
                // DWORD of 1 reads as "1" and satisfies NotLoadWeldProgramFromSem.
                return value == null ? null : value.ToString();
            }
        }

        #endregion
    }
}
