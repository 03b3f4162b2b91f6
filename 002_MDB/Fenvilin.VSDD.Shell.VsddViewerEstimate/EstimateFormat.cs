using System;
using System.Collections.Generic;
using Fenvilin.VSDD.Shell.VsddViewerEstimate.Template;

namespace Fenvilin.VSDD.Shell.VsddViewerEstimate
{
    /// <summary>
    /// 見積情報CSVの出力形式(テンプレートの一覧と有効なテンプレート)
    /// </summary>
    [Serializable]
    public class EstimateFormat
    {
        /// <summary>有効なテンプレートの名前</summary>
        public string ValidTemplateName { get; set; }

        /// <summary>テンプレートの一覧</summary>
        public List<EstimateTemplate> EstimateTemplateList { get; set; } = new List<EstimateTemplate>();
    }
}
