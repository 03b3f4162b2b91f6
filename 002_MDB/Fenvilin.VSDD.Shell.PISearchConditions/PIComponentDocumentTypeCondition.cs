using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>コンポーネント図書の種類の条件です。</summary>
    [Serializable]
    public class PIComponentDocumentTypeCondition : PIStringCondition
    {
        /// <summary>列名 CompDocType で初期化します。</summary>
        public PIComponentDocumentTypeCondition() : base("CompDocType") { }
    }
}
