using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>
    /// コンポーネント属性の条件です。属性名（列名、空白は除いて扱います）と値（ワイルドカード可）を指定します。
    /// </summary>
    [Serializable]
    public class PIAttributeCondition : PISearchCondition
    {
        /// <summary>属性名</summary>
        public string AttributeName { get; set; }

        /// <summary>属性値</summary>
        public string AttributeValue { get; set; }
    }
}
