/*
 * Gives test code a general query entry point that accepts only SELECT statements and runs them
 * through the same SqlServerAccessor as production code. Whatever the accessor returns is passed
 * straight back.
 */
using System;
using System.Collections.Generic;

using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling
{
    /// <summary>
    /// テスト専用DBアクセス
    /// </summary>
    class SqlServerQueryForTest : IDbQueryForTest
    {
        /// <summary>
        /// ロガー
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// アクセサオブジェクト
        /// </summary>
        private SqlServerAccessor _accessor = null;

        #region IDbHandlingの実装

        /// <summary>
        /// アクセサオブジェクトアクセサ
        /// </summary>
        public IDbAccessor Accessor
        {
            get { return _accessor; }
            // This casts to SqlServerAccessor, so any other IDbAccessor implementation throws
            // InvalidCastException.
            set { _accessor = (SqlServerAccessor)value; }
        }
        #endregion

        /// <summary>
        /// コンストラクター
        /// </summary>
        /// <param name="access">ＤＢアクセス</param>
        public SqlServerQueryForTest(SqlServerAccessor access)
        {
            _accessor = access;
        }

        /// <summary>
        /// 汎用問い合わせ
        /// </summary>
        /// <param name="sql">sql文</param>
        /// <param name="parameters">クエリパラメータ</param>
        /// <returns>クエリの結果を含むVSDDDataReader</returns>
        public VSDDDataReader Select(string sql, Dictionary<string, object> parameters)
        {
            if (sql == null)
            {
                throw new ArgumentNullException("sql");
            }
            // The check tests only the first characters, without trimming or parsing, so a
            // statement with leading whitespace or a comment is rejected.
            if (!sql.StartsWith("SELECT", StringComparison.CurrentCultureIgnoreCase))
            {
                throw new ArgumentException("This Method is SELECT query Only.");
            }
            // This goes through the Accessor property, which returns the same _accessor field.
            return Accessor.Select(sql, parameters);
        }
    }
}
