/*
 * Keeps one ADO.NET connection and at most one transaction for each accessor instance, while
 * derived classes supply the concrete connection and the way parameters are bound. Callers first
 * run Connection (or ConnectionWithoutTransaction), then run Select, Insert, Update or Delete, and
 * finish with Commit or RollBack and then DisConnection. Every statement goes through
 * CreateCommand, so it joins whatever transaction is current at that moment. Select copies the
 * whole result into a VSDDDataReader before returning, which lets the provider reader close at
 * once. The connection object survives DisConnection and is reopened by the next Connection call.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Reflection;
using log4net;

namespace Fenvilin.VSDD.CommandServer.MDB.Accessor
{
    #region DbAccessorBase

    /// <summary>
    /// アクセサ共通処理
    /// 1アクセサにつき接続1本・トランザクション1本を持ち、全コマンドをそのトランザクション内で実行します。
    /// </summary>
    public abstract class DbAccessorBase : IDbAccessor
    {
        #region Member Variables

        /// <summary>
        /// ロガー
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 接続
        /// </summary>
        private DbConnection _connection;

        /// <summary>
        /// 実行中のトランザクション
        /// </summary>
        private DbTransaction _transaction;

        #endregion

        #region 派生クラスで実装

        /// <summary>
        /// 未接続の接続オブジェクトを生成します。
        /// </summary>
        /// <returns>接続オブジェクト</returns>
        protected abstract DbConnection CreateConnection();

        /// <summary>
        /// コマンドにパラメータを設定します。
        /// </summary>
        /// <param name="command">コマンド</param>
        /// <param name="parameters">パラメータ（名前は @name 形式）</param>
        protected abstract void BindParameters(DbCommand command, Dictionary<string, object> parameters);

        #endregion

        #region 接続・トランザクション

        /// <summary>
        /// データベースと接続し、トランザクションを開始します。
        /// 接続済みの場合は接続を再利用し、トランザクションが無い場合のみ開始します。
        /// </summary>
        public void Connection()
        {
            // The connection is opened first because BeginTransaction needs an open connection. A
            // second Connection call keeps the existing transaction, so nested callers share one
            // transaction until Commit or RollBack clears it.
            ConnectionWithoutTransaction();
            if (_transaction == null)
            {
                _transaction = _connection.BeginTransaction();
            }
        }

        /// <summary>
        /// トランザクションを開始せずにデータベースと接続します。
        /// </summary>
        public void ConnectionWithoutTransaction()
        {
            // The connection object is created only once, on first use. DisConnection does not
            // clear the field, so the same object is reused afterwards.
            if (_connection == null)
            {
                _connection = CreateConnection();
            }
            // The connection is reopened only when it is not already Open, for example when it is
            // Closed after DisConnection. An already open connection is left as it is.
            if (_connection.State != ConnectionState.Open)
            {
                _connection.Open();
            }
        }

        /// <summary>
        /// データベースから切断します。未確定のトランザクションはロールバックされます。
        /// </summary>
        public void DisConnection()
        {
            // The transaction is disposed and cleared before the connection closes, so that the
            // next Connection call begins a fresh transaction instead of reusing a finished one.
            if (_transaction != null)
            {
                _transaction.Dispose();
                _transaction = null;
            }
            if (_connection != null)
            {
                // The connection is closed but not disposed, which keeps the object available for
                // ConnectionWithoutTransaction to open again.
                _connection.Close();
            }
        }

        /// <summary>
        /// 接続が開いているかどうかを返却します。
        /// </summary>
        /// <returns>接続の有無</returns>
        public bool IsExists()
        {
            // Returns false before the first connection and after DisConnection, because Close
            // leaves the state as Closed.
            return _connection != null && _connection.State == ConnectionState.Open;
        }

        /// <summary>
        /// トランザクションをコミットします。以降のコマンドは Connection() までトランザクション外で実行されます。
        /// </summary>
        public void Commit()
        {
            // Calling Commit with no transaction does nothing, so calling it twice in a row is
            // harmless.
            if (_transaction == null) return;
            try
            {
                _transaction.Commit();
            }
            finally
            {
                // The finally block clears the field even when Commit throws, so the accessor
                // never keeps a failed transaction. Commands issued after this run with a null
                // Transaction until Connection is called again.
                _transaction.Dispose();
                _transaction = null;
            }
        }

        /// <summary>
        /// トランザクションをロールバックします。
        /// サーバー側で既に終了したトランザクション（デッドロック等）はロールバックしません。
        /// </summary>
        public void RollBack()
        {
            if (_transaction == null) return;
            try
            {
                // A transaction whose Connection is null can no longer be used, so Rollback is
                // skipped and the transaction is only disposed.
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

        #endregion

        #region SQL実行

        /// <summary>
        /// 検索SQLを実行します。
        /// </summary>
        /// <param name="sql">SQL文</param>
        /// <returns>検索結果</returns>
        public VSDDDataReader Select(string sql) { return Select(sql, null); }

        /// <summary>
        /// パラメータ付きの検索SQLを実行します。
        /// 結果は読み切って返すため、読み込み中も同じ接続で別のSQLを実行できます。
        /// </summary>
        /// <param name="sql">SQL文</param>
        /// <param name="parameters">パラメータ（キーは @name）</param>
        /// <returns>検索結果</returns>
        public VSDDDataReader Select(string sql, Dictionary<string, object> parameters)
        {
            // Both the command and the provider reader are disposed when the method returns. This
            // works because the VSDDDataReader constructor has already read every row.
            using (DbCommand command = CreateCommand(sql, parameters))
            using (DbDataReader reader = command.ExecuteReader())
            {
                return new VSDDDataReader(reader);
            }
        }

        /// <summary>
        /// 登録SQLを実行します。
        /// </summary>
        /// <param name="sql">SQL文</param>
        /// <returns>影響を受けた行数</returns>
        public int Insert(string sql) { return execute(sql, null); }

        /// <summary>
        /// パラメータ付きの登録SQLを実行します。
        /// </summary>
        /// <param name="sql">SQL文</param>
        /// <param name="parameters">パラメータ（キーは @name）</param>
        /// <returns>影響を受けた行数</returns>
        public int Insert(string sql, Dictionary<string, object> parameters) { return execute(sql, parameters); }

        /// <summary>
        /// 更新SQLを実行します。
        /// </summary>
        /// <param name="sql">SQL文</param>
        /// <returns>影響を受けた行数</returns>
        public int Update(string sql) { return execute(sql, null); }

        /// <summary>
        /// パラメータ付きの更新SQLを実行します。
        /// </summary>
        /// <param name="sql">SQL文</param>
        /// <param name="parameters">パラメータ（キーは @name）</param>
        /// <returns>影響を受けた行数</returns>
        public int Update(string sql, Dictionary<string, object> parameters) { return execute(sql, parameters); }

        /// <summary>
        /// 削除SQLを実行します。
        /// </summary>
        /// <param name="sql">SQL文</param>
        /// <returns>影響を受けた行数</returns>
        public int Delete(string sql) { return execute(sql, null); }

        #endregion

        #region プライベートメソッド

        /// <summary>
        /// 更新系SQLを実行します。
        /// </summary>
        private int execute(string sql, Dictionary<string, object> parameters)
        {
            // Returns the affected-row count from ExecuteNonQuery, and the command is disposed
            // right after it runs.
            using (DbCommand command = CreateCommand(sql, parameters))
            {
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 現在のトランザクションに属するコマンドを生成します。
        /// </summary>
        protected DbCommand CreateCommand(string sql, Dictionary<string, object> parameters)
        {
            log.Debug(sql);
            // Either Connection or ConnectionWithoutTransaction must have run before this point,
            // because _connection is used here without a null check.
            DbCommand command = _connection.CreateCommand();
            // Each command is attached to the current transaction. When no transaction exists, for
            // example after Commit, this is null and the command runs outside any transaction.
            command.Transaction = _transaction;
            command.CommandText = sql;
            // When no dictionary is given, binding is skipped and the SQL text runs exactly as
            // written.
            if (parameters != null)
            {
                BindParameters(command, parameters);
            }
            return command;
        }

        #endregion
    }

    #endregion
}
