/*
 * Maps legacy document-flag names to document type number strings so that old saved search
 * conditions can be compared with document type values; both condition root classes call it.
 */
using System;
using System.Collections.Generic;

namespace Fenvilin.VSDD.Shell.SearchCondition
{
    /// <summary>
    /// 図書種類の指定の変換です。以前の条件では図書種類をコンポーネントの図書有無フラグ名
    /// （Components テーブルの列名 "withSEM" 等）で指定していたため、対応する図書ファイル種類番号
    /// （Documents.Type の値）に置き換えます。
    /// </summary>
    internal static class DocumentTypeNo
    {
        /// <summary>図書有無フラグ名 → 図書ファイル種類番号</summary>
        private static readonly Dictionary<string, string> withFlagToTypeNo =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "withSEM", "11000" },
                { "withBlankLaser", "21000" },
                { "withBlankPunch", "22000" },
                { "withBlankPunchLaser", "23000" },
            };

        /// <summary>
        /// 図書有無フラグ名なら図書ファイル種類番号を、それ以外は指定値をそのまま返します。
        /// </summary>
        /// <param name="docType">図書種類の指定値</param>
        /// <returns>変換後の図書種類</returns>
        internal static string FromWithFlagName(string docType)
        {
            string typeNo;
            // The null check is needed because Dictionary.TryGetValue throws on a null key. The
            // lookup ignores case, so "WITHSEM" maps the same way as "withSEM".
            if (docType != null && withFlagToTypeNo.TryGetValue(docType, out typeNo))
            {
                return typeNo;
            }
            // Anything not in the table, including null and existing type numbers, is returned as
            // given.
            return docType;
        }
    }
}
