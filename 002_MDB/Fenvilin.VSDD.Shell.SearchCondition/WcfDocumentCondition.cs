using System;

namespace Fenvilin.VSDD.Shell.SearchCondition
{
    /// <summary>
    /// 図書の条件です。図書名（ワイルドカード可）と図書種類（図書ファイル種類番号、または "with" で始まる図書有無フラグ名）を指定します。
    /// </summary>
    [Serializable]
    public class WcfDocumentCondition : WcfSearchCondition
    {
        /// <summary>図書名</summary>
        public string DocumentName { get; set; }

        /// <summary>図書種類</summary>
        public string DocumentType { get; set; }
    }
}
