/*
 * Connects to an Access/Jet database file through OLE DB. Because OLE DB binds parameters by
 * position, named @name placeholders in the SQL text are rewritten to ? and a positional parameter
 * is added for each one.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.OleDb;
using System.Text.RegularExpressions;

namespace Fenvilin.VSDD.CommandServer.MDB.Accessor
{
    #region MdbAccessor

    /// <summary>
    /// MDB（Access / Jet）アクセサ
    /// OLE DB のパラメータは位置指定のため、SQL中の @name を出現順に ? へ置き換えて設定します。
    /// </summary>
    public class MdbAccessor : DbAccessorBase
    {
        #region Member Variables

        /// <summary>
        /// SQL中のパラメータ名
        /// </summary>
        private static readonly Regex ParameterName = new Regex(@"@\w+");

        /// <summary>
        /// 接続文字列
        /// </summary>
        private readonly string _connectionString;

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="mdbPath">MDBファイルのパス</param>
        public MdbAccessor(string mdbPath)
        {
            // The path is appended directly after the Jet 4.0 provider name to form the connection
            // string.
            _connectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + mdbPath;
        }

        #endregion

        #region DbAccessorBase の実装

        /// <summary>
        /// OLE DB の接続を生成します。
        /// </summary>
        /// <returns>接続</returns>
        protected override DbConnection CreateConnection()
        {
            return new OleDbConnection(_connectionString);
        }

        /// <summary>
        /// SQL中の @name を ? に置き換え、出現順にパラメータを設定します。
        /// 日時は Jet が受け付ける Date 型で渡します。
        /// </summary>
        /// <param name="command">コマンド</param>
        /// <param name="parameters">パラメータ</param>
        protected override void BindParameters(DbCommand command, Dictionary<string, object> parameters)
        {
            // Keys are normalised to "@name" and compared without regard to case, so "id", "@id"
            // and "@ID" all refer to one entry. If a key appears more than once after normalising,
            // the later value wins.
            Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, object> p in parameters)
            {
                values["@" + p.Key.TrimStart('@')] = p.Value;
            }

            // Each placeholder occurrence is replaced from left to right and adds one parameter,
            // so a name used twice gets two parameters. Example: "A=@a AND B=@b AND C=@a" with a=1
            // and b=2 becomes "A=? AND B=? AND C=?" with the values [1, 2, 1].
            command.CommandText = ParameterName.Replace(command.CommandText, m =>
            {
                object value;
                if (!values.TryGetValue(m.Value, out value))
                {
                    // A name with no entry in the dictionary is left unchanged in the SQL, and no
                    // parameter is added for it.
                    return m.Value;
                }
                // A null value is sent as DBNull.Value. The name "?" is only a label, because the
                // position of the parameter decides which placeholder it fills.
                OleDbParameter p = new OleDbParameter("?", value ?? DBNull.Value);
                if (value is DateTime)
                {
                    p.OleDbType = OleDbType.Date;
                }
                command.Parameters.Add(p);
                return "?";
            });
        }

        #endregion
    }

    #endregion
}
