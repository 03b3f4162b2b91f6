using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>コンポーネント ID（Components.ComponentID）の条件です。</summary>
    [Serializable]
    public class PIComponentIDCondition : PIStringCondition
    {
        /// <summary>列名 ComponentID で初期化します。</summary>
        public PIComponentIDCondition() : base("ComponentID") { }
    }
}
