/*
 * Maps document file type numbers to the name of the Components column that flags whether that
 * document's icon shows in the component list. The lookup is exact on the string key, and both
 * laser type numbers share one column.
 */
using System.Collections.Generic;

namespace Fenvilin.VSDD.CommandServer.Components.Persistences
{
    /// <summary>
    /// ドキュメントのファイルタイプNoと、部品一覧のアイコン表示フラグ列 (Components.withXXX) の対応。
    /// </summary>
    public static class DocumentTypeConditionUtil
    {
        #region 定数

        /// <summary>ファイルタイプNo → アイコン表示フラグの列名</summary>
        private static readonly Dictionary<string, string> IconColumns = new Dictionary<string, string>
        {
            { "11000", "withSEM" },
            { "12000", "withBMF" },
            { "12001", "withIGA" },
            { "21000", "withBlankLaser" },
            { "21020", "withBlankLaser" },
            { "22000", "withBlankPunch" },
            { "23000", "withBlankPunchLaser" },
        };

        #endregion

        #region メソッド

        /// <summary>
        /// アイコン表示の対象となるファイルタイプNoかどうかを返し、対象の場合はフラグの列名を返す。
        /// </summary>
        public static bool isDocIconType(string fileTypeNo, ref string columnName)
        {
            string column;
            // A null type number is rejected first because Dictionary.TryGetValue throws on a null
            // key.
            if (fileTypeNo == null || !IconColumns.TryGetValue(fileTypeNo, out column))
            {
                return false;
            }
            // columnName changes only on success; when false is returned, the caller's value is
            // left as it was.
            columnName = column;
            return true;
        }

        #endregion
    }
}
