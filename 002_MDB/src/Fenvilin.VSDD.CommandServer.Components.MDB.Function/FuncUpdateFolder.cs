/*
 * Applies a property map to one folder through the folder handler. The folder id is resolved from
 * the path first if needed, and the path is filled in afterwards when the update touched exactly
 * one row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Stores;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Engine;
using System.Runtime.CompilerServices;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// フォルダを変更する。
    /// </summary>
    public class FuncUpdateFolder : BaseFunction
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public FuncUpdateFolder(FuncData funcData) : base(funcData) { }

        /// <summary>
        /// フォルダを変更する。
        /// </summary>
        /// <param name="folderKey">対象のフォルダを識別するキー</param>
        /// <param name="dataMap">プロパティと値のマップ</param>
        /// <returns>成功と失敗</returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool UpdateFolder(CommandContext commandContext, IEntityKey folderKey, IDictionary<string, object> dataMap)
        {
            // Only the key is checked; dataMap is passed to UpdateFolders as given, including a
            // null map.
            if (folderKey == null)
            {
                throw new ArgumentNullException("folderKey");
            }

            int result = 0;
            try
            {
                IDbFolder folderDBHandling = DBManager.GetServerHandlingFolder();
                log.Debug("Before UpdateFolder();");
                // Only a null Handle triggers the lookup; an empty string is passed on as the id.
                if (folderKey.Handle == null)
                {
                    folderKey.Handle = folderDBHandling.FindFolderId(folderKey.Path);
                    // A path that resolves to no folder throws before any update, and the key
                    // keeps a null Handle.
                    if (folderKey.Handle == null)
                    {
                        throw new NotFoundIdFromPathException(folderKey.ToString(), "folder is not found.");
                    }
                }


                // result is the row count reported by UpdateFolders.
                result = folderDBHandling.UpdateFolders(folderKey.Handle, dataMap);
                if (result == 1)
                {
                    if (folderKey.Path == null)
                    {
                        folderKey.Path = folderDBHandling.FindFolderPath(folderKey.Handle);
                    }
                }
            }
            finally
            {
                log.Debug("After UpdateFolder();");
            }
            // True only when exactly one folder row changed; 0 or any higher count returns false.
            return result == 1;
        }
    }
}
