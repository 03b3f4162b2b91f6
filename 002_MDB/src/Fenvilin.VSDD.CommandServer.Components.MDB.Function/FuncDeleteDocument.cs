/*
 * Deletes a single document, either by key or by the file extension and type within a component.
 * Both paths resolve missing IDs from paths and write them back into the caller's key. Both apply
 * the component lock check only for client requests when RequireLock is set. Both clear the
 * component's document icon flag through ComAddDocIconFlg before ComDeleteDocumentInternal removes
 * the document. DeleteDocument first finds the owning component through
 * selectComponentByDocumentId, while DeleteDocumentByNameType already has the component and
 * searches it for the document.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Reflection;
using System.IO;

using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Engine.Logging;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Sdd.AccreditAuthentication;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using log4net;
using System.Runtime.CompilerServices;
using Fenvilin.VSDD.Components;

using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncDeleteDocument : BaseFunction
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private Boolean isDebug = false;

        public FuncDeleteDocument(FuncData funcData) : base(funcData) { }

        #region 指定した文書を削除する
        /// <summary>
        /// 指定した文書を削除する
        /// </summary>
        /// <returns></returns>
        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        public Boolean DeleteDocument(CommandContext commandContext, IEntityKey documentKey, string computerName, string userName, string applicationName, Boolean clientRequest)
        {
            // A null key is rejected up front because the method reads and writes
            // documentKey.Handle.
            if (documentKey == null)
            {
                throw new ArgumentNullException("documentKey");
            }

            try
            {
                logger.Debug(("Before DeleteDocument();"));

                IDbDocument iDbDocument = FuncData.DBManager.GetServerHandlingDocument();

                string componentId = null;
                // When only a path is given, the looked-up document ID is stored back into the
                // caller's key, so the caller sees the resolved handle afterwards.
                if (string.IsNullOrEmpty(documentKey.Handle))
                {
                    documentKey.Handle = iDbDocument.FindDocumentId(documentKey.Path);
                }
                // The owning component ID feeds both the lock check and the icon flag update; it
                // is an empty string when no component row matches.
                componentId = selectComponentByDocumentId(documentKey.Handle);

                // The lock check runs only for client requests with RequireLock set; if the caller
                // may not update the component, ComponentLockException is thrown before anything
                // changes.
                if (clientRequest && RequireLock)
                {
                    FuncLoadLockStatus currentLockStatus = new FuncLoadLockStatus(FuncData);
                    currentLockStatus.componentLevel = ComponentLevel.COMPONENT;

                    if (!currentLockStatus.GetEnableUpdate(null, componentId, computerName, userName, applicationName))
                    {
                        throw new ComponentLockException();
                    }
                }

                // The component key carries only the ID, with an empty path.
                IEntityKey componentKey = new EntityKey(componentId, string.Empty);

                ComAddDocIconFlg comAddDocIconFlg = new ComAddDocIconFlg(FuncData);

                // The component's document icon flag is cleared before the document itself is
                // removed.
                comAddDocIconFlg.DelDocIconFlg(componentKey, documentKey);

                ComDeleteDocumentInternal comDeleteDocumentInternal = new ComDeleteDocumentInternal(FuncData);

                // Returns the internal delete's result; the finally block logs on every exit,
                // including exceptions.
                return comDeleteDocumentInternal.DeleteDocumentInternal(documentKey);
            }
            finally
            {
                logger.Debug(("After DeleteDocument();"));
            }
        }
        #endregion

        #region ドキュメントIDを指定してパーツを取得する

        /// <summary>
        /// ドキュメントIDを指定してパーツを取得する
        /// </summary>
        /// <returns></returns>
        private string selectComponentByDocumentId(string documentId)
        {
            logger.Debug(("Before selectComponentByDocumentId();"));
            // Starts as an empty string, so a document with no matching row yields "" rather than
            // null.
            string componentId = "";
            try
            {
                IDbComponent iDbComponent = FuncData.DBManager.GetServerHandlingComponent();
                if (iDbComponent == null)
                {
                    // A missing component handler is raised as a plain Exception with no message.
                    throw new System.Exception();
                }

                Hashtable ht = new Hashtable();
                ht["@DocumentID"] = documentId;

                using (VSDDDataReader vSDDDataReader = iDbComponent.selectComponentByDocumentId(ht))
                {
                    // Only the first row is used, so a document linked to several components
                    // resolves to whichever row comes first.
                    while (vSDDDataReader.Read())
                    {
                        componentId = vSDDDataReader.GetString("ComponentID");
                        break;
                    }
                }

                return componentId;
            }
            finally
            {
                logger.Debug(("After selectComponentByDocumentId();"));
            }
        }
        #endregion

        #region 指定したパーツから拡張子を指定して文書を削除する
        /// <summary>
        /// 指定したパーツから拡張子を指定して文書を削除する
        /// </summary>
        /// <returns></returns>
        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        public void DeleteDocumentByNameType(CommandContext commandContext, IEntityKey componentKey, string fileName, string fileType, string computerName, string userName, string applicationName, Boolean clientRequest)
        {
            if (componentKey == null)
            {
                throw new ArgumentNullException("componentKey");
            }

            try
            {
                logger.Info("Before DeleteDocumentByNameType();");

                IDbComponent iDbComponent = FuncData.DBManager.GetServerHandlingComponent();

                // As in DeleteDocument, a handle resolved from the path is written back into the
                // caller's componentKey.
                if (string.IsNullOrEmpty(componentKey.Handle))
                {
                    componentKey.Handle = iDbComponent.FindComponentId(componentKey.Path);
                }
                logger.Debug("ComponentId : " + componentKey.Handle);

                IDbDocument iDbDocument = FuncData.DBManager.GetServerHandlingDocument();

                // The extension includes the leading dot: "part.pdf" gives ".pdf", and a name with
                // no extension gives an empty string, which is passed on as is.
                string documentExt = Path.GetExtension(fileName);
                string documentPath = string.Empty;
                string documentId = string.Empty;
                bool success = false;

                logger.Debug("DocumentId : " + documentId);

                // On success the ref arguments receive the found document's ID and path; only the
                // ID is used below.
                success = iDbDocument.FindDocumentIdByExtension(componentKey.Handle, documentExt, fileType, ref documentId, ref documentPath);

                if (success)
                {
                    logger.Debug("The document exist.");

                    // The lock check happens only after the document is found, so a missing
                    // document never triggers ComponentLockException.
                    if (clientRequest && RequireLock)
                    {
                        FuncLoadLockStatus currentLockStatus = new FuncLoadLockStatus(FuncData);
                        currentLockStatus.componentLevel = ComponentLevel.COMPONENT;

                        if (!currentLockStatus.GetEnableUpdate(null, componentKey.Handle, computerName, userName, applicationName))
                        {
                            throw new ComponentLockException();
                        }
                    }

                    IEntityKey documentKey = new EntityKey(documentId, null);

                    ComAddDocIconFlg comAddDocIconFlg = new ComAddDocIconFlg(FuncData);

                    comAddDocIconFlg.DelDocIconFlg(componentKey, documentKey);

                    ComDeleteDocumentInternal comDeleteDocumentInternal = new ComDeleteDocumentInternal(FuncData);

                    // The outcome is only logged; the method returns nothing, so callers learn of
                    // a failure only through exceptions.
                    if (comDeleteDocumentInternal.DeleteDocumentInternal(documentKey))
                    {
                        logger.Debug("DeleteDocumentInternal success.");
                    }
                    else
                    {
                        logger.Debug("DeleteDocumentInternal failed.");
                    }
                }
                else
                {
                    // No matching document means nothing is deleted and no exception is raised.
                    logger.Debug("The document does not exist.");
                }
            }
            finally
            {
                logger.Info("After DeleteDocumentByNameType();");
            }
        }
        #endregion

    }
}
