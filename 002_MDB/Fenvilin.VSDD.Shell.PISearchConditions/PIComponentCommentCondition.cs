using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>コンポーネントのコメント（Components.Comment）の条件です。</summary>
    [Serializable]
    public class PIComponentCommentCondition : PIStringCondition
    {
        /// <summary>列名 Comment で初期化します。</summary>
        public PIComponentCommentCondition() : base("Comment") { }
    }
}
