/*
 * Deletes welding programs of one component. After the resolved component is confirmed to exist,
 * each non-null entry supplies instance, assembly setup, process, machine and program names.
 * ComChangeProgramKeysToProgramId turns those names into a program id, and FuncDeleteProgram
 * removes that program. The lookup's result decides each entry: 0 deletes, 1 leaves the entry
 * alone, and anything else stops the loop.
 */
using System.Collections.Generic;
using log4net;
using System.Reflection;

using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Shell;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    public class FuncDeleteWeldProgramList : BaseFunction
    {
        //ログ出力
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// コンストラクタ 
        /// </summary>
        /// <param name="funcData"></param>
        public FuncDeleteWeldProgramList(FuncData funcData) : base(funcData)
        {
        
        }

        /// <summary>
        /// Returns false before deleting anything when the resolved component id is empty or
        /// unknown or the array is null; null entries are skipped. A false returned from inside the
        /// loop comes after earlier entries have already been deleted, so a caller cannot read
        /// false as "nothing changed".
        /// </summary>
        public bool DeleteWeldProgramList(CommandContext commandContext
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

                    //Keyの確認と取得
                    string instanceName = string.Empty;     //instanceName
                    string processName = string.Empty;      //processName
                    string machineName = string.Empty;      //machineName
                    string programName = string.Empty;      //programName（NCName）
                    string assySetupName = string.Empty;    //assySetupName

                    FuncdoUpdateToolSetupAdditionals dtsa = new FuncdoUpdateToolSetupAdditionals(FuncData);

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

                    //データ物理削除対応
                    string programid = null;
                    ProgramKeys keys = new ProgramKeys(null, comId, instanceName, processName, machineName, programName, string.Empty);
                    ComChangeProgramKeysToProgramId chcomp = new ComChangeProgramKeysToProgramId(FuncData);
                    // Example: for three entries whose lookups return 0, 1 and 2, the first
                    // program is deleted, the second is passed over, and the call returns false at
                    // the third. Any entries after the third are never looked at.
                    int ret = chcomp.changeProgramKeysToProgramId(keys, assySetupName, out programid);
                    if (0 == ret)
                    {
                        FuncDeleteProgram delpr = new FuncDeleteProgram(FuncData);
                        // The context argument is passed as null, not the caller's commandContext.
                        delpr.DeleteProgram(null, programid);
                    }
                    else if (1 == ret)
                    {
                        /*何もしない*/
                    }
                    else
                    {
                        return false;
                    }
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

            IDbComponent dbCom = base.FuncData.DBManager.GetServerHandlingComponent();
            if (string.IsNullOrEmpty(dbCom.FindComponentPath(componentId)))
            {
                return false;
            }

            return true;
        }
    }
}
