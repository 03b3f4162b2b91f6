/*
 * Decides from the name of a file being imported which import operation it requests, falling back
 * to a plain import.
 */
using System;
using System.IO;
using Fenvilin.VSDD.Components.Importer;

namespace Fenvilin.VSDD.Archivers
{
    /// <summary>
    /// 部品エクスポートデータの取り込み情報を扱います。
    /// </summary>
    public class Importer
    {
        #region コンストラクタ

        /// <summary>
        /// 初期化します。
        /// </summary>
        /// <param name="archiver">取り込むアーカイブ（操作種類の判定には使わないため null 可）</param>
        public Importer(IvSDDArchiver archiver)
        {
        }

        #endregion

        #region メソッド

        /// <summary>
        /// 取り込むファイル名から操作種類を判定します。
        /// 拡張子を除いたファイル名の最後の "." 以降が操作種類の名前（大文字小文字は区別しない）
        /// のときはその操作、それ以外は <see cref="Operation.Import"/>（取込）です。
        /// 例：「部品A.Copy.zip」は複写、「部品A.zip」は取込。
        /// </summary>
        /// <param name="importFileName">取り込むファイル名</param>
        /// <returns>操作種類</returns>
        public Operation GetOperation(string importFileName)
        {
            // A null or empty name returns Import without looking at the name at all.
            if (string.IsNullOrEmpty(importFileName))
            {
                return Operation.Import;
            }
            // The outer extension is removed first, then the extension of what remains is taken.
            // Example: "a.Copy.zip" goes to "a.Copy", then ".Copy", then "Copy". For "a.zip" the
            // marker is empty.
            string marker = Path.GetExtension(Path.GetFileNameWithoutExtension(importFileName)).TrimStart('.');
            Operation operation;
            // The digit check matters because Enum.TryParse also accepts numeric strings. Without
            // it, "a.3.zip" would return the value 3 even if no member has that value. Unknown
            // words such as "a.Foo.zip" fall through to Import.
            if (marker.Length > 0 && !char.IsDigit(marker[0]) && Enum.TryParse(marker, true, out operation))
            {
                return operation;
            }
            return Operation.Import;
        }

        #endregion
    }
}
