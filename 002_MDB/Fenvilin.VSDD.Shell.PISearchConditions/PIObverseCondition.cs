using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>表裏（ToolSetup.Obverse）の条件です。</summary>
    [Serializable]
    public class PIObverseCondition : PIStringCondition
    {
        /// <summary>列名 Obverse で初期化します。</summary>
        public PIObverseCondition() : base("Obverse") { }
    }
}
