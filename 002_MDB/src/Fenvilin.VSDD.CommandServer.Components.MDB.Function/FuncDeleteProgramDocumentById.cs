/*
 * Deletes one document of a program, found either by document ID or by file extension and type
 * number. Both public methods first require the program to have a ToolSetup row, returning 1 if
 * not, and return 0 otherwise, including when no document is found. After the document row is
 * removed through deleteDocumentByDocumentId, the vault copy is deleted or evacuated and
 * ComUpdateAttribute.DeleteInsertExistSYPK runs for the program.
 */
using System;
using System.Data.SqlClient;
using System.Collections;
using System.Diagnostics;
using System.IO;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Sdd.AccreditAuthentication;
using Fenvilin.VSDD.CommandServer.Engine.Logging;
using System.Collections.Generic;
using System.Transactions;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;

using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using System.Reflection;
using Fenvilin.VSDD.CommandServer.Engine;
using System.Runtime.CompilerServices;
using log4net;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncDeleteProgramDocumentById : BaseFunction
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        //個別文書対応

        public FuncDeleteProgramDocumentById(FuncData funcData) : base(funcData) { }

        #region プログラム 文書を削除（ドキュメントIDを指定する）
        /// <summary>
        /// プログラム 文書を削除（ドキュメントIDを指定する）
        /// ロックチェック・自身解放・リトライはしないので、利用時は注意のこと
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        public int DeleteProgramDocumentById(CommandContext commandContext, string programId, string documentId, string fileName, string fileTypeNo, string clientName, string userName, string applicationName)
        {
            log.DebugFormat("Before DeleteProgramDocumentById();");
            try
            {
                string realProgramId = Program.GetRealId(programId);
                string realDocumentId = Document.GetRealId(documentId);

                FuncIsExistToolSetupByProgramId funcIsExistToolSetup = new FuncIsExistToolSetupByProgramId(FuncData);

                // Returns 1 when the program has no ToolSetup row, before any lookup or delete.
                if (!funcIsExistToolSetup.isExistToolSetupByProgramId(realProgramId))
                {
                    return 1;
                }

                // With no document ID, the document is looked up by programId as passed, file name
                // and type number; a miss returns 0 and deletes nothing.
                if (string.IsNullOrEmpty(documentId))
                {
                    // ドキュメントIDが空の場合は
                    // ドキュメント名からドキュメントIDを取得
                    string findDocumentId = FuncData.DBManager.GetServerHandlingDocument().FindDocumentId(programId, fileName, fileTypeNo);

                    if (string.IsNullOrEmpty(findDocumentId))
                    {
                        // 見つからない場合は、そのまま終了する
                        return 0;
                    }

                    // The found ID is used only when the real ID derived from the empty documentId
                    // is itself empty.
                    if (string.IsNullOrEmpty(realDocumentId))
                    {
                        log.Debug("DeleteProgramDocumentById();");
                        realDocumentId = findDocumentId;
                    }
                }

                deleteDocumentByDocumentId(realDocumentId);

                // Once the row is gone, the vault file is deleted by real program ID, file name
                // and type number.
                FuncData.VaultOperator.DeleteProgramFile(realProgramId, fileName, fileTypeNo);

                ComUpdateAttribute cUAttr = new ComUpdateAttribute(FuncData);
                cUAttr.DeleteInsertExistSYPK(realProgramId);
                return 0;
            }
            finally
            {
                log.Debug("After DeleteProgramDocumentById();");
            }
        }

        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        public int DeleteProgramDocumentByNameType(CommandContext commandContext, string programId, string fileName, string fileTypeNo, string clientName, string userName, string applicationName)
        {
            log.DebugFormat("Before FuncDeleteProgramDocumentByNameType();");
            try
            {
                string realProgramId = Program.GetRealId(programId);

                FuncIsExistToolSetupByProgramId funcIsExistToolSetup = new FuncIsExistToolSetupByProgramId(FuncData);

                if (!funcIsExistToolSetup.isExistToolSetupByProgramId(realProgramId))
                {
                    return 1;
                }

                IDbDocument iDbDocument = FuncData.DBManager.GetServerHandlingDocument();

                // The extension keeps its leading dot, for example ".nc" from "a.nc", and is
                // matched together with the type number.
                string documentExt = Path.GetExtension(fileName);
                string documentPath = string.Empty;
                string documentId = string.Empty;
                bool success = false;

                // On success the ref arguments receive the document's ID and stored path; a miss
                // returns 0.
                success = iDbDocument.FindDocumentIdByExtension(realProgramId, documentExt, fileTypeNo, ref documentId, ref documentPath);

                if (!success)
                {
                    return 0;
                }

                deleteDocumentByDocumentId(documentId);
                // This variant evacuates the vault file using the found document path rather than
                // deleting it by file name.
                FuncData.VaultOperator.EvacuateProgramFile(realProgramId, documentPath, fileTypeNo);
                ComUpdateAttribute cUAttr = new ComUpdateAttribute(FuncData);
                cUAttr.DeleteInsertExistSYPK(realProgramId);
                return 0;
            }
            finally
            {
                log.Debug("After FuncDeleteProgramDocumentByNameType();");
            }
        }
        #endregion

        #region 文書を削除する
        private int deleteDocumentByDocumentId(string documentId)
        {

            // An empty ID throws ArgumentException, so callers must resolve the ID first.
            if (string.IsNullOrEmpty(documentId))
            {
                throw new ArgumentException();
            }

            List<string> idList = new List<string>();
            // The ID is passed through Document.GetRealId and wrapped as a one-item IN list by
            // DBHandlingUtil.createQueryIn; the number of deleted rows is returned but ignored by
            // callers.
            idList.Add(Document.GetRealId(documentId));

            IDbDocument iDbDoc = DBManager.GetServerHandlingDocument();

            Hashtable ht = new Hashtable();
            ht.Clear();
            ht.Add("[@strIdList]", DBHandlingUtil.createQueryIn(idList));

            return iDbDoc.DeleteForDocumentFolder(ht);
        }
        #endregion
    }
}
