/*
 * A tree node of exported component data. Each node holds text fields, attribute and document
 * collections, a list of child nodes and an optional related component. The collections start
 * empty, so importers can add to them without null checks. Ordering by Number and then by name
 * lets a list of children be sorted into their position in the parent.
 */
using System;
using System.Collections.Generic;

namespace Fenvilin.VSDD.Components
{
    /// <summary>
    /// エクスポートデータに格納された部品です。子部品、関連部品、ドキュメント、属性を持ちます。
    /// 日時は <see cref="Exporter.DATETIME_FORMAT"/> 書式の文字列です。
    /// </summary>
    [Serializable]
    public class ComponentData : IComparable<ComponentData>
    {
        #region プロパティ

        /// <summary>部品名（名前.種類）</summary>
        public string Name { get; set; }

        /// <summary>インポート後の部品 ID（インポート処理で設定）</summary>
        public string ComponentId { get; set; }

        /// <summary>エクスポート元の部品 ID</summary>
        public string OLDcomponentId { get; set; }

        /// <summary>用途</summary>
        public string Uses { get; set; }

        /// <summary>コメント</summary>
        public string Comment { get; set; }

        /// <summary>加工無効フラグ（"0"/"1"）</summary>
        public string DisableProcessing { get; set; }

        /// <summary>作成日時</summary>
        public string CreationTime { get; set; }

        /// <summary>最終更新日時</summary>
        public string LastWriteTime { get; set; }

        /// <summary>作成したアプリケーションのバージョン</summary>
        public string ApplicationVersion { get; set; }

        /// <summary>親部品の中での番号（部品参照の Number）</summary>
        public int Number { get; set; }

        /// <summary>構成形式</summary>
        public ComponentFormatVersion FormatVersion { get; set; }

        /// <summary>取込先フォルダから親フォルダへの相対パス</summary>
        public string ParentFolderRelativePath { get; set; }

        /// <summary>SEM モデルのフラットレイアウト更新日時</summary>
        public string SemModelFlatLayoutUpateTime { get; set; }

        /// <summary>SEM モデルの統合展開更新日時</summary>
        public string SemModelMergedUnfoldUpateTime { get; set; }

        /// <summary>属性</summary>
        public AttributeCollection Attributes { get; set; } = new AttributeCollection();

        /// <summary>ドキュメント</summary>
        public List<DocumentData> Documents { get; set; } = new List<DocumentData>();

        /// <summary>子部品</summary>
        public List<ComponentData> Components { get; set; } = new List<ComponentData>();

        /// <summary>関連部品（なければ null）</summary>
        public ComponentData RelatedComponentData { get; set; }

        #endregion

        #region IComparable

        /// <summary>番号、部品名の順で比較します。</summary>
        /// <param name="other">比較相手</param>
        public int CompareTo(ComponentData other)
        {
            // Any instance sorts after null, so null entries come first in an ascending sort.
            if (other == null)
            {
                return 1;
            }
            // Number decides first: a node with Number 1 named "b" sorts before a node with Number
            // 2 named "a", whatever the names are.
            int result = Number.CompareTo(other.Number);
            // Ties are broken by an ordinal case-insensitive name compare, so "A.SM" and "a.sm"
            // with the same Number compare equal (0). A null Name sorts before any non-null Name.
            return result != 0 ? result : string.Compare(Name, other.Name, StringComparison.OrdinalIgnoreCase);
        }

        #endregion
    }
}
