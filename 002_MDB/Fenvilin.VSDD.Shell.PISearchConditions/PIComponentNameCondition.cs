using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>コンポーネント名（Components.Name）の条件です。</summary>
    [Serializable]
    public class PIComponentNameCondition : PIStringCondition
    {
        /// <summary>列名 Name で初期化します。</summary>
        public PIComponentNameCondition() : base("Name") { }
    }
}
