using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>コンポーネント図書のコメントの条件です。</summary>
    [Serializable]
    public class PIComponentDocumentCommentCondition : PIStringCondition
    {
        /// <summary>列名 CompDocComment で初期化します。</summary>
        public PIComponentDocumentCommentCondition() : base("CompDocComment") { }
    }
}
