using System;
using System.Collections.Generic;

namespace Fenvilin.VSDD.Shell.SearchCondition
{
    /// <summary>
    /// パイプ形状（TubeInfo.PipeType）がいずれかに一致する条件です。
    /// </summary>
    [Serializable]
    public class WcfPipeShapeCondition : WcfSearchCondition
    {
        /// <summary>パイプ形状の番号</summary>
        public List<int> PipeShapeList { get; set; } = new List<int>();
    }
}
