/*
 * Renames a document row in the database, then renames its file in the vault and refreshes a
 * last-write time. RenameDocument first resolves the key. With no handle it looks the ID up from
 * the path; with a handle it normalizes that handle through Document.GetRealId and fetches the
 * path when missing. The DB update count decides whether the vault rename, the new path and the
 * timestamp update happen, and calls are synchronized on the instance.
 */
using System;
using System.Collections;

using log4net;
using Fenvilin.VSDD.Commons;

using Fenvilin.VSDD.Shell;

using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Sdd;
using Fenvilin.VSDD.CommandServer.Remoting;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.MDB.Core;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Stores;


using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    class FuncRenameDocument : BaseFunction
    {
        /// <summary>コンポーネントのロギング用オブジェクト</summary>
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public FuncRenameDocument(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// Document名称を変更
        /// </summary>
        /// <param name="commandContext">コマンドコンテキスト</param>
        /// <param name="documentKey">Document情報</param>
        /// <param name="newFileName">新しいDocument名</param>
        /// <param name="newFileTypeNo">新しいDocumentファイルタイプ</param>
        
        /// <returns>Documentパス。</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public string RenameDocument(CommandContext commandContext, IEntityKey documentKey, string newFileName, string newFileTypeNo)
        {
            // Stays null unless the DB rename changes exactly one row, and that null is what the
            // caller receives.
            string _newFilePath = null;
            string _parentPath = null;
            try
            {
                logger.Debug("Before RenameDocument();");
                
                IDbDocument dao = FuncData.DBManager.GetServerHandlingDocument();
                IDbFolder daoFolder = FuncData.DBManager.GetServerHandlingFolder();

                // Both DAOs are required before anything is looked up or changed.
                if (dao == null || daoFolder == null)
                {
                    throw new Exception();
                }

                if (String.IsNullOrEmpty(documentKey.Handle))
                {
                    documentKey.Handle = dao.FindDocumentId(documentKey.Path);
                    if (String.IsNullOrEmpty(documentKey.Handle))
                        throw new NotFoundIdFromPathException(documentKey.ToString(), "document is not found.");
                }
                else
                {
                    // A given handle is normalized with GetRealId before it is used. The path is
                    // fetched only when missing, and a missing path throws after an error is
                    // logged.
                    documentKey.Handle = Document.GetRealId(documentKey.Handle);
                    // パスが分かっていない場合
                    if (documentKey.Path == null)
                    {
                        //2: format document folder path from SQL Server
                        documentKey.Path = dao.FindDocumentPath(documentKey.Handle);
                        if (documentKey.Path == null)
                        {
                            logger.Error("documentKey.Path is NotFound");
                            throw new System.Exception("documentKey.Path is NotFound");
                        }
                    }
                }
                
                // New file name, new type number and the document ID are passed as named SQL
                // parameters.
                Hashtable htTmp = new Hashtable();
                htTmp.Add("@fileName", newFileName);
                htTmp.Add("@fileType", newFileTypeNo);
                htTmp.Add("@documentId", documentKey.Handle);

                //削除機能が実行できても、コンポーネントファイルが存在しない可能性も考え
                //Vaultの更新は後に実行し、DBの結果だけで成否を判定する
                int ret = dao.RenameDocument(htTmp);

                // The parent folder path is taken from the old path. It is computed before the
                // result check, so it is read even when the rename fails.
                ComGetParentFolderPath clsGetParentFolderPath = new ComGetParentFolderPath(FuncData);
                _parentPath = clsGetParentFolderPath.GetParentFolderPath(documentKey.Path);

                // Only a count of exactly one counts as success. Any other count skips the vault
                // and timestamp work and returns null.
                if (ret == 1)
                {
                    VaultOperator vOp = this.FuncData.VaultOperator;

                    // Folder, file name and type number are split from the old path because the
                    // vault rename needs both the old and the new name and type.
                    string folderPath = vSDDPath.GetParentPath(documentKey.Path);
                    string workFilename = vSDDPath.GetDocumentFileName(documentKey.Path);
                    string fileTypeNo = vSDDPath.GetDocumentFileTypeNo(documentKey.Path);

                    vOp.RenameFile(_parentPath, folderPath,
                        workFilename, fileTypeNo, newFileName, newFileTypeNo);

                    // The returned path is the same folder plus the new file name,
                    // TypeSeparatorChar and the new type number.
                    _newFilePath = vSDDPath.Combine(folderPath, newFileName + vSDDPath.TypeSeparatorChar + newFileTypeNo);

                    // 最終更新時刻の更新
                    if (string.Compare(_parentPath, folderPath, true) != 0)
                    {
                        // When the document's folder differs, case-insensitively, from the path
                        // ComGetParentFolderPath returned, the component-level last-write time is
                        // updated for folderPath. When they are equal, the folder-level update
                        // runs on folderPath.
                        ComUpdateParentComponentLastWriteTime upObj = new ComUpdateParentComponentLastWriteTime(this.FuncData);
                        upObj.UpdateParentComponentLastWriteTime(null, null, folderPath);
                    }
                    else
                    {
                        ComUpdateParentFolderLastWriteTime upObj = new ComUpdateParentFolderLastWriteTime(this.FuncData);
                        upObj.UpdateParentFolderLastWriteTime(null, folderPath);
                    }
                }
            }
            finally
            {
                logger.Debug("After RenameDocument();");
            }
            return _newFilePath;
        }

    }

}
