using System;
using System.Collections.Generic;

namespace Fenvilin.VSDD.Components.Setting
{
    /// <summary>
    /// 部品エクスポートデータ（アーカイブ内の XML）のルートです。XmlSerializer で読み込みます。
    /// </summary>
    [Serializable]
    public class ComponentSetting
    {
        /// <summary>エクスポートしたファイルの形式バージョン（"1.2.3" 形式）</summary>
        public string ExportFileVersion { get; set; }

        /// <summary>部品データ（先頭がトップ部品）</summary>
        public List<ComponentData> Components { get; set; } = new List<ComponentData>();

        /// <summary>加工情報（ツールセットアップ）</summary>
        public List<ProcessInformationData> ProcessInfos { get; set; } = new List<ProcessInformationData>();
    }
}
