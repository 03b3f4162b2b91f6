using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>親 ID（Components.ParentID）の条件です。</summary>
    [Serializable]
    public class PIComponentParentIDCondition : PIStringCondition
    {
        /// <summary>列名 ParentID で初期化します。</summary>
        public PIComponentParentIDCondition() : base("ParentID") { }
    }
}
