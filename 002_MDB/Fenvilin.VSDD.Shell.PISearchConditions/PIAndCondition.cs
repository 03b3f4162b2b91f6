using System;
using System.Collections.Generic;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>
    /// 子の条件をすべて AND で結ぶ条件木の節です。
    /// </summary>
    [Serializable]
    public class PIAndCondition : PISearchCondition
    {
        /// <summary>AND で結ぶ子の条件</summary>
        public List<PISearchCondition> Conditions { get; set; } = new List<PISearchCondition>();
    }
}
