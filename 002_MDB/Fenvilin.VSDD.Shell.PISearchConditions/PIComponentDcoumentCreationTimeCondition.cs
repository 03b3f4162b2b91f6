using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>コンポーネント図書の作成日の条件です。</summary>
    [Serializable]
    public class PIComponentDcoumentCreationTimeCondition : PIDateTimeCondition
    {
        /// <summary>列名 CompDocCreationTime で初期化します。</summary>
        public PIComponentDcoumentCreationTimeCondition() : base("CompDocCreationTime") { }
    }
}
