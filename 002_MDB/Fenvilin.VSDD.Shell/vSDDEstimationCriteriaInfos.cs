using System;
using System.Collections.Generic;

namespace Fenvilin.VSDD.Shell
{
    /// <summary>
    /// パーツの見積条件情報(パーツ・曲げ・ブランク)
    /// </summary>
    [Serializable]
    public class vSDDEstimationCriteriaInfos
    {
        /// <summary>パーツ情報(項目名→値)。対象外のパーツでは null</summary>
        public IDictionary<string, string> PartsInfo { get; set; }

        /// <summary>曲げプログラムごとの情報</summary>
        public IList<IDictionary<string, string>> BendingInfos { get; set; }

        /// <summary>ブランクプログラムごとの情報</summary>
        public IList<IDictionary<string, string>> BlankInfos { get; set; }

        /// <summary>値がインチで計算されているか</summary>
        public bool IsCalculatedOnInch { get; set; }
    }
}
