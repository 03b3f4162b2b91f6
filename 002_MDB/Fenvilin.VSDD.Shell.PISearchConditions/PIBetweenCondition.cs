using System;

namespace Fenvilin.VSDD.Shell.PISearchConditions
{
    /// <summary>
    /// 範囲の条件です。属性の範囲（<see cref="From"/>～<see cref="To"/>）か、
    /// 文字列条件の列の範囲（<see cref="FromStringCond"/>～<see cref="ToStringCond"/>）のどちらかを指定します。
    /// 片側だけの指定もできます。
    /// </summary>
    [Serializable]
    public class PIBetweenCondition : PISearchCondition
    {
        /// <summary>属性の下限（属性名と値）</summary>
        public PIAttributeCondition From { get; set; }

        /// <summary>属性の上限（属性名と値）</summary>
        public PIAttributeCondition To { get; set; }

        /// <summary>文字列条件の列の下限</summary>
        public PIStringCondition FromStringCond { get; set; }

        /// <summary>文字列条件の列の上限</summary>
        public PIStringCondition ToStringCond { get; set; }
    }
}
