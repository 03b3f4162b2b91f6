/*
 * Reads the application version values from one fixed HKLM subkey into a dictionary that maps each
 * value name to its data as text. A missing key, or any exception while reading, is logged and
 * becomes a null result. Callers must therefore tell null (no key or failure) apart from an empty
 * dictionary (key present, no values).
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Microsoft.Win32;

namespace Fenvilin.VSDD.CommandServer.Infra
{
    /// <summary>
    /// レジストリ（HKEY_LOCAL_MACHINE）の読み出しを行います。
    /// </summary>
    public static class RegistryUtil
    {
        #region フィールド

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>アプリケーションのバージョンを登録するキー</summary>
        private const string ApplicationVersionsKey = @"SOFTWARE\FENVILIN\VSDD Service\ApplicationVersions";

        #endregion

        #region メソッド

        /// <summary>
        /// レジストリに登録されたアプリケーションのバージョンを取得します。
        /// キー HKLM\SOFTWARE\FENVILIN\VSDD Service\ApplicationVersions の値（名前：アプリケーション名、データ：バージョン）です。
        /// </summary>
        /// <returns>アプリケーション名とバージョンの辞書。キーが読めないときは null</returns>
        public static Dictionary<string, string> GetApplicationVersions()
        {
            try
            {
                // The key is opened with writable set to false, so only read access is needed.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ApplicationVersionsKey, false))
                {
                    if (key == null)
                    {
                        log.ErrorFormat("registry key not found: {0}", ApplicationVersionsKey);
                        return null;
                    }
                    Dictionary<string, string> versions = new Dictionary<string, string>();
                    foreach (string name in key.GetValueNames())
                    {
                        // Convert.ToString turns every value's data into text, so non-string
                        // values appear too. If the default (unnamed) value is set, it shows up
                        // under an empty-string name.
                        versions[name] = Convert.ToString(key.GetValue(name));
                    }
                    return versions;
                }
            }
            catch (Exception ex)
            {
                log.Error("GetApplicationVersions failed.", ex);
                return null;
            }
        }

        #endregion
    }
}
