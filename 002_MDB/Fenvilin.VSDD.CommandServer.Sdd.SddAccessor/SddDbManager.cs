/*
 * Connects to the SQL Server database named SDD on top of SqlServerAccessor. The constructors
 * resolve the server and credentials, either from the integrated SDD server setting or from
 * arguments, then open the connection and log it. Handlers such as DbParts, and callers such as
 * BulkMove2SameFolder, hold the manager and pass it SQL text with an optional parameter map. Its
 * helpers normalize that map and hand the work to the inherited CreateCommand, Select and Update.
 * SelectRows copies every row into dictionaries, so the reader is closed before results reach the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using System.Reflection;
using Fenvilin.VSDD.CommandServer.Sdd.SddAccessor.Reader;
using Fenvilin.VSDD.Shell;
using log4net;

namespace Fenvilin.VSDD.CommandServer.Sdd.SddAccessor
{
    /// <summary>
    /// SDDのデータベース(SQLサーバー)を取り扱うクラス
    /// 1インスタンスにつき接続1本・トランザクション1本を持ち、全コマンドをそのトランザクション内で実行します
    /// (接続・コミット・ロールバック・切断は SqlServerAccessor のもの)。
    /// 接続できない場合は SqlException を送出します。
    /// </summary>
    public class SddDbManager : SqlServerAccessor
    {
        #region メンバ

        /// <summary>SDDのデータベース名</summary>
        public const string DatabaseName = "SDD";

        /// <summary>ロガー</summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>接続先のSQLサーバー名</summary>
        private readonly string _serverName;

        #endregion

        #region コンストラクタ

        /// <summary>
        /// 連携SDDサーバー設定(サーバー名・ログインユーザー・パスワード)のSDDへ接続します。
        /// </summary>
        public SddDbManager()
            : this(new vSDDSystem().LoadIntegratedSDDServerSetting())
        {
        }

        /// <summary>
        /// 連携SDDサーバー設定のSDDへ接続します。
        /// </summary>
        /// <param name="setting">連携SDDサーバー設定</param>
        private SddDbManager(vSDDIntegratedSDDServerSetting setting)
            : this(setting.SDDServerName, setting.SqlServerLoginUser, setting.SqlServerLoginPassword)
        {
        }

        /// <summary>
        /// 指定のSQLサーバーのSDDへ接続し、トランザクションを開始します。
        /// </summary>
        /// <param name="serverName">SQLサーバー名</param>
        /// <param name="userName">ログインユーザー</param>
        /// <param name="password">パスワード</param>
        public SddDbManager(string serverName, string userName, string password)
            : base(serverName ?? string.Empty, DatabaseName, userName ?? string.Empty, password ?? string.Empty)
        {
            // The raw argument is stored, so ServerName can be null even though the base class
            // receives an empty string in that case.
            _serverName = serverName;
            // Connecting happens inside the constructor, so the caller gets no manager when
            // connecting throws.
            Connection();
            log.InfoFormat("Connected to SDD database. server:{0}", serverName);
        }

        #endregion

        #region プロパティ

        /// <summary>接続先のSQLサーバー名</summary>
        public string ServerName
        {
            get { return _serverName; }
        }

        #endregion

        #region ハンドラ

        /// <summary>
        /// パーツ情報のハンドラを取得します。
        /// </summary>
        /// <returns>パーツ情報のハンドラ</returns>
        public DbParts GetDbParts()
        {
            // Each call creates a new handler sharing this manager, and with it the same
            // connection.
            return new DbParts(this);
        }

        #endregion

        #region SQL実行

        /// <summary>
        /// 実行中のトランザクションに属するコマンドを生成します。
        /// </summary>
        /// <param name="sql">SQL文</param>
        /// <param name="parameters">パラメータ（キーは @name、null は DBNull）</param>
        /// <returns>コマンド</returns>
        internal SqlCommand CreateSqlCommand(string sql, IDictionary<string, object> parameters)
        {
            // The cast throws InvalidCastException if the inherited CreateCommand yields anything
            // other than a SqlCommand.
            return (SqlCommand)CreateCommand(sql, toDictionary(parameters));
        }

        /// <summary>
        /// 検索SQLを実行し、全行を返します（列名は大文字小文字を区別せず、DBNull は null）。
        /// </summary>
        /// <param name="sql">SQL文</param>
        /// <param name="parameters">パラメータ</param>
        /// <returns>行のリスト</returns>
        internal List<Dictionary<string, object>> SelectRows(string sql, IDictionary<string, object> parameters)
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            // The using block disposes the reader before the list is returned, even when reading
            // or converting a row throws.
            using (VSDDDataReader reader = Select(sql, toDictionary(parameters)))
            {
                while (reader.Read())
                {
                    // OrdinalIgnoreCase lets callers read row["PartName"] however the column name
                    // is cased in the result set.
                    Dictionary<string, object> row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        object value = reader.GetValue(i);
                        // Indexer assignment means a later column with the same name overwrites an
                        // earlier one. DBNull becomes null so callers can test values with ==
                        // null.
                        row[reader.GetName(i)] = value is DBNull ? null : value;
                    }
                    rows.Add(row);
                }
            }
            return rows;
        }

        /// <summary>
        /// 更新系SQLを実行します。
        /// </summary>
        /// <param name="sql">SQL文</param>
        /// <param name="parameters">パラメータ</param>
        /// <returns>影響行数</returns>
        internal int Execute(string sql, IDictionary<string, object> parameters)
        {
            // The base Update result is passed back unchanged as the affected row count.
            return Update(sql, toDictionary(parameters));
        }

        /// <summary>
        /// パラメータをアクセッサの形 (Dictionary、null はパラメータ無し) にします。
        /// </summary>
        private static Dictionary<string, object> toDictionary(IDictionary<string, object> parameters)
        {
            // A null map stays null, meaning no parameters. A Dictionary is passed through as the
            // same instance, and any other IDictionary is copied into a new Dictionary that uses
            // the default key comparer.
            return parameters == null ? null : parameters as Dictionary<string, object> ?? new Dictionary<string, object>(parameters);
        }

        #endregion
    }
}
