using System;

namespace Fenvilin.VSDD.Shell.SearchCondition
{
    /// <summary>
    /// 加工種類（PartProcessing.ProcessType）が一致する条件です。
    /// </summary>
    [Serializable]
    public class WcfProcessTypeCondition : WcfSearchCondition
    {
        /// <summary>加工種類</summary>
        public string ProcessType { get; set; }
    }
}
