using System;

namespace Fenvilin.VSDD.Shell.SearchCondition
{
    /// <summary>
    /// コメント（Components.Comment）の条件です。値にはワイルドカードを指定できます。
    /// </summary>
    [Serializable]
    public class WcfCommentCondition : WcfSearchCondition
    {
        /// <summary>コメント（未指定時は全件一致の "*"）</summary>
        public string Comment { get; set; } = "*";
    }
}
