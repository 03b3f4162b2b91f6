using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>コンポーネント図書の更新日の条件です。</summary>
    [Serializable]
    public class PIComponentDocumentLastWriteTimeCondition : PIDateTimeCondition
    {
        /// <summary>列名 CompDocLastWriteTime で初期化します。</summary>
        public PIComponentDocumentLastWriteTimeCondition() : base("CompDocLastWriteTime") { }
    }
}
