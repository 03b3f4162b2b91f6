using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>加工区分（PartProcessing.Category：Blanking / Bending / Welding）の条件です。</summary>
    [Serializable]
    public class PICategoryCondition : PIStringCondition
    {
        /// <summary>列名 Category で初期化します。</summary>
        public PICategoryCondition() : base("Category") { }
    }
}
