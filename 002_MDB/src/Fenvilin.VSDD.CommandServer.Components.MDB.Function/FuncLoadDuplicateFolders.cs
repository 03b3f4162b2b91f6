/*
 * Lists the folders reported by the folder handler's duplicate-folder query, one string per
 * folder. Each string holds the folder's ID, name, full path and count, joined by the serial
 * separator. Each row triggers a second lookup for the folder path, and rows without a path are
 * left out.
 */
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using System.Text;
using log4net;
using System.Reflection;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
    /// <summary>
    /// フォルダ複数読み込み
    /// </summary>
    public class FuncLoadDuplicateFolders : BaseFunction
    {
        #region フィールド
        /// <summary>
        /// 区切り文字
        /// </summary>
        private char S = CSVEntityBase.SERIALSEPARATOR;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="funcData"></param>
        public FuncLoadDuplicateFolders(FuncData funcData)
            : base(funcData)
        {
        }
        #endregion

        #region public List<string> LoadDuplicateFolders(CommandContext ctx)
        /// <summary>
        /// フォルダ複数読み込み
        /// </summary>
        /// <param name="ctx">起動コンテキスト</param>
        /// <returns>結果リスト
        ///          [0]:フォルダID,[1]:フォルダ名,[2]:フォルダパス,[3]:フォルダカウント</returns>
        public List<string> LoadDuplicateFolders(CommandContext ctx)
        {
            List<string> list = new List<string>();
            IDbFolder dbFolder = this.FuncData.DBManager.GetServerHandlingFolder();
            using (VSDDDataReader reader = dbFolder.LoadDuplicateFolders())
            {
                // One StringBuilder is reused for all rows and cleared before each record.
                StringBuilder sb = new StringBuilder();
                while (reader.Read())
                {
                    string folderID = reader.GetString("FolderID");
                    string name = reader.GetString("Name");
                    string folderCount = reader.GetString("FolderCount");
                    // FindFolderPath runs while the duplicate reader is still open, with one
                    // lookup per row.
                    string folderPath = dbFolder.FindFolderPath(folderID);
                    // A null or empty path drops the row, so the list can be shorter than the
                    // query result.
                    if (!string.IsNullOrEmpty(folderPath))
                    {
                        sb.Clear();
                        // For example, folder ID F1, name Docs, path P and count 2 give F1, S,
                        // Docs, S, P, S, 2, where S is the separator character. No separator
                        // follows the count.
                        sb.Append(folderID).Append(S);
                        sb.Append(name).Append(S);
                        sb.Append(folderPath).Append(S);
                        sb.Append(folderCount);
                        string ret = sb.ToString();
                        log.Info(ret);
                        // Each record is logged and then added in reader order.
                        list.Add(ret);
                    }
                }
            }

            return list;
        }
        #endregion

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
