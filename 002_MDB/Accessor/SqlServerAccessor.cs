/*
 * Connects to SQL Server through SqlClient, in one of two ways. The first uses SQL authentication
 * against a given server and database. The second uses Windows authentication against master on a
 * server whose name is read from the registry. Parameters are bound by name.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using Microsoft.Win32;

namespace Fenvilin.VSDD.CommandServer.MDB.Accessor
{
    #region SqlServerAccessor

    /// <summary>
    /// SQLサーバーアクセサ
    /// SQL中のパラメータは @name 形式です。エラーは SqlException のまま呼び出し元へ送出します。
    /// </summary>
    public class SqlServerAccessor : DbAccessorBase
    {
        #region Member Variables

        /// <summary>
        /// サービス設定のレジストリキー
        /// </summary>
        private const string ServiceRegistryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\FENVILIN\VSDD Service";

        /// <summary>
        /// 接続文字列
        /// </summary>
        private readonly string _connectionString;

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="server">SQLサーバー名（例: 127.0.0.1,1433）</param>
        /// <param name="database">データベース名</param>
        /// <param name="user">ユーザーID</param>
        /// <param name="password">パスワード</param>
        public SqlServerAccessor(string server, string database, string user, string password)
        {
            // SqlConnectionStringBuilder quotes and escapes each value, so special characters in
            // the password or server name do not break the connection string.
            _connectionString = new SqlConnectionStringBuilder
            {
                DataSource = server,
                InitialCatalog = database,
                UserID = user,
                Password = password,
                // トランザクションはアクセッサ自身が持つため、環境トランザクションには参加しない
                Enlist = false
            }.ConnectionString;
        }

        /// <summary>
        /// コンストラクタ
        /// レジストリに登録されたSQLサーバーの master へ、Windows認証で接続します（リンクサーバーの管理用）。
        /// </summary>
        public SqlServerAccessor()
        {
            // When the registry value is absent, the default empty string becomes the DataSource.
            // The cast to string assumes the stored value is a string.
            _connectionString = new SqlConnectionStringBuilder
            {
                DataSource = (string)Registry.GetValue(ServiceRegistryKey, "SqlServerName", string.Empty),
                InitialCatalog = "master",
                IntegratedSecurity = true
            }.ConnectionString;
        }

        #endregion

        #region DbAccessorBase の実装

        /// <summary>
        /// SQLサーバーの接続を生成します。
        /// </summary>
        /// <returns>接続</returns>
        protected override DbConnection CreateConnection()
        {
            // Each call returns a new unopened SqlConnection. The base class calls it only once
            // per accessor.
            return new SqlConnection(_connectionString);
        }

        /// <summary>
        /// @name 形式のパラメータを設定します。NULL は DBNull として渡します。
        /// </summary>
        /// <param name="command">コマンド</param>
        /// <param name="parameters">パラメータ</param>
        protected override void BindParameters(DbCommand command, Dictionary<string, object> parameters)
        {
            // Each dictionary key is used unchanged as the parameter name, so it must match the
            // @name written in the SQL.
            foreach (KeyValuePair<string, object> p in parameters)
            {
                // A null value is replaced with DBNull.Value. Without this, a parameter whose
                // value is null would not be sent to the server.
                command.Parameters.Add(new SqlParameter(p.Key, p.Value ?? DBNull.Value));
            }
        }

        #endregion
    }

    #endregion
}
