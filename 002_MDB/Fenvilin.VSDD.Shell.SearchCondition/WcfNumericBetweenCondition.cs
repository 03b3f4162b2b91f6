using System;

namespace Fenvilin.VSDD.Shell.SearchCondition
{
    /// <summary>
    /// パイプ情報（TubeInfo）の数値列の範囲の条件です。
    /// </summary>
    [Serializable]
    public class WcfNumericBetweenCondition : WcfSearchCondition
    {
        /// <summary>TubeInfo の列名</summary>
        public string Name { get; set; }

        /// <summary>下限値</summary>
        public double ValueFrom { get; set; }

        /// <summary>上限値</summary>
        public double ValueTo { get; set; }
    }
}
