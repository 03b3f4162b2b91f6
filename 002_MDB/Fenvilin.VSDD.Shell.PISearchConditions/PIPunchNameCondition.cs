using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>パンチ名（ToolSetup.PunchName）の条件です。</summary>
    [Serializable]
    public class PIPunchNameCondition : PIStringCondition
    {
        /// <summary>列名 PunchName で初期化します。</summary>
        public PIPunchNameCondition() : base("PunchName") { }
    }
}
