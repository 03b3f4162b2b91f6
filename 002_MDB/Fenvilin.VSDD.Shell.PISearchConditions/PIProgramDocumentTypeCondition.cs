using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>プログラム図書の種類（Documents.Type）の条件です。</summary>
    [Serializable]
    public class PIProgramDocumentTypeCondition : PIStringCondition
    {
        /// <summary>列名 Type で初期化します。</summary>
        public PIProgramDocumentTypeCondition() : base("Type") { }
    }
}
