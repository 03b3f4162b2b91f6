/*
 * Deletes one document of a program identified either by program keys or by program ID, file name
 * and type number. DeleteProgramDocumentByKeys converts the keys to a program ID through
 * ComChangeProgramKeysToProgramId. Both methods then find the document by name and type, delete
 * its row, remove the vault file and call DeleteInsertExistSYPK for the program.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function {
    using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
    using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
    using Fenvilin.VSDD.CommandServer.Engine;
    using Fenvilin.VSDD.Components;
    using Fenvilin.VSDD.Components.Persistences;
    using log4net;
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.CompilerServices;

    public class FuncDeleteProgramDocumentByKeys : BaseFunction {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FuncDeleteProgramDocumentByKeys(FuncData funcData) : base(funcData)
        {
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public int DeleteProgramDocumentByKeys(CommandContext commandContext, IProgramKeys keys, string fileName, string fileTypeNo, string clientName, string userName, string applicationName)
        {
            log.DebugFormat("Before DeleteProgramDocumentByKeys();", new object[0]);
            try {
                ComChangeProgramKeysToProgramId id = new ComChangeProgramKeysToProgramId(FuncData);
                string prgmId = null;
                // A non-zero code from the key conversion is returned unchanged and nothing is
                // deleted; prgmId is used only when the conversion returns 0.
                int result = id.changeProgramKeysToProgramId(keys, string.Empty, out prgmId);
                if (result != 0)
                {
                    return result;
                }
                string documentId = FuncData.DBManager.GetServerHandlingDocument().FindDocumentId(prgmId, fileName, fileTypeNo);
                if (string.IsNullOrEmpty(documentId))
                {
                    // A missing document returns 2 here, unlike DeleteProgramDocumentByNameType
                    // below, which returns 0 for the same case.
                    return 2;
                }
                deleteDocumentByDocumentId(documentId);
                // The vault file is deleted outright, after the database row.
                FuncData.VaultOperator.DeleteProgramFile(prgmId, fileName, fileTypeNo);
                ComUpdateAttribute attribute = new ComUpdateAttribute(FuncData);
                attribute.DeleteInsertExistSYPK(prgmId);
                return 0;
            }
            finally
            {
                log.Debug("After DeleteProgramDocumentByKeys();");
            }
        }

        private int deleteDocumentByDocumentId(string documentId)
        {
            // An empty ID throws ArgumentException; otherwise the real ID is sent as a one-item IN
            // list and the deleted row count is returned.
            if (string.IsNullOrEmpty(documentId))
            {
                throw new ArgumentException();
            }
            List<string> idList = new List<string> {
                Document.GetRealId(documentId)
            };
            IDbDocument serverHandlingDocument = base.DBManager.GetServerHandlingDocument();
            System.Collections.Hashtable ht = new System.Collections.Hashtable();
            ht.Clear();
            ht.Add("[@strIdList]", DBHandlingUtil.createQueryIn(idList));
            return serverHandlingDocument.DeleteForDocumentFolder(ht);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public int DeleteProgramDocumentByNameType(CommandContext commandContext, string programId, string fileName, string fileTypeNo, string clientName, string userName, string applicationName)
        {
            log.DebugFormat("Before FuncDeleteProgramDocumentByNameType();", new object[0]);
            try 
            {
                string realProgramId = Program.GetRealId(programId);
                FuncIsExistToolSetupByProgramId id = new FuncIsExistToolSetupByProgramId(FuncData);
                // Returns 1 when the program has no ToolSetup row, before any lookup.
                if (!id.isExistToolSetupByProgramId(realProgramId))
                {
                    return 1;
                }
                // The document is found by file name and type number rather than by extension, and
                // the vault file is then evacuated by that same file name.
                string documentId = FuncData.DBManager.GetServerHandlingDocument().FindDocumentId(realProgramId, fileName, fileTypeNo);
                if (string.IsNullOrEmpty(documentId))
                {
                    return 0;
                }
                deleteDocumentByDocumentId(documentId);
                FuncData.VaultOperator.EvacuateProgramFile(realProgramId, fileName, fileTypeNo);
                ComUpdateAttribute attribute = new ComUpdateAttribute(FuncData);
                attribute.DeleteInsertExistSYPK(realProgramId);
                return 0;
            }
            finally
            {
                log.Debug("After FuncDeleteProgramDocumentByNameType();");
            }
        }
    }
}
