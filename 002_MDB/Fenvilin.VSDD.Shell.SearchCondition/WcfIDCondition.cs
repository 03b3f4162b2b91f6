using System;

namespace Fenvilin.VSDD.Shell.SearchCondition
{
    /// <summary>
    /// コンポーネント ID（Components.ComponentID）の条件です。値にはワイルドカードを指定できます。
    /// </summary>
    [Serializable]
    public class WcfIDCondition : WcfSearchCondition
    {
        /// <summary>コンポーネント ID（未指定時は全件一致の "*"）</summary>
        public string ID { get; set; } = "*";
    }
}
