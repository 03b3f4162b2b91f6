using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>コンポーネント図書の IDの条件です。</summary>
    [Serializable]
    public class PIComponentDocumentIDCondition : PIStringCondition
    {
        /// <summary>列名 CompDocID で初期化します。</summary>
        public PIComponentDocumentIDCondition() : base("CompDocID") { }
    }
}
