/*
 * Holds process-wide backup and restore flags and a registry-backed list of vault paths. The list
 * is kept as value names under one key in HKEY_LOCAL_MACHINE. Load, Add, Remove and Clear open
 * that key writable, so they need write access there. Setting the backup flag has side effects:
 * true resets the in-memory BackUpMdbVaultList, and false runs
 * FuncClearBackupMdbVault.ClearBackupMdbVault. All state is static, with no locking.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.IO;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Common
{
    public class BackupRestoreRunningState
    {
        private static bool _backupRunningState = false;
        private static bool _restoreRunnningState = false;

        /// <summary>
        /// バックアップ中状態プロパティ
        /// </summary>
        public static bool backupRunningState
        {
            get
            {
                return _backupRunningState;
            }
            set
            {
                _backupRunningState = value;

                // The clear runs on every assignment of false, even if the flag was already false.
                if (!_backupRunningState)
                {
                    FuncClearBackupMdbVault funcClear = new FuncClearBackupMdbVault();
                    funcClear.ClearBackupMdbVault();
                }
                else
                {
                    // バックアップ終了時にレジストリにアクセスするのを防ぐため
                    // バックアップ開始時に落としておく
                    BackUpMdbVaultList = new List<string>();
                }
            }
        }

        /// <summary>
        /// Null until backupRunningState is first set to true. Nothing here fills it.
        /// </summary>
        public static List<string> BackUpMdbVaultList;

        /// <summary>
        /// リストア中状態プロパティ
        /// </summary>
        public static bool restoreRunnningState
        {
            get
            {
                return _restoreRunnningState;
            }
            set
            {
                _restoreRunnningState = value;
            }
        }

        public const string RegistryVsddBackupSavePath = @"SOFTWARE\FENVILIN\VSDD Service\BackupSavePath";
        
        public static List<string> LoadBackUpMdbVaultList()
        {
            List<string> ret = new List<string>();

            // Because the key is opened writable and created when absent, reading the list can
            // also create an empty key.
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(RegistryVsddBackupSavePath, true);
            if (regKey == null)
            {
                regKey = Registry.LocalMachine.CreateSubKey(RegistryVsddBackupSavePath);
            }

            // Only the value names form the list; the stored data is ignored.
            ret = new List<string>(regKey.GetValueNames());
            regKey.Close();
            return ret;
        }

        public static void AddBackUpMdbVaultList(string mdbVaultPath)
        {
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(RegistryVsddBackupSavePath, true);
            if (regKey == null)
            {
                regKey = Registry.LocalMachine.CreateSubKey(RegistryVsddBackupSavePath);
            }

            // 大文字小文字の区別があるのでパスはそのまま登録する
            if (regKey.GetValue(mdbVaultPath) == null)
            {
                // The data "0" is a placeholder. An existing name is left as it is, so adding the
                // same path twice keeps one entry.
                regKey.SetValue(mdbVaultPath, "0");
            }

            regKey.Close();
        }

        public static void RemoveBackUpMdbVaultList(string mdbVaultPath)
        {
            FileInfo dbVaultFileInfo = new FileInfo(mdbVaultPath);

            // バーチャルフォルダの場合再帰する
            if (Directory.Exists(mdbVaultPath))
            {
                // For a directory, every file beneath it at any depth is removed first, then the
                // directory path itself is removed below.
                DirectoryInfo dirInfo = new DirectoryInfo(mdbVaultPath);
                foreach (FileInfo fileInfo in dirInfo.GetFiles("*", SearchOption.AllDirectories))
                {
                    RemoveBackUpMdbVaultList(fileInfo.FullName);
                }
            }

            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(RegistryVsddBackupSavePath, true);
            if (regKey == null)
            {
                // A missing key means there is nothing to remove, so Remove does not create it.
                return;
            }

            // Passing throwOnMissingValue false makes removing an unlisted path a no-op.
            regKey.DeleteValue(mdbVaultPath, false);
            regKey.Close();
        }

        public static void ClearBackUpMdbVault()
        {
            List<string> ret = new List<string>();

            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(RegistryVsddBackupSavePath, true);
            if (regKey == null)
            {
                regKey = Registry.LocalMachine.CreateSubKey(RegistryVsddBackupSavePath);
            }

            // Deletes every value but leaves the key in place. If the key is absent, it is created
            // empty first.
            string[] keyNames = regKey.GetValueNames();
            foreach (string keyName in keyNames)
            {
                regKey.DeleteValue(keyName, false);
            }

            regKey.Close();
        }



    }
}
