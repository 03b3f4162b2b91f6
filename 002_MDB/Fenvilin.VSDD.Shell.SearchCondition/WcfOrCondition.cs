using System;
using System.Collections.Generic;

namespace Fenvilin.VSDD.Shell.SearchCondition
{
    /// <summary>
    /// 子の条件をすべて OR で結ぶ条件木の節です。
    /// </summary>
    [Serializable]
    public class WcfOrCondition : WcfSearchCondition
    {
        /// <summary>OR で結ぶ子の条件</summary>
        public List<WcfSearchCondition> Conditions { get; set; } = new List<WcfSearchCondition>();
    }
}
