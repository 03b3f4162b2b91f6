using System;

namespace Fenvilin.VSDD.Shell.SearchCondition
{
    /// <summary>
    /// パイプ情報が内側（TubeInfo.IsInner）かの条件です。
    /// </summary>
    [Serializable]
    public class WcfTubeInfoBoolCondition : WcfSearchCondition
    {
        /// <summary>内側のとき true</summary>
        public bool Value { get; set; }
    }
}
