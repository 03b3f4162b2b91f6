/*
 * Reads the per-machine blank program records of one part from the SDD database. It builds a
 * parameterized command through the owning SddDbManager and returns the open reader to the caller.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using Fenvilin.VSDD.CommandServer.Sdd.SddAccessor;

namespace Fenvilin.VSDD.CommandServer.Sdd.SddAccessor.Reader
{
    /// <summary>
    /// SDDのパーツ情報のハンドラ
    /// </summary>
    public class DbParts
    {
        /// <summary>SDDのデータベース</summary>
        private readonly SddDbManager _manager;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="manager">SDDのデータベース</param>
        internal DbParts(SddDbManager manager)
        {
            _manager = manager;
        }

        /// <summary>
        /// パーツのブランク(板金加工)実行データを機械ごとに取得します。
        /// </summary>
        /// <param name="partName">パーツ名</param>
        /// <returns>MachineName, UpdateTime(yyyy/MM/dd HH:mm:ss) の読込み中リーダー</returns>
        public SqlDataReader SelectBlankProgram(string partName)
        {
            // Style 111 gives the date as yyyy/mm/dd and style 108 gives the time as hh:mi:ss;
            // joined by one space they make a 19-character text UpdateTime.
            const string sql = @"
SELECT
    MachineName
    ,CONVERT(NVARCHAR(10), UpdateTime, 111) + ' ' + CONVERT(NVARCHAR(8), UpdateTime, 108) AS UpdateTime
FROM BlankPrograms
WHERE PartName = @PartName";
            SqlCommand command = _manager.CreateSqlCommand(sql, new Dictionary<string, object> { { "@PartName", partName } });
            // The reader is returned open and unread, and closing it is left to the caller.
            return command.ExecuteReader();
        }
    }
}
