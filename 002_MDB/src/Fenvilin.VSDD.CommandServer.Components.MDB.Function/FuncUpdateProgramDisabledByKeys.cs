/*
 * Sets the program-disabled flag for a program identified by its key fields instead of by an ID.
 * The nine keys are packed into ProgramKeys and resolved to one program ID by
 * ComChangeProgramKeysToProgramId. That ID is handed to FuncUpdateProgramDisabledById, which does
 * the actual write.
 */
using log4net;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Shell.PISearchConditions;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// this class は使用可否フラグを更新する機能を定義します。
    /// </summary>
    public class FuncUpdateProgramDisabledByKeys : BaseFunction
    {
        static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// construct method
        /// </summary>
        /// <param name="funcData">Function Data.</param>
        public FuncUpdateProgramDisabledByKeys(FuncData funcData)
            : base(funcData)
        {
        }

        public void UpdateProgramDisabledByKeys(
            CommandContext commandContext, 
            string ComponentPath, 
            string ComponentId, 
            string InstanceName, 
            string ProcessName, 
            string MachineName, 
            string ProgramName, 
            string LayoutName, 
            string AssignmentName, 
            string Line, 
            bool disabled)
        {
            // ID取得
            ProgramKeys programKeys = new ProgramKeys(ComponentPath, ComponentId, InstanceName, ProcessName, MachineName, ProgramName, LayoutName, AssignmentName, Line);

            // 指定されたキー項目からデータベース上を探し、さらにファイル種類、ビューモード、レイヤを参照し、
            // 一つのIDと定める。 
            ComChangeProgramKeysToProgramId comChangeProgramKeysToProgramId = new ComChangeProgramKeysToProgramId(this.FuncData);
            string programIdStr = string.Empty;
            // Any non-zero result throws ArgumentException before anything is written; an empty
            // string is passed as the second argument of the lookup.
            if (comChangeProgramKeysToProgramId.changeProgramKeysToProgramId(programKeys, string.Empty, out programIdStr) != 0)
                throw new System.ArgumentException("ID can not be specified from key.");

            FuncUpdateProgramDisabledById funcUpdateProgramDisabled = new FuncUpdateProgramDisabledById(this.FuncData);
            // The resolved ID goes through the by-ID overload without a context, and that overload
            // converts it with Program.GetRealId.
            funcUpdateProgramDisabled.UpdateProgramDisabledById(programIdStr, disabled);
        }
    }
}
