using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>コンポーネント図書の名前の条件です。</summary>
    [Serializable]
    public class PIComponentDocumentNameCondition : PIStringCondition
    {
        /// <summary>列名 CompDocName で初期化します。</summary>
        public PIComponentDocumentNameCondition() : base("CompDocName") { }
    }
}
