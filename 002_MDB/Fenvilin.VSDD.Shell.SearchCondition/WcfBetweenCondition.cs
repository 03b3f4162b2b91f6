using System;

namespace Fenvilin.VSDD.Shell.SearchCondition
{
    /// <summary>
    /// 数値属性の範囲の条件です。From の属性名で、From の値以上 To の値以下を検索します。
    /// </summary>
    [Serializable]
    public class WcfBetweenCondition : WcfSearchCondition
    {
        /// <summary>下限（属性名と値）</summary>
        public WcfAttributeCondition From { get; set; }

        /// <summary>上限（値）</summary>
        public WcfAttributeCondition To { get; set; }
    }
}
