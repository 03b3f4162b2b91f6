using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>用途（Components.Uses）の条件です。</summary>
    [Serializable]
    public class PIComponentUsesCondition : PIStringCondition
    {
        /// <summary>列名 Uses で初期化します。</summary>
        public PIComponentUsesCondition() : base("Uses") { }
    }
}
