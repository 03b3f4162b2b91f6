/*
 * Writes welding program rows for one component. After the resolved component id is checked, each
 * non-null entry both identifies a program by its key names and carries the column values.
 * FuncdoUpdateToolSetupAdditionals applies each entry with no program id, so the row is found by
 * those keys alone. Before that call, a SetupName value is moved to NodeName and Category is
 * forced to Welding.
 */
using System.Collections.Generic;
using System.Reflection;

using log4net;

using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Shell;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncSaveWeldProgramList : BaseFunction
    {
        //ログ出力
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// コンストラクタ 
        /// </summary>
        /// <param name="funcData"></param>
        public FuncSaveWeldProgramList(FuncData funcData) : base(funcData)
        {
        
        }

        /// <summary>
        /// Returns false when the resolved component id is empty or unknown or arrayProgram is
        /// null; otherwise returns true once every entry has gone through, skipping null entries.
        /// The entries are changed in place, so afterwards the caller's dictionaries hold NodeName
        /// and Category instead of SetupName.
        /// </summary>
        public bool SaveWeldProgramList(CommandContext commandContext
                                                    , string componentId
                                                    , Dictionary<string, string>[] arrayProgram)
        {
            //componentId有無チェック
            string comId = Component.GetRealId(componentId);
            if (!IsExistComponent(comId))
            {
                return false;
            }
    
            //引数補正
            if (arrayProgram == null)
            {
                return false;
            }
    
            //全Program進める
            foreach (Dictionary<string, string> dicProgram in arrayProgram)
            {
                //Program分回す
                if (dicProgram != null)
                {
                    FuncdoUpdateToolSetupAdditionals dtsa = new FuncdoUpdateToolSetupAdditionals(FuncData);
    
                    //Keyの確認と取得
                    string instanceName = string.Empty;     //instanceName
                    string assySetupName = string.Empty;    //assySetupName
                    string processName = string.Empty;      //processName
                    string machineName = string.Empty;      //machineName
                    string programName = string.Empty;      //programName（NCName）
                    // Missing keys stay empty strings. The key entries themselves remain in the
                    // dictionary and are also passed on among the column values.
                    if (dicProgram.ContainsKey("InstanceName"))
                    {
                        instanceName = (string)dicProgram["InstanceName"];
                    }
                    if (dicProgram.ContainsKey("AssySetupName"))
                    {
                        assySetupName = (string)dicProgram["AssySetupName"];
                    }
                    if (dicProgram.ContainsKey("ProcessName"))
                    {
                        processName = (string)dicProgram["ProcessName"];
                    }
                    if (dicProgram.ContainsKey("MachineName"))
                    {
                        machineName = (string)dicProgram["MachineName"];
                    }
                    if (dicProgram.ContainsKey("ProgramName"))
                    {
                        programName = (string)dicProgram["ProgramName"];
                    }

                    // Example: an entry with SetupName "S1" leaves here with NodeName "S1" and no
                    // SetupName. If it already had a NodeName, that value is replaced by "S1".
                    if (dicProgram.ContainsKey("SetupName"))
                    {
                        dicProgram["NodeName"] = dicProgram["SetupName"];       //NodeNameカラム = SetupNameパラメーター
                        dicProgram.Remove("SetupName");                         //キーがNodeNameになるのでSetupNameを除去
                    }
                    // Any Category given by the caller is overwritten.
                    dicProgram["Category"] = "Welding";                         //Categoryカラムを常に「Welding」に設定する
    
                    //ProgramIdはやめて再度keyで確認する
                    dtsa.doUpdateToolSetupAdditionals(null, null               //programId
                                                    , comId                    //componentId
                                                    , instanceName             //instanceName
                                                    , assySetupName            //assySetupName
                                                    , processName              //processName
                                                    , machineName              //machineName
                                                    , programName              //programName（NCName）
                                                    , string.Empty             //layoutName
                                                    , string.Empty             //assignmentName
                                                    , string.Empty             //paletName
                                                    , dicProgram);
                }
            }
            return true;
        }
    
        /// <summary>
        /// True only for a non-empty id whose component path the handler reports as non-empty.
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
    }
}
