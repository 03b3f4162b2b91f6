using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>加工種類（PartProcessing.ProcessType）の条件です。</summary>
    [Serializable]
    public class PIProcessTypeCondition : PIStringCondition
    {
        /// <summary>列名 ProcessType で初期化します。</summary>
        public PIProcessTypeCondition() : base("ProcessType") { }
    }
}
