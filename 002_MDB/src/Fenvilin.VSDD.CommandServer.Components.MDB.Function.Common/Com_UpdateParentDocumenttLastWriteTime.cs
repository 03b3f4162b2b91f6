/*
 * Sets LastWriteTime on a document, then on its folder and its component when those ids are
 * non-empty. The document update runs first and must affect at least one row; otherwise the method
 * throws and the folder and component are not touched. The folder and component update results are
 * ignored. Nothing is returned.
 */
using System;
using System.Collections;
using System.Reflection;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components.Persistences;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common
{
    internal class ComUpdateParentDocumenttLastWriteTime : BaseFunction
    {
        /// <summary>
        /// ログ出力用
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        internal ComUpdateParentDocumenttLastWriteTime(FuncData funcData) : base(funcData)
        {
        }

        /// <summary>
        /// The key's Handle is used as the document id and its Path only for the error message.
        /// </summary>
        internal void UpdateParentDocumenttLastWriteTime(string folderId,
                                                 string componentId,
                                                 IEntityKey key)
        {
            UpdateParentDocumenttLastWriteTime(folderId,
                                       componentId,
                                       key.Handle,
                                       key.Path);
        }

        internal void UpdateParentDocumenttLastWriteTime(string folderId,
                                                 string componentId,
                                                 string documentId,
                                                 string documentPath
                                                 )
        {
            // パラメータ取得
            IDbComponent componentDb = FuncData.DBManager.GetServerHandlingComponent();
            IDbFolder folderDb = FuncData.DBManager.GetServerHandlingFolder();
            IDbDocument documentDb = FuncData.DBManager.GetServerHandlingDocument();
            // All three handlers are required, even when folderId and componentId are empty.
            if (componentDb == null || folderDb == null || documentDb == null)
            {
                throw new Exception();
            }

            Hashtable parameters = new Hashtable();
            parameters.Add("@documentId", documentId);
            // Only zero affected rows counts as failure, so more than one is accepted, unlike the
            // exactly-one check in the folder and component update classes.
            if (documentDb.UpdateParentDocumenttLastWriteTime(parameters) == 0)
            {
                throw new ApplicationException(documentPath + " : documentPath update failed (LastWriteTime).");
            }

            if (!string.IsNullOrEmpty(folderId))
            {
                // The same Hashtable is reused, so it is cleared to send only "@folderId".
                parameters.Clear();
                parameters.Add("@folderId", folderId);

                // The return value is not checked, so a missing folder does not raise an error.
                folderDb.UpdateParentFolderLastWriteTime(parameters);
            }

            if (!string.IsNullOrEmpty(componentId))
            {
                parameters.Clear();
                parameters.Add("@componentId", componentId);

                // This runs the component handler's document-named update with the component id;
                // its result is also ignored.
                componentDb.UpdateParentDocumenttLastWriteTime(parameters);
            }


        }
    }
}
