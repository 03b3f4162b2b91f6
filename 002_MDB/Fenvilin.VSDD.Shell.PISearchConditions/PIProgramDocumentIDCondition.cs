using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>プログラム図書の ID（Documents.DocumentID）の条件です。</summary>
    [Serializable]
    public class PIProgramDocumentIDCondition : PIStringCondition
    {
        /// <summary>列名 DocumentID で初期化します。</summary>
        public PIProgramDocumentIDCondition() : base("DocumentID") { }
    }
}
