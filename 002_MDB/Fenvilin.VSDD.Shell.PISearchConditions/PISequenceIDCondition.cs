using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>シーケンス ID（PartProcessing.SequenceID）の条件です。</summary>
    [Serializable]
    public class PISequenceIDCondition : PIStringCondition
    {
        /// <summary>列名 SequenceID で初期化します。</summary>
        public PISequenceIDCondition() : base("SequenceID") { }
    }
}
