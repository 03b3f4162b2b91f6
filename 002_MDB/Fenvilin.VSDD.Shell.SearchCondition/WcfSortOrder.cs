/*
 * A single sort instruction whose key is checked against a fixed set of four column names,
 * ignoring case.
 */
using System;

namespace Fenvilin.VSDD.Shell.SearchCondition
{
    /// <summary>
    /// 拡張検索結果の並び替え指定（キーと並び順）です。
    /// </summary>
    [Serializable]
    public class WcfSortOrder
    {
        /// <summary>並び替えに使えるキー（大文字小文字は区別しない）</summary>
        private static readonly string[] validKeys = { "DATANAME", "TYPE", "CREATEDATE", "LASTWRITEDATE" };

        /// <summary>並び替えキー（DataName / Type / CreateDate / LastWriteDate）</summary>
        public string SortKey { get; set; }

        /// <summary>並び順</summary>
        public SortOrder SortOrder { get; set; }

        /// <summary>
        /// 並び替えキーが使えるキーかを返します。
        /// </summary>
        /// <returns>使えるキーのとき true</returns>
        public bool IsValidKey()
        {
            // The key is upper-cased with the invariant culture before the lookup, so "createDate"
            // is valid, while null or an unknown name such as "Size" is not.
            return SortKey != null && Array.IndexOf(validKeys, SortKey.ToUpperInvariant()) >= 0;
        }
    }
}
