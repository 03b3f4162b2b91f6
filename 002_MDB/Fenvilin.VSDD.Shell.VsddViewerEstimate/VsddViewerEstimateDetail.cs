/*
 * Holds one CSV column definition of an estimate template together with its current value, which
 * starts as an empty string.
 */
using System;

namespace Fenvilin.VSDD.Shell.VsddViewerEstimate
{
    /// <summary>
    /// 見積情報CSVの1項目(列)の定義と値
    /// </summary>
    [Serializable]
    public class VsddViewerEstimateDetail
    {
        #region プロパティ

        /// <summary>項目番号(マスターテンプレートでの番号)</summary>
        public int Number { get; set; }

        /// <summary>CSVでの列番号(1から。0以下は出力しない)</summary>
        public int NumberCsv { get; set; }

        /// <summary>項目名(見積情報のキー)</summary>
        public string Name { get; set; }

        /// <summary>CSVのヘッダ行に出す表題</summary>
        public string Title { get; set; }

        /// <summary>項目の区分(Prt:パーツ Blnk:ブランク Bnd:曲げ Cst:コスト)</summary>
        public string Type { get; set; }

        /// <summary>値</summary>
        public string Value { get; set; } = string.Empty;

        /// <summary>固定値か(見積情報で上書きしない)</summary>
        public bool IsFixed { get; set; }

        /// <summary>浮動小数点の値か(出力形式を適用する)</summary>
        public bool IsFloat { get; set; }

        #endregion

        #region メソッド

        /// <summary>
        /// CSVに出力しない項目か
        /// </summary>
        public bool IsHidden()
        {
            // NumberCsv defaults to 0, so a detail stays hidden until a positive column number is
            // assigned; e.g. 3 is output while 0 or -1 is not. EstimateTemplate.CsvOutputItemList
            // uses this test.
            return NumberCsv <= 0;
        }

        #endregion
    }
}
