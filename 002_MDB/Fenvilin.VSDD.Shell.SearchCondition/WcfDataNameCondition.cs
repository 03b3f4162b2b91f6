using System;

namespace Fenvilin.VSDD.Shell.SearchCondition
{
    /// <summary>
    /// データ名（Components.Name）の条件です。値にはワイルドカード（* と ?）を指定できます。
    /// </summary>
    [Serializable]
    public class WcfDataNameCondition : WcfSearchCondition
    {
        /// <summary>データ名（未指定時は全件一致の "*"）</summary>
        public string DataName { get; set; } = "*";
    }
}
