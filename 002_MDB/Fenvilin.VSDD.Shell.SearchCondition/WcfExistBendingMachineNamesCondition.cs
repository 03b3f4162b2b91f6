using System;

namespace Fenvilin.VSDD.Shell.SearchCondition
{
    /// <summary>
    /// 曲げの加工情報（PartProcessing.Category = 'Bending'）を持つかの条件です。
    /// </summary>
    [Serializable]
    public class WcfExistBendingMachineNamesCondition : WcfSearchCondition
    {
        /// <summary>曲げの加工情報を持つとき true</summary>
        public bool Value { get; set; }
    }
}
