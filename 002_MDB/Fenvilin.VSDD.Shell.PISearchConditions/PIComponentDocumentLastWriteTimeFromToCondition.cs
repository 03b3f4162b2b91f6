using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>コンポーネント図書の更新日時の範囲の条件です。</summary>
    [Serializable]
    public class PIComponentDocumentLastWriteTimeFromToCondition : PIFromToCondition
    {
        /// <summary>列名 CompDocLastWriteTime で初期化します。</summary>
        public PIComponentDocumentLastWriteTimeFromToCondition() : base("CompDocLastWriteTime") { }
    }
}
