using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>プログラム ID（ToolSetup.ProgramID）の条件です。</summary>
    [Serializable]
    public class PIProgramIDCondition : PIStringCondition
    {
        /// <summary>列名 ProgramID で初期化します。</summary>
        public PIProgramIDCondition() : base("ProgramID") { }
    }
}
