/*
 * Describes one estimate CSV layout: its name, header-row flag, delimiter, quote mark and ordered
 * item list, plus a derived list of the items that are actually output.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Fenvilin.VSDD.Shell.VsddViewerEstimate.Template
{
    /// <summary>
    /// 見積情報CSVのテンプレート(出力項目と区切り文字)
    /// </summary>
    [Serializable]
    public class EstimateTemplate
    {
        #region プロパティ

        /// <summary>テンプレート名</summary>
        public string Name { get; set; }

        /// <summary>ヘッダ行を出力するか</summary>
        public bool IsDisplayTitleRow { get; set; }

        /// <summary>区切り文字</summary>
        public string DelimiterValue { get; set; } = ",";

        /// <summary>区切り文字を含む値を囲む引用符</summary>
        public string QuotationMarksValue { get; set; } = "\"";

        /// <summary>項目の一覧(CSVの列順)</summary>
        public List<VsddViewerEstimateDetail> CsvItemList { get; set; } = new List<VsddViewerEstimateDetail>();

        /// <summary>CSVに出力する項目の一覧</summary>
        [XmlIgnore]
        public List<VsddViewerEstimateDetail> CsvOutputItemList
        {
            // A new list is built on each read. It keeps CsvItemList order without sorting by
            // NumberCsv and drops items whose NumberCsv is 0 or less; XmlIgnore keeps it out of
            // the saved XML.
            get { return CsvItemList.FindAll(d => !d.IsHidden()); }
        }

        #endregion
    }
}
