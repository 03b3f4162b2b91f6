using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>コンポーネント種類（Components.Type）の条件です。</summary>
    [Serializable]
    public class PIComponentTypeCondition : PIStringCondition
    {
        /// <summary>列名 Type で初期化します。</summary>
        public PIComponentTypeCondition() : base("Type") { }
    }
}
