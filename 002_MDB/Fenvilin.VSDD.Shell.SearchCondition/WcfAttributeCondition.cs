using System;

namespace Fenvilin.VSDD.Shell.SearchCondition
{
    /// <summary>
    /// コンポーネント属性の条件です。属性名（スキーマの属性名）と値（ワイルドカード可）を指定します。
    /// </summary>
    [Serializable]
    public class WcfAttributeCondition : WcfSearchCondition
    {
        /// <summary>属性名</summary>
        public string AttributeName { get; set; }

        /// <summary>属性値</summary>
        public string AttributeValue { get; set; }
    }
}
