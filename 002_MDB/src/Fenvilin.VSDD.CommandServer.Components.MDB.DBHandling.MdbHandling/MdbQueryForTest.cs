/*
 * Lets test code run SQL through an MdbAccessor, accepting only statements whose text begins with
 * SELECT and rejecting everything else before execution.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;

using Fenvilin.VSDD.CommandServer.MDB.Accessor;


namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.MdbHandling
{
    /// <summary>
    /// テスト用のクエリーを扱います。
    /// テスト用のクエリは、メインのプログラムの流れに支障がないように
    /// 安全性が保証されたSQL文だけを出力します。
    /// </summary>
    class MdbQueryForTest : IDbQueryForTest
    {
        private static readonly ILog logger
            = LogManager.GetLogger(MethodBase
                                   .GetCurrentMethod().DeclaringType);

        private MdbAccessor _accessor = null;

        /// <summary>
        /// データベースアクセス情報を保持するアクセッサクラスの元
        /// </summary>
        public IDbAccessor Accessor
        {
            get { return this._accessor; }
            // The setter casts, so assigning an IDbAccessor of any other type throws
            // InvalidCastException.
            set { this._accessor = (MdbAccessor)value; }
        }


        /// <summary>
        /// こんすとらくた
        /// </summary>
        /// <param name="access">アクセッサ（この型かぶってます）</param>
        public MdbQueryForTest(MdbAccessor access)
        {
            this._accessor = access;
        }

        /// <summary>
        /// 指定されたSQL文を実行して、VSDDDataReaderを返します。
        /// </summary>
        /// <param name="sql">SQL文（安全性は確保されている前提）</param>
        /// <param name="parameters">SQLのパラメータ</param>
        /// <returns>結果</returns>
        public VSDDDataReader Select(string sql, Dictionary<string, object> parameters)
        {
            if (sql == null)
            {
                throw new ArgumentNullException("sql");
            }
            // The check is a case-insensitive prefix test, so text that has leading whitespace or
            // a comment before SELECT, such as "\nSELECT ...", is rejected.
            if (!sql.StartsWith("SELECT", StringComparison.CurrentCultureIgnoreCase))
            {
                // Delete文などを実行しないよう、SELECT文だけを受け付ける。
                throw new ArgumentException("This Method is SELECT query Only.");
            }

            // The call goes through the Accessor property, which returns the same _accessor field.
            return this.Accessor.Select(sql, parameters);
        }
    }
}
