/*
 * Produces a temporary copy of a part's IGA file, generating the IGA from its SEM file when
 * needed. A program ID, or else a given element path, is resolved to the part's element path, and
 * parts under the trash folder are rejected. The SEM file comes from the vault path of the top
 * component. The instance name and process ID come either from the program's tool setup or from
 * the part's current process instance. The IGA file sits next to the SEM file as the process ID
 * plus ".IGA"; it is regenerated through SEMHandlerWrapper when missing or older than the SEM
 * file, and then copied into a new random temp directory whose file path is returned.
 */
using System;
using System.Collections;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Stores;
using Fenvilin.VSDD.CommandServer.MDB;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Shell;
using System.IO;
using System.Reflection;
using System.Xml.XPath;
using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.Components.MDB.Persistences.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.UtilFunction;
using Fenvilin.VSDD.Commons;
using System.Data;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function {
    /// <summary>
    /// IGAファイルのフルパスを返す
    /// </summary>
    public class FuncGetIGAFilePath : BaseFunction {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Constractor.
        /// </summary>
        /// <param name="funcData"></param>
        public FuncGetIGAFilePath(FuncData funcData)
            : base(funcData)
        { }

        /// <summary>
        /// IGAファイルのフルパスを返す、programId版。
        /// </summary>
        /// <param name="commandContext"></param>
        /// <param name="programId"></param>
        /// <returns></returns>
        public string GetIGAFilePath(CommandContext commandContext, string programId) {
            // Passes no element path, so programId must be non-empty or the call throws at the
            // null check.
            return GetIGAFilePath(commandContext, programId, null);
        }

        /// <summary>
        /// IGAファイルのフルパスを返す、パスベース版。 
        /// </summary>
        /// <param name="commandContext"></param>
        /// <param name="programId"></param>
        /// <param name="elementPath"></param>
        /// <returns></returns>
        public string GetIGAFilePath(CommandContext commandContext, string programId, string elementPath) {
            // A non-empty programId takes precedence: the elementPath argument is discarded and
            // recomputed from the program.
            if (!string.IsNullOrEmpty(programId)) {
                // programIdは大抵の場合ローカル形式で入っており、こちらが正規。

                // ローカル形式programIdからリアルIDを取る。
                programId = GetRealId(programId);
                elementPath = GetElementPath(programId);
            }

            if (elementPath == null) {
                string errMsg = string.Format("Fail to get elementPath. programId is {0}", programId);
                log.Error(errMsg);
                throw new ApplicationException(errMsg);
            }

            // Element paths starting with the trash folder path are refused.
            if (elementPath.StartsWith(Fenvilin.VSDD.CommandServer.Components.Persistences.IdUtil.TrashFolderPath)) {
                string errMsg = string.Format("The Parts is under the trash folder. programId is {0}", programId);
                log.Error(errMsg);
                throw new ApplicationException(errMsg);
            }

            string semFilePath = GetSemFilePath(elementPath);
            if (semFilePath == null) {
                string errMsg = string.Format("Fail to get sem file path. elementPath is {0}", elementPath);
                log.Error(errMsg);
                throw new ApplicationException(errMsg);
            }

            string partsName = GetPartsName(elementPath);
            if (partsName == null) {
                string errMsg = string.Format("Fail to get parts name. elementPath is {0}", elementPath);
                log.Error(errMsg);
                throw new ApplicationException(errMsg);
            }

            string processId;
            // With an empty programId, the process comes from the current instance of the
            // component at elementPath; otherwise it comes from the program's tool setup.
            string instanceName = GetInstanceName(programId, elementPath, out processId);
            if (instanceName == null) {
                string errMsg = string.Format("Fail to get instance name. program id is {0}", programId);
                log.Error(errMsg);
                throw new ApplicationException(errMsg);
            }
            if (processId == null) {
                string errMsg = string.Format("Fail to get instance name. process id is {0}", processId);
                log.Error(errMsg);
                throw new ApplicationException(errMsg);
            }

            bool isExist = false;
            // isExist reports whether the IGA file is already on disk; the path is computed either
            // way.
            string igaFilePath = MakeIGAFilePath(semFilePath, processId, out isExist);
            if (igaFilePath == null) {
                string errMsg = string.Format("Fail to make IGAFile directory.");
                log.Error(errMsg);
                throw new ApplicationException(errMsg);
            }

            // The random directory is created now, so a failure to create it stops the call before
            // any SEM work.
            string tempPath = MakeRandomFilePath();
            if (tempPath == null) {
                string errMsg = string.Format("Fail to make temp directory.");
                log.Error(errMsg);
                throw new ApplicationException(errMsg);
            }

            // IGAファイルの存在チェックと、とSEMが新しいかの処理
            if (isExist && IsNewSEMLastWriteTime(semFilePath, igaFilePath)) {
                // An IGA file whose write time is older than the SEM file's is treated as missing
                // and regenerated; equal timestamps keep the existing file.
                isExist = false;
            }
            if (!isExist) {
                // Writes the IGA file in place next to the SEM file, and any nonzero return code
                // throws.
                int ret = SEMHandlerWrapper.GetIGAFromSEM(semFilePath, partsName, instanceName, igaFilePath);

                if (ret != 0) {
                    string errMsg = string.Format("Error in SEM API. Error Code : {0}", ret);
                    log.Error(errMsg);
                    throw new ApplicationException(errMsg);
                }
            }

            // The copy goes into the freshly created directory, so its target does not exist yet.
            // The caller receives this copy, not the shared IGA file, and nothing here deletes it.
            File.Copy(igaFilePath, tempPath);

            return tempPath;
        }

        private string GetRealId(string programId) {
            // Converts to the public ID form first and then to the real ID.
            return Program.GetRealId(Program.GetPublicId(programId));
        }

        private string GetElementPath(string programId) {
            ComCheckExisting cce = new ComCheckExisting(FuncData);
            string targetId, targetPath;
            // Returns null when CheckExisting finds no program with this ID; otherwise returns the
            // path of the component it reports.
            if (! cce.CheckExisting(null, "Program", programId, null, out targetId, out targetPath)) {
                return null;
            }

            IDbComponent vdbcomp = FuncData.DBManager.GetServerHandlingComponent();
            return vdbcomp.FindComponentPath(targetId);
        }

        private string GetSemFilePath(string elementPath) {
            string semPath = elementPath;
            // A nested element path is replaced by its parent path once before the vault lookup.
            if (! vSDDPath.IsTopComponent(semPath))
            {
                semPath = vSDDPath.GetParentPath(semPath);
            }

            VaultOperator vault = new VaultOperator(FuncData);
            return vault.GetVaultFilePath(semPath);
        }

        private string GetPartsName(string elementPath) {
            return vSDDPath.GetDisplayName(elementPath);
        }

        private string GetInstanceName(string programId, string elementPath, out string processId) {
            processId = null;
            string ret = null;

            if (string.IsNullOrEmpty(programId)) {
                // 部品から最新工程を探し、工程名を得る
                string componentId = FuncData.DBManager.GetServerHandlingComponent().FindComponentId(elementPath);
                using (VSDDDataReader reader = FuncData.DBManager.GetServerHandlingProcessInstance().GetInstanceNames(componentId)) {
                    while (reader.Read()) {
                        // The first row with CurrentInstanceFlg "1" wins; if no row is flagged,
                        // both outputs stay null.
                        if (string.Compare(reader.GetString("CurrentInstanceFlg"), "1", true) == 0) {
                            ret = reader.GetString("InstanceName");
                            processId = reader.GetString("ProcessID");
                            break;
                        }
                    }
                }
            }
            else {
                // programId から、工程を得て、工程名を得る
                string componentId = null;
                FuncIsExistToolSetupByProgramId funcIsExistToolSetupByProgramId = new FuncIsExistToolSetupByProgramId(FuncData);
                IDictionary<string, string> columns = funcIsExistToolSetupByProgramId.selectToolSetupByProgramId(programId);
                // Both columns are required; otherwise null is returned and processId stays null.
                if (columns.ContainsKey("ComponentID") && columns.ContainsKey("ProcessID")) {
                    componentId = columns["ComponentID"];
                    processId   = columns["ProcessID"];
                }
                else {
                    return null;
                }

                // 調査はprogramId情報から部品と工程を得て、パスの(部品,工程)名となる。
                IDbProcessInstance vdbpi = FuncData.DBManager.GetServerHandlingProcessInstance();
                Hashtable paramComCdwI = new Hashtable()
                {
                      { "@ComponentID", componentId }
                    , { "@ProcessID"  , processId }
                };
                using (VSDDDataReader reader = vdbpi.Select(paramComCdwI)) {
                    // If several rows match, the last InstanceName read is kept; no rows leave the
                    // result null.
                    while (reader.Read()) {
                        ret = reader.GetString("InstanceName");
                    }
                }
            }

            return ret;
        }

        private string MakeIGAFilePath(string semFilePath, string processId, out bool isExist) {
            string path = null;
            isExist = false;
            try {
                // Example: SEM file C:\v\a\x.sem and process ID P1 give C:\v\a\P1.IGA. Any
                // exception is logged and yields null.
                string dir = Path.GetDirectoryName(semFilePath);
                string iga = processId + ".IGA";
                path = Path.Combine(dir, iga);
                if (File.Exists(path)) {
                    isExist = true;
                }
            }
            catch (Exception e) {
                log.Error(e.Message);
                return null;
            }
            return path;
        }

        private string MakeRandomFilePath() {
            string path = null;
            try {
                string tempFolderPath = null;
                // Repeats until the random directory name is unused, then creates that directory;
                // the random file name returned inside it is not created here.
                do {
                    tempFolderPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                } while(Directory.Exists(tempFolderPath));
                log.DebugFormat("Path.GetRandomFileName 103 START value = {0}",tempFolderPath);
                Directory.CreateDirectory(tempFolderPath);
                path = Path.Combine(tempFolderPath, Path.GetRandomFileName());
            }
            catch (Exception e) {
                log.Error(e.Message);
                return null;
            }
            return path;
        }

        /// <summary>
        /// SEMファイルがIGAファイルより新しいかを判定する
        /// </summary>
        /// <param name="semFilePath"></param>
        /// <param name="igaFilePath"></param>
        /// <returns>true: SEMが新しい場合。false: IGAファイルが新しい場合。</returns>
        private bool IsNewSEMLastWriteTime(string semFilePath, string igaFilePath) {
            bool ret = false;
            DateTime semDate = File.GetLastWriteTime (semFilePath);
            DateTime igaDate = File.GetLastWriteTime (igaFilePath);
            if (semDate > igaDate) {
                ret = true;
            }

            return ret;
        }
    }
}
