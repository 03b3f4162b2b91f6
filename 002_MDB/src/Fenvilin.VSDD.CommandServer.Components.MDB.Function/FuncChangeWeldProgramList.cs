/*
 * Renames welding program entries of one component. After the component id is resolved and
 * checked, each non-null entry of the array is read as a set of named string keys.
 * ComChangeProgramKeysToProgramId turns those keys into an existing program id, and the tool-setup
 * handler's UpdateNodeName then writes the new setup name and program name. Entries with neither a
 * new setup name nor a new program name are skipped without a lookup. A failed lookup throws, and
 * entries already updated earlier in the loop are not reverted here.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using log4net;

using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Shell;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncChangeWeldProgramList : BaseFunction
    {
        //ログ出力
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// コンストラクタ 
        /// </summary>
        /// <param name="funcData"></param>
        public FuncChangeWeldProgramList(FuncData funcData) : base(funcData)
        {
        
        }

        /// <summary>
        /// Returns false, changing nothing, when the resolved component id is empty or unknown or
        /// when arrayProgram is null. Null entries are passed over. Otherwise it returns true once
        /// every entry has been handled, because a failed lookup ends the call with an exception
        /// rather than false.
        /// </summary>
        public bool ChangeWeldProgramList(CommandContext commandContext
                                                    , string componentId
                                                    , Dictionary<string, string>[] arrayProgram)
        {
            //componentId有無チェック
            string realCompId = Component.GetRealId(componentId);
            if (!IsExistComponent(realCompId))
            {
                return false;
            }
    
            //引数補正
            if (arrayProgram == null)
            {
                return false;
            }
    
            //全Program分回す
            foreach (System.Collections.IDictionary dicProgram in arrayProgram)
            {
                //Program分回す
                if (dicProgram != null)
                {
                    //Keyの確認と取得
                    string beforeProgramId = string.Empty;  //beforeProgramId
                    string instanceName = string.Empty;     //instanceName
                    string assySetupName = string.Empty;    //assySetupName
                    string processName = string.Empty;      //processName
                    string machineName = string.Empty;      //machineName
                    string programName = string.Empty;      //programName（NCName）
                    string setupName = string.Empty;        //newNodeName
                    string progName = string.Empty;         //newProgramName

                    if (dicProgram.Contains("InstanceName"))
                    {
                        instanceName = (string)dicProgram["InstanceName"];
                    }
                    if (dicProgram.Contains("AssySetupName"))
                    {
                        assySetupName = (string)dicProgram["AssySetupName"];
                    }
                    if (dicProgram.Contains("ProcessName"))
                    {
                        processName = (string)dicProgram["ProcessName"];
                    }
                    if (dicProgram.Contains("MachineName"))
                    {
                        machineName = (string)dicProgram["MachineName"];
                    }
                    if (dicProgram.Contains("ProgramName"))
                    {
                        programName = (string)dicProgram["ProgramName"];
                    }
                    if (dicProgram.Contains("NewSetupName"))
                    {
                        setupName = (string)dicProgram["NewSetupName"];
                    }
                    if (dicProgram.Contains("NewProgramName"))
                    {
                        progName = (string)dicProgram["NewProgramName"];
                    }

                    // Example: an entry carrying only NewProgramName "P2" still passes this test
                    // and, after a successful lookup, reaches UpdateNodeName with an empty
                    // setupName. An entry where both keys are absent or empty is skipped entirely.
                    if (!string.IsNullOrEmpty(setupName) || !string.IsNullOrEmpty(progName))
                    {
                        // The component id and the four names form the lookup keys, while
                        // assySetupName is handed to the lookup as a separate argument.
                        ProgramKeys keys = new ProgramKeys(null, realCompId, instanceName, processName, machineName, programName, string.Empty);
                        ComChangeProgramKeysToProgramId chcomp = new ComChangeProgramKeysToProgramId(FuncData);

                        // Any non-zero result, not one specific code, aborts the whole call with
                        // ApplicationException.
                        if (0 != chcomp.changeProgramKeysToProgramId(keys, assySetupName, out beforeProgramId))
                        {
                            throw new ApplicationException("Program not found.");
                        }
                        else
                        {
                            FuncData.DBManager.GetServerHandlingToolSetup().UpdateNodeName(beforeProgramId, setupName, progName);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// True only when the id is non-empty and the component handler finds a non-empty path for
        /// it; a null or empty path counts as not existing.
        /// </summary>
        private bool IsExistComponent(string componentId)
        {
            //空文字チェック
            if (string.IsNullOrEmpty(componentId))
            {
                return false;
            }

            //componentId有無チェック
            IDbComponent dbCom = base.FuncData.DBManager.GetServerHandlingComponent();

            if (string.IsNullOrEmpty(dbCom.FindComponentPath(componentId)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Looks up the tool setup for the given program keys, passing the three trailing arguments
        /// as empty strings. Only when the returned dictionary holds all four of ComponentID,
        /// ProcessID, SequenceID and NodeName does it copy the last three to the outputs and return
        /// true. An empty componentID skips the lookup, and in every false case the outputs stay
        /// null.
        /// </summary>
        private bool GetTableKeysByProgramKeys(string componentID, 
                                                    string instanceName,    //instanceName
                                                    string assySetupName,   //assySetupName
                                                    string processName,     //processName
                                                    string machineName,     //machineName
                                                    string programName,     //programName（NCName）
                                                    out string processID, 
                                                    out string sequenceID, 
                                                    out string nodeName)
        {
            processID = null;
            sequenceID = null;
            nodeName = null;
    
            FuncIsExistToolSetupByProgramId funcIsExistToolSetupByProgramId = new FuncIsExistToolSetupByProgramId(FuncData);
            if (!string.IsNullOrEmpty(componentID))
            {
                IDictionary<string, string> dicParam = funcIsExistToolSetupByProgramId.selectToolSetupByProgramKeys(componentID
                                                                        , instanceName
                                                                        , assySetupName
                                                                        , processName
                                                                        , machineName
                                                                        , programName
                                                                        , string.Empty
                                                                        , string.Empty
                                                                        , string.Empty);
                if (dicParam.ContainsKey("ComponentID")
                 && dicParam.ContainsKey("ProcessID")
                 && dicParam.ContainsKey("SequenceID")
                 && dicParam.ContainsKey("NodeName"))
                {
                    processID = dicParam["ProcessID"];
                    sequenceID = dicParam["SequenceID"];
                    nodeName = dicParam["NodeName"];
                    return true;
                }
            }
    
            return false;
        }
    }
}
