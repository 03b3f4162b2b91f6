/*
 * Reads part data from the SDD database through SddDbManager.SelectRows, which takes SQL text and
 * a parameter dictionary and returns rows as dictionaries keyed by column name. The single-value
 * readers share loadPartValue, which selects one column of the Parts row for a part name and
 * yields null when no row matches. The callers turn that null into an empty string and format
 * dates with DateFormat under the invariant culture. LoadExistDataName sends the names in IN
 * queries of at most MaxInCount parameters, then filters the input list against the returned
 * names, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Fenvilin.VSDD.CommandServer.Sdd.SddAccessor;

namespace Fenvilin.VSDD.CommandServer.Sdd
{
    /// <summary>
    /// 連携SDDのパーツ情報(形状・BMFの更新日時、展開図、格納フォルダ)を参照するクラス
    /// </summary>
    public class IntegratedDb
    {
        #region メンバ

        /// <summary>日時の返却書式</summary>
        private const string DateFormat = "yyyy/MM/dd HH:mm:ss";

        /// <summary>IN句1回あたりのパーツ名の最大数</summary>
        private const int MaxInCount = 1000;

        /// <summary>SDDのデータベース</summary>
        private readonly SddDbManager _manager;

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="manager">SDDのデータベース</param>
        public IntegratedDb(SddDbManager manager)
        {
            // The manager is stored as given with no null check, so a null manager only fails at
            // the first query.
            _manager = manager;
        }

        #endregion

        #region 参照

        /// <summary>
        /// パーツの形状(IGA)の更新日時を取得します。
        /// </summary>
        /// <param name="partName">パーツ名</param>
        /// <returns>更新日時(yyyy/MM/dd HH:mm:ss)。パーツまたは形状が無い場合は空文字</returns>
        public string LoadIgaModifyDate(string partName)
        {
            object value = loadPartValue("IgaUpdateTime", partName);
            // Under the invariant culture the '/' and ':' in DateFormat come out literally, so the
            // result always has the fixed shape yyyy/MM/dd HH:mm:ss whatever the machine's
            // regional settings.
            return value == null ? string.Empty : Convert.ToDateTime(value, CultureInfo.InvariantCulture).ToString(DateFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// パーツのBMFの更新日時を取得します。
        /// </summary>
        /// <param name="partName">パーツ名</param>
        /// <returns>更新日時(yyyy/MM/dd HH:mm:ss)。パーツまたはBMFが無い場合は空文字</returns>
        public string LoadBmfModifyDate(string partName)
        {
            object value = loadPartValue("BmfUpdateTime", partName);
            return value == null ? string.Empty : Convert.ToDateTime(value, CultureInfo.InvariantCulture).ToString(DateFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// パーツの展開図ビットマップのファイルパスを取得します。
        /// </summary>
        /// <param name="partName">パーツ名</param>
        /// <returns>ファイルパス。無い場合は空文字</returns>
        public string LoadUnfoldBitmapFilePath(string partName)
        {
            object value = loadPartValue("UnfoldBitmapPath", partName);
            // The value is cast directly, so a non-string column value throws InvalidCastException
            // rather than being converted.
            return value == null ? string.Empty : (string)value;
        }

        /// <summary>
        /// パーツの情報(SddFolderName: 格納フォルダ名。無い場合は空文字)を取得します。
        /// </summary>
        /// <param name="partName">パーツ名</param>
        /// <returns>パーツの情報</returns>
        public Dictionary<string, string> LoadBmdInfo(string partName)
        {
            // A part can have several folder rows; ORDER BY makes the choice repeatable, so the
            // alphabetically first folder name is the one returned.
            const string sql = @"
SELECT FolderName
FROM PartFolders
WHERE PartName = @PartName
ORDER BY FolderName";
            List<Dictionary<string, object>> rows = _manager.SelectRows(sql, new Dictionary<string, object> { { "@PartName", partName } });
            // Only the first row is used, and no rows gives an empty SddFolderName, so the
            // dictionary always holds exactly that one key.
            return new Dictionary<string, string>
            {
                { "SddFolderName", rows.Count == 0 ? string.Empty : (string)rows[0]["FolderName"] }
            };
        }

        /// <summary>
        /// 指定のパーツ名のうち、SDDに存在するものを取得します。
        /// </summary>
        /// <param name="partNames">パーツ名のリスト</param>
        /// <returns>存在するパーツ名(指定された表記のまま)</returns>
        public List<string> LoadExistDataName(List<string> partNames)
        {
            // Names from the database are matched against the input ignoring case, which lets
            // FindAll return the caller's own spelling of each name.
            HashSet<string> exists = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Batches of MaxInCount names: for example, 2500 names give three queries, for indices
            // 0–999, 1000–1999 and 2000–2499. An empty list runs no query and returns an empty
            // list.
            for (int start = 0; start < partNames.Count; start += MaxInCount)
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                StringBuilder sql = new StringBuilder("SELECT PartName FROM Parts WHERE PartName IN (");
                for (int i = start; i < Math.Min(start + MaxInCount, partNames.Count); i++)
                {
                    // Parameter names use the global index, so they stay unique across batches;
                    // with start 1000 the clause reads IN (@p1000, @p1001, ...).
                    sql.Append(i == start ? "@p" : ", @p").Append(i);
                    parameters.Add("@p" + i, partNames[i]);
                }
                sql.Append(")");
                foreach (Dictionary<string, object> row in _manager.SelectRows(sql.ToString(), parameters))
                {
                    exists.Add((string)row["PartName"]);
                }
            }
            // FindAll keeps the input order and any duplicate names, and drops names that are not
            // in the set.
            return partNames.FindAll(exists.Contains);
        }

        #endregion

        #region 内部処理

        /// <summary>
        /// パーツの1項目を取得します。
        /// </summary>
        /// <param name="column">列名</param>
        /// <param name="partName">パーツ名</param>
        /// <returns>値。パーツが無いまたは値が NULL の場合は null</returns>
        private object loadPartValue(string column, string partName)
        {
            // A column name cannot be passed as a parameter, so it is spliced into the SQL text;
            // the public callers pass fixed literals.
            string sql = "SELECT " + column + " FROM Parts WHERE PartName = @PartName";
            List<Dictionary<string, object>> rows = _manager.SelectRows(sql, new Dictionary<string, object> { { "@PartName", partName } });
            // If several rows match, only the first one's value is returned.
            return rows.Count == 0 ? null : rows[0][column];
        }

        #endregion
    }
}
