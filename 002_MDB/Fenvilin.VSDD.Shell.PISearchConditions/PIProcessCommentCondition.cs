using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>加工のコメント（PartProcessing.ProcessComment）の条件です。</summary>
    [Serializable]
    public class PIProcessCommentCondition : PIStringCondition
    {
        /// <summary>列名 ProcessComment で初期化します。</summary>
        public PIProcessCommentCondition() : base("ProcessComment") { }
    }
}
