using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Reflection;
using Fenvilin.VSDD.CommandServer.Sdd.SddAccessor.Reader;
using Fenvilin.VSDD.Shell;
using log4net;

namespace Fenvilin.VSDD.CommandServer.Sdd.SddAccessor
{
    /// <summary>
    /// SDDのデータベース(SQLサーバー)を取り扱うクラス
    /// 1インスタンスにつき接続1本・トランザクション1本を持ち、全コマンドをそのトランザクション内で実行します。
    /// 接続できない場合は SqlException を送出します。
    /// </summary>
    public class SddDbManager
    {
        #region メンバ

        /// <summary>SDDのデータベース名</summary>
        public const string DatabaseName = "SDD";

        /// <summary>ロガー</summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>接続先のSQLサーバー名</summary>
        private readonly string _serverName;

        /// <summary>接続</summary>
        private readonly SqlConnection _connection;

        /// <summary>実行中のトランザクション</summary>
        private SqlTransaction _transaction;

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
        {
            _serverName = serverName;
            _connection = new SqlConnection(new SqlConnectionStringBuilder
            {
                DataSource = serverName ?? string.Empty,
                InitialCatalog = DatabaseName,
                UserID = userName ?? string.Empty,
                Password = password ?? string.Empty,
                // トランザクションは自身が持つため、環境トランザクションには参加しない
                Enlist = false
            }.ConnectionString);
            _connection.Open();
            _transaction = _connection.BeginTransaction();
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

        #region トランザクション・切断

        /// <summary>
        /// トランザクションをコミットします。以降のコマンドはトランザクション外で実行されます。
        /// </summary>
        public void Commit()
        {
            if (_transaction == null) return;
            try
            {
                _transaction.Commit();
            }
            finally
            {
                _transaction.Dispose();
                _transaction = null;
            }
        }

        /// <summary>
        /// トランザクションをロールバックします。
        /// </summary>
        public void RollBack()
        {
            if (_transaction == null) return;
            try
            {
                if (_transaction.Connection != null)
                {
                    _transaction.Rollback();
                }
            }
            finally
            {
                _transaction.Dispose();
                _transaction = null;
            }
        }

        /// <summary>
        /// 切断します。未確定のトランザクションはロールバックされます。
        /// </summary>
        public void DisConnection()
        {
            RollBack();
            _connection.Close();
        }

        #endregion

        #region ハンドラ

        /// <summary>
        /// パーツ情報のハンドラを取得します。
        /// </summary>
        /// <returns>パーツ情報のハンドラ</returns>
        public DbParts GetDbParts()
        {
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
        internal SqlCommand CreateCommand(string sql, IDictionary<string, object> parameters)
        {
            SqlCommand command = new SqlCommand(sql, _connection, _transaction);
            if (parameters != null)
            {
                foreach (KeyValuePair<string, object> p in parameters)
                {
                    command.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
                }
            }
            return command;
        }

        /// <summary>
        /// 検索SQLを実行し、全行を読み切って返します（列名は大文字小文字を区別せず、DBNull は null）。
        /// </summary>
        /// <param name="sql">SQL文</param>
        /// <param name="parameters">パラメータ</param>
        /// <returns>行のリスト</returns>
        internal List<Dictionary<string, object>> Select(string sql, IDictionary<string, object> parameters)
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            using (SqlCommand command = CreateCommand(sql, parameters))
            using (SqlDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    Dictionary<string, object> row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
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
            using (SqlCommand command = CreateCommand(sql, parameters))
            {
                return command.ExecuteNonQuery();
            }
        }

        #endregion
    }
}
