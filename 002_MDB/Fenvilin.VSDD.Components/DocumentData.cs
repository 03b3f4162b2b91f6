using System;

namespace Fenvilin.VSDD.Components
{
    /// <summary>
    /// エクスポートデータに格納されたドキュメント（添付ファイル、プログラムドキュメント）です。
    /// 日時は <see cref="Exporter.DATETIME_FORMAT"/> 書式の文字列です。
    /// </summary>
    [Serializable]
    public class DocumentData
    {
        /// <summary>ドキュメント名（名前.種類）</summary>
        public string Name { get; set; }

        /// <summary>コメント</summary>
        public string Comment { get; set; }

        /// <summary>作成日時</summary>
        public string CreationTime { get; set; }

        /// <summary>最終更新日時</summary>
        public string LastWriteTime { get; set; }

        /// <summary>ファイルの場所（取り込み元の作業フォルダ内のパス）</summary>
        public string FilePath { get; set; }

        /// <summary>属性</summary>
        public AttributeCollection Attributes { get; set; } = new AttributeCollection();
    }
}
