/*
 * Sets the program-disabled flag on the tool setup rows that match a program ID. The public ID is
 * converted to its real ID, wrapped in a PIProgramIDCondition, and sent with a one-entry update
 * map to the tool setup handler's Update. The CommandContext overload forwards without using the
 * context.
 */
using log4net;
using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.Shell.PISearchConditions;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// this classは加工条件更新機能を定義します。
    /// </summary>
    public class FuncUpdateProgramDisabledById : BaseFunction
    {
        static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The flag is stored as an int, 0 for enabled and 1 for disabled, rather than as a bool.
        /// </summary>
        private const int ProgramEnabled = 0;
        private const int ProgramDisabled = 1;

        /// <summary>
        /// construct method
        /// </summary>
        /// <param name="funcData">Function Data.</param>
        public FuncUpdateProgramDisabledById(FuncData funcData)
            : base(funcData)
        {
        }

        /// <summary>
        /// 指定された IDの使用可否フラグの状態を指定された状態に更新する機能です。
        /// </summary>
        /// <param name="commandContext">CommandContext</param>
        /// <param name="programId">加工条件IDﾃﾞｰﾀID(*)</param>
        /// <param name="disabled">使用可否フラグ(*)</param>
        public void UpdateProgramDisabledById(CommandContext commandContext, string programId, bool disabled)
        {
            UpdateProgramDisabledById(programId, disabled);
        }

        /// <summary>
        /// 指定された IDの使用可否フラグの状態を指定された状態に更新する機能です。
        /// </summary>
        /// <param name="programId">加工条件IDﾃﾞｰﾀID(*)</param>
        /// <param name="disabled">使用可否フラグ(*)</param>
        public void UpdateProgramDisabledById(string programId, bool disabled)
        {
            // No null or empty check is made on programId before the conversion.
            string realProgramId = Fenvilin.VSDD.Components.Program.GetRealId(programId);

            // 工具段取情報データベース
            IDbToolSetup dbToolSetup = this.DBManager.GetServerHandlingToolSetup();

            PISearchCondition pISearchCondition = new PISearchCondition();
            PIProgramIDCondition iProgramIDCondition = new PIProgramIDCondition();
            // The condition carries the real ID, not the public one.
            iProgramIDCondition.Value = realProgramId;

            Dictionary<string, object> htUpdateInfo = new Dictionary<string, object>();
            int val = ProgramEnabled;
            if (disabled)
            {
                val = ProgramDisabled;
            }
            // The update map holds only this ProgramDisabled entry; for example, disabled true
            // gives ProgramDisabled = 1.
            htUpdateInfo["ProgramDisabled"] = val;

            dbToolSetup.Update(iProgramIDCondition, htUpdateInfo);
        }
    }
}
