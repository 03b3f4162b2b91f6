/*
 * Finds the SDD folders that hold given parts. It runs one query per prebuilt IN-list string and
 * merges all rows into a map from part name to folder names.
 */
using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.Sdd.SddAccessor;

namespace Fenvilin.VSDD.CommandServer.Sdd
{
    /// <summary>
    /// SDDのパーツと同じフォルダへの一括移動で、SDD側のパーツ格納フォルダを参照するクラス
    /// </summary>
    public class BulkMove2SameFolder
    {
        /// <summary>SDDのデータベース</summary>
        private readonly SddDbManager _manager;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="manager">SDDのデータベース</param>
        public BulkMove2SameFolder(SddDbManager manager)
        {
            _manager = manager;
        }

        /// <summary>
        /// パーツが格納されているSDDのフォルダを取得します。
        /// </summary>
        /// <param name="partNameInLists">IN句用のパーツ名文字列('名前1','名前2',...)のリスト</param>
        /// <returns>パーツ名ごとのフォルダ名のリスト(フォルダ名順)</returns>
        public Dictionary<string, List<string>> LoadPartLinkNormalFolder(List<string> partNameInLists)
        {
            Dictionary<string, List<string>> result = new Dictionary<string, List<string>>();
            foreach (string partNameIn in partNameInLists)
            {
                // Null or empty entries are skipped, since they would leave an empty IN () list.
                if (string.IsNullOrEmpty(partNameIn)) continue;

                // The entry goes in verbatim between the parentheses, so it must already be a
                // comma-separated list of quoted names such as 'A','B'.
                string sql = @"
SELECT PartName, FolderName
FROM PartFolders
WHERE PartName IN (" + partNameIn + @")
ORDER BY PartName, FolderName";
                foreach (Dictionary<string, object> row in _manager.SelectRows(sql, null))
                {
                    string partName = (string)row["PartName"];
                    List<string> folders;
                    // A name already met in an earlier entry reuses its list. Its folders are
                    // therefore sorted within each query but not across queries.
                    if (!result.TryGetValue(partName, out folders))
                    {
                        folders = new List<string>();
                        result.Add(partName, folders);
                    }
                    folders.Add((string)row["FolderName"]);
                }
            }
            return result;
        }
    }
}
