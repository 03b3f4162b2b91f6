using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>プログラム図書のコメント（Documents.Comment）の条件です。</summary>
    [Serializable]
    public class PIProgramDocumentCommentCondition : PIStringCondition
    {
        /// <summary>列名 Comment で初期化します。</summary>
        public PIProgramDocumentCommentCondition() : base("Comment") { }
    }
}
