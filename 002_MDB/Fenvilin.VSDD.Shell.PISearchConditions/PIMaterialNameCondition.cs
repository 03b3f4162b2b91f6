using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>材質名（ToolSetup.MaterialName）の条件です。</summary>
    [Serializable]
    public class PIMaterialNameCondition : PIStringCondition
    {
        /// <summary>列名 MaterialName で初期化します。</summary>
        public PIMaterialNameCondition() : base("MaterialName") { }
    }
}
