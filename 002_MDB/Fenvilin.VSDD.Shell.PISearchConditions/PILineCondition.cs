using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>ライン（ToolSetup.Line）の条件です。</summary>
    [Serializable]
    public class PILineCondition : PIStringCondition
    {
        /// <summary>列名 Line で初期化します。</summary>
        public PILineCondition() : base("Line") { }
    }
}
