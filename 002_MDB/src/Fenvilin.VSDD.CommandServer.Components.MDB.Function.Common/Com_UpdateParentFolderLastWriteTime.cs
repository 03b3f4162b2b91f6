/*
 * Sets LastWriteTime on one folder and returns the folder id it used. When no id is given, the id
 * is found from the folder path. The root folder is never updated, whether it is given directly or
 * found from the path. A missing folder, or an update that does not change exactly one row,
 * throws.
 */
using System;
using System.Collections;
using System.Reflection;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.Persistences;
using Fenvilin.VSDD.Components.Persistences;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
    internal class ComUpdateParentFolderLastWriteTime : BaseFunction
    {
        /// <summary>
        /// ログ出力用
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// ログ出力
        /// </summary>
        private bool isDebug = false;

        internal ComUpdateParentFolderLastWriteTime(FuncData funcData) : base(funcData)
        {
        }

        /// <summary>
        /// 親フォルダの LastWriteTime を更新する。 
        /// </summary>
        /// <param name="key"></param>
        /// <returns>フォルダ ID</returns>
        internal string UpdateParentFolderLastWriteTime(IEntityKey key)
        {
            // The key's Handle is the folder id and its Path the folder path.
            return UpdateParentFolderLastWriteTime(key.Handle, key.Path);
        }

        /// <summary>
        /// 親フォルダの LastWriteTime を更新する。 
        /// </summary>
        /// <param name="folderId"></param>
        /// <param name="folderPath"></param>
        /// <returns>フォルダ ID</returns>
        internal string UpdateParentFolderLastWriteTime(string folderId,
                                                     string folderPath)
        {
            // パラメータ取得
            IDbFolder folderDb = FuncData.DBManager.GetServerHandlingFolder();
            if (folderDb == null)
            {
                throw new Exception();
            }

            // A root id returns at once, with no lookup and no write.
            if (Fenvilin.VSDD.CommandServer.Components.Persistences.IdUtil.IsRootFolderId(folderId))
            {
                return folderId;
            }
            if (folderId == null)
            {
                // The path is used only when the id is null; a given id is not checked against the
                // path.
                folderId = folderDb.FindFolderId(folderPath);
                // This root check runs before the null check, so it receives the lookup result
                // even when that is null.
                if (Fenvilin.VSDD.CommandServer.Components.Persistences.IdUtil.IsRootFolderId(folderId))
                {
                    // ルートフォルダは更新しない。
                    return folderId;
                }
                if (folderId == null)
                {
                    throw new NotFoundIdFromPathException(folderPath, "folder is not found.");
                }
            }

            Hashtable parameters = new Hashtable();
            parameters.Add("@folderId", folderId);
            // Zero or several affected rows both count as failure.
            if (folderDb.UpdateParentFolderLastWriteTime(parameters) != 1)
            {
                throw new ApplicationException(folderPath + " : folder update failed (LastWriteTime).");
            }

            // The returned id is the one that was updated, including one resolved from the path.
            return folderId;

        }
    }
}
