using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>プログラム名（ToolSetup.ProgramName）の条件です。</summary>
    [Serializable]
    public class PIProgramNameCondition : PIStringCondition
    {
        /// <summary>列名 ProgramName で初期化します。</summary>
        public PIProgramNameCondition() : base("ProgramName") { }
    }
}
