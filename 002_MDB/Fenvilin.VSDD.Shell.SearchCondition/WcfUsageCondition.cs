using System;

namespace Fenvilin.VSDD.Shell.SearchCondition
{
    /// <summary>
    /// 用途（Components.Uses）の条件です。値にはワイルドカードを指定できます。
    /// </summary>
    [Serializable]
    public class WcfUsageCondition : WcfSearchCondition
    {
        /// <summary>用途（未指定時は全件一致の "*"）</summary>
        public string Usage { get; set; } = "*";
    }
}
