/*
 * Renames a folder row in the database and then its vault folder. It resolves the key from the
 * path or the ID, rejects the root folder and folders typed "SP", and enforces a name-length limit
 * except in or under the trash folder. It also refuses when another checkout holds the folder
 * tree. The DB update must change exactly one row before the vault rename and the parent folder
 * timestamp update run. Both overloads are synchronized on the instance.
 */
using System;
using System.Collections;

using log4net;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Sdd;
using Fenvilin.VSDD.CommandServer.Remoting;

using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.MDB.Master;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

using Fenvilin.VSDD.Shell;

using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences;
using Fenvilin.VSDD.CommandServer.Components.Persistences;

using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary> フォルダ: フォルダ名称を変更する機能を提供する。 </summary>
    public class FuncRenameFolder : BaseFunction
    {
        /// <summary>フォルダのロギング用オブジェクト</summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Initializes a new instance of the <see cref="FuncRenameFolder"/> class.
        /// </summary>
        /// <param name="funcData">The func data.</param>
        public FuncRenameFolder(FuncData funcData) 
            : base(funcData)
        {
        }

        /// <summary>
        /// フォルダの名称を変更する
        /// </summary>
        /// <param name="commandContext">コマンドコンテキスト</param>
        /// <param name="folderKey">変更対象フォルダキー</param>
        /// <param name="newName">新しいフォルダ名称</param>
        /// <returns>フォルダパス。</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public string RenameFolder(CommandContext commandContext, IEntityKey folderKey, string newName)
        {
            // Delegates with empty computer, user and application names for the lock check.
            return RenameFolder(commandContext, folderKey, newName, String.Empty, String.Empty, String.Empty);
        }

        /// <summary>
        ///  フォルダの名称を変更する
        /// </summary>
        /// <param name="commandContext">コマンドコンテキスト</param>
        /// <param name="folderKey">変更対象フォルダキー</param>
        /// <param name="newName">新しいフォルダ名称</param>
        /// <param name="computerName">コンピュータ名</param>
        /// <param name="userName">ユーザ名</param>
        /// <param name="applicationName">アプリケーション名</param>
        /// <returns>フォルダパス。</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public string RenameFolder(CommandContext commandContext, IEntityKey folderKey, string newName, string computerName, string userName, string applicationName)
        {
            if (folderKey == null)
                throw new ArgumentNullException("folderKey");

            string newPath = null;

            Hashtable dbCondition = new Hashtable();

            try
            {
                IDbFolder dao = DBManager.GetServerHandlingFolder();

                IDbCommon daoCommon = DBManager.GetServerHandlingCommon();

                log.Debug("Before RenameFolder();");

                // With no handle, the ID is looked up from the path and a miss throws. With a
                // handle but no path, the path is read from the DB, because the checks and the
                // vault rename below use it.
                if (String.IsNullOrEmpty(folderKey.Handle))
                {
                    folderKey.Handle = dao.FindFolderId(folderKey.Path);

                    if (String.IsNullOrEmpty(folderKey.Handle))
                        throw new NotFoundIdFromPathException(folderKey.ToString(), "folder is not found.");
                }
                else if (folderKey.Path == null)
                {
                    //1: format folder path from SQL Server
                    folderKey.Path = dao.FindFolderPath(folderKey.Handle);
                }

                //1: root case
                if (IdUtil.RootFolderId.Equals(folderKey.Handle))
                {
                    // The root folder ID is refused with ApplicationException before any DB
                    // change.
                    throw new System.ApplicationException(folderKey + " : can not delete ROOT folder.");
                }

                //1: check if SpecialFolder                
                dbCondition.Clear();
                // Looks for a row with this ID and folder type "SP". Reading any row means a
                // special folder, which is refused.
                dbCondition.Add("@folderId", folderKey.Handle);
                dbCondition.Add("@folderType", "SP");
                
                using (VSDDDataReader reader = dao.SelectFolderID(dbCondition))
                {
                    if (reader.Read())
                    {
                        throw new System.ApplicationException(folderKey + " : can not delete SPECIAL folder.");
                    }
                }

                // The allowed length comes from GetLengthMaxFolderName for the parent folder path,
                // so the limit depends on where the folder sits.
                int lengthMaxFolderName = vSDDPath.GetLengthMaxFolderName(vSDDPath.GetParentFolderPath(folderKey.Path));

                string tmpNewName = string.Empty;
                if (newName != null)
                {
                    // ".."はメッセージ表示の系統が異なり、
                    // "."が含まれるために、FormatValidationでValidaionチェックが通ってしまうため、変換
                    string target = "%" + ((int)'.') + "%"; 
                    tmpNewName = newName.Replace(target, '.'.ToString());
                }
                //トリッシュ以下さがす場合は適用しない                                                               
                if (tmpNewName.Length > lengthMaxFolderName
                    && string.Compare(folderKey.Path, IdUtil.TrashFolderPath, true) != 0
                    && !folderKey.Path.StartsWith(IdUtil.TrashFolderPath + @"\", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Long names are refused unless the folder is the trash folder itself or lies
                    // under it. The trash match is a case-insensitive comparison and a prefix test
                    // that includes the backslash.
                    throw new System.ApplicationException(newName + ": folder name is long.");
                }

                //--------------------------------------------------
                // FiatReady 2.0
                // MDBロック確認
                //--------------------------------------------------
                if (RequireLock)
                {
                    // Only the AnotherCheckOut status blocks the rename. The check covers the
                    // folder tree, not only this folder.
                    if (daoCommon.LoadLockStatusInFolderTree(folderKey, computerName, userName, applicationName)
                        == (int)CheckOutStatus.AnotherCheckOut)
                        throw new ComponentLockException("COMPONENT_LOCK_ANOTHERLOCK");
                }

                // The same table is reused, so it is cleared to drop the check parameters.
                dbCondition.Clear();

                dbCondition.Add("@folderName", newName);
                dbCondition.Add("@folderId", folderKey.Handle);
                // Only exactly one updated row counts as success. Otherwise nothing in the vault
                // changes and null is returned.
                if (dao.UpdateFolderName(dbCondition) == 1)
                {
                    // The folder's own path is passed both as the parent argument and as the
                    // element path.
                    FuncData.VaultOperator.RenameElementFolder(folderKey.Path, folderKey.Path, newName);

                    ComGetParentFolderPath clsGetParentFolderPath = new ComGetParentFolderPath(FuncData);
                    string parentPath = clsGetParentFolderPath.GetParentFolderPath(folderKey.Path);

                    newPath = vSDDPath.Combine(parentPath, newName);
                    
                    // An empty parent path means there is no parent folder whose last-write time
                    // can be updated, so that step is skipped.
                    if (parentPath.Length > 0)
                    {
                        ComUpdateParentFolderLastWriteTime upPrm = new ComUpdateParentFolderLastWriteTime(FuncData);
                        upPrm.UpdateParentFolderLastWriteTime(null, parentPath);
                    }
                }
            }
            finally
            {
                log.Debug("After RenameFolder();");
            }
            // Returns the parent path combined with the new name, or null when the DB update did
            // not change exactly one row.
            return newPath;
        }
    }
}
