using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>コンポーネント図書の作成日時の範囲の条件です。</summary>
    [Serializable]
    public class PIComponentDcoumentCreationTimeFromToCondition : PIFromToCondition
    {
        /// <summary>列名 CompDocCreationTime で初期化します。</summary>
        public PIComponentDcoumentCreationTimeFromToCondition() : base("CompDocCreationTime") { }
    }
}
