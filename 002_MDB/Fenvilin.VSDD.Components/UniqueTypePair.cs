using System;

namespace Fenvilin.VSDD.Components
{
    /// <summary>
    /// 同名チェック（ユニーク制約）の対象となる部品種類の組です。
    /// Type1 と Type2 が同じ場合は同種間、異なる場合は異種間の組を表します。
    /// </summary>
    [Serializable]
    public class UniqueTypePair
    {
        #region プロパティ

        /// <summary>種類 1</summary>
        public string Type1 { get; set; }

        /// <summary>種類 2</summary>
        public string Type2 { get; set; }

        /// <summary>同種間ユニーク制約（ユニーク 1）の対象か</summary>
        public bool Unique1Target { get; set; }

        /// <summary>異種間ユニーク制約（ユニーク 2）の対象か</summary>
        public bool Unique2Target { get; set; }

        #endregion
    }
}
