/*
 * Deletes a program and cleans up the processing data that no longer has a user. deleteProgram
 * reads the program's component, process and sequence from its ToolSetup row, checks the component
 * lock and removes the program's ToolSetup rows. It then walks up the hierarchy: part-processing
 * rows go only when no ToolSetup remains for that sequence, and the process instance goes only
 * when no part-processing row remains for that process. Documents, the vault folder and, for
 * robot-bend components, insert attribute data are removed last. The public overloads only supply
 * the caller names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Reflection;
using System.Transactions;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.Engine.Logging;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Sdd.AccreditAuthentication;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using log4net;
using System.Runtime.CompilerServices;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncDeleteProgram : BaseFunction
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FuncDeleteProgram(FuncData funcData) : base(funcData) { }
        /// <summary>
        /// プログラムを削消す
        /// </summary>
        /// <param name="processID"></param>
        /// <param name="componentID"></param>
        /// <param name="sequenceID"></param>
        /// <returns>成功すると１、失敗すると０</returns>
        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        public int DeleteProgram(CommandContext commandContext, string componentId, string processId, string sequenceId, string programId, string clientName, string userName, string applicationName)
        {
            log.Info(("Before DeleteProgram();"));
            try
            {
                // Only programId and the caller names reach deleteProgram, which derives the real
                // ID itself.
                string realProgramId = Program.GetRealId(programId);
                string realComponentId = Component.GetRealId(componentId);

                return deleteProgram(programId, clientName, userName, applicationName);
            }
            finally
            {
                log.Debug(("After DeleteProgram();"));
            }
        }

        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        public int DeleteProgram(CommandContext commandContext, string programId)
        {
            // The caller identity for the lock check comes from FuncData rather than from
            // arguments.
            String computerName = FuncData.ClientName;
            String userName = FuncData.UserName;
            String applicationName = FuncData.ApplicationName;
            return deleteProgram(programId, computerName, userName, applicationName);
        }

		/// <summary>
		/// プログラムを削除する
		/// </summary>
		/// <param name="programId"></param>
		/// <param name="clientName"></param>
		/// <param name="userName"></param>
		/// <param name="applicationName"></param>
        public int deleteProgram(string programId, string clientName, string userName, string applicationName)
        {
            log.Debug("START");
            try
            {
                // The real ID is used for every lookup and delete below.
                string realPrgmId = Program.GetRealId(programId);

                IDbProcessInstance iDbPrcsInst = DBManager.GetServerHandlingProcessInstance();
                IDbPartProcessing iDbPartPrcs = DBManager.GetServerHandlingPartProcessing();
                IDbToolSetup iDbToolSetup = DBManager.GetServerHandlingToolSetup();

                Hashtable ht = new Hashtable();
                // The same table serves both the ToolSetup lookup and the ToolSetup delete.
                ht.Add("@ProgramID", realPrgmId);

                string componentId = string.Empty;
                string processId = string.Empty;
                string sequenceId = string.Empty;

                using (VSDDDataReader vDataReader = iDbToolSetup.SelectToolSetupByProgramId(ht))
                {
                    // If no ToolSetup row exists for the program, the method returns 0 without
                    // error, the same code a completed delete returns.
                    if (!vDataReader.Read()) return 0;
                    componentId = vDataReader.GetValue("ComponentID").ToString();
                    processId = vDataReader.GetValue("ProcessID").ToString();
                    sequenceId = vDataReader.GetValue("SequenceID").ToString();
                }

                if (string.IsNullOrEmpty(componentId)) return 0;//プログラムIDが存在し無い場合エラーなし

                FuncLoadLockStatus currentLockStatus = new FuncLoadLockStatus(FuncData);
                currentLockStatus.componentLevel = ComponentLevel.COMPONENT;

                // This lock check runs on every call, not only for client requests, and throws
                // before any row is removed.
                if (!currentLockStatus.GetEnableUpdate(null, componentId, clientName, userName, applicationName))
                {
                    throw new ComponentLockException("Parts of the specified program other users locked.");
                }

                int deleteResult = 0;

                deleteResult = iDbToolSetup.DeleteByPrgmId(ht);

                log.Debug("Delete ToolSetup recoerd count : " + deleteResult.ToString());

                Hashtable htToolSetup = new Hashtable();
                htToolSetup.Add("@ComponentID", componentId);
                htToolSetup.Add("@ProcessID", processId);
                htToolSetup.Add("@SequenceID", sequenceId);
                bool existToolSetup = false;
                // After this program's rows are removed, the code checks whether any other
                // ToolSetup row still uses the same component, process and sequence. For example,
                // if two programs share C1/P1/S1, deleting one leaves existToolSetup true and the
                // processing rows stay.
                using (VSDDDataReader vDataReader = iDbToolSetup.GetTSNodeNameByComponentIdAndProcessIdAndSeqID(htToolSetup))
                {
                    if (vDataReader.Read())
                    {
                        existToolSetup = true;
                    }
                }

                if (!existToolSetup)
                {
                    Hashtable htPartProcessing = new Hashtable();
                    htPartProcessing.Add("@ComponentID", componentId);
                    htPartProcessing.Add("@ProcessID", processId);
                    htPartProcessing.Add("@SequenceID", sequenceId);
                    // With no tool setup left, the part-processing rows for that sequence go
                    // first, and then the process is checked for any remaining sequence.
                    iDbPartPrcs.DeleteByCmpntPrcsSqnc(htPartProcessing);

                    Hashtable htPartPrcsInst = new Hashtable();
                    htPartPrcsInst.Add("@ComponentID", componentId);
                    htPartPrcsInst.Add("@ProcessID", processId);
                    bool existPI = false;
                    using (VSDDDataReader vDataReaderPI = iDbPartPrcs.GetPISequenceIdByComponentIdAndProcessId(htPartPrcsInst))
                    {
                        if (vDataReaderPI.Read())
                        {
                            existPI = true;
                        }
                    }
                    // The process instance is removed only once no part-processing row remains for
                    // the component and process.
                    if (!existPI)
                    {
                        Hashtable htPartProcessInstance = new Hashtable();
                        htPartProcessInstance.Add("@ComponentID", componentId);
                        htPartProcessInstance.Add("@ProcessID", processId);
                        iDbPrcsInst.DeleteByCmpntIdPrcsId(htPartProcessInstance);
                    }
                }

                ComDeleteProgramData comDeleteProgramData = new ComDeleteProgramData(FuncData);

                List<string> tmpLst = new List<string>();
                tmpLst.Add(realPrgmId);

                // Documents tied to the program are deleted through a one-item ID list; the count
                // is only logged.
                int deleteDocumentNum = comDeleteProgramData.deleteDocumentByProgramIds(tmpLst);

                log.Debug("Delete Documents recoerd count : " + deleteDocumentNum.ToString());

                // The program's vault folder is removed after the database rows.
                FuncData.VaultOperator.DeleteVaultFolderByProgramId(realPrgmId);
                // The robot-bend check and insert-attribute cleanup use the component ID read from
                // the ToolSetup row.
                if (DBManager.GetServerHandlingComponent().existRobotBendProgram(componentId))
                {
                    //ロボットベンドの紐付きプログラムで、ツール情報の自動作成にのみ利用するのインサート属性値情報のフォルダを削除する
                    ComDeleteInsertAttribute comDeleteInsertAttribute = new ComDeleteInsertAttribute(FuncData);
                    comDeleteInsertAttribute.DeleteInsertAttribute(componentId);
                }

                // Every path that does not throw returns 0.
                return 0;
            }
            finally
            {
                log.Debug("END");
            }
        }
    }
}
