/*
 * Registers a linked server on the SQL Server reached through the accessor. Add first calls
 * Remove, so any existing entry with the same name is dropped. It then runs sp_addlinkedserver,
 * two sp_addlinkedsrvlogin mappings and sp_serveroption, each as its own Update call. Every value
 * enters the SQL text through String.Format, after EscapeLiteral has doubled its single quotes.
 */
using log4net;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using System;
using System.Reflection;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling
{
    /// <summary>
    /// リンクサーバーのハンドリングクラス
    /// </summary>
    internal class SqlServerLinkServer
    {
        #region メンバ
        /// <summary>
        /// ロガー
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Every statement runs through this accessor. The Accessor setter casts, so assigning an
        /// IDbAccessor that is not a SqlServerAccessor throws InvalidCastException.
        /// </summary>
        private SqlServerAccessor _accessor;
        #endregion

        #region プロパティ

        /// <summary>
        /// アクセッサのプロパティ
        /// </summary>
        public IDbAccessor Accessor
        {
            get
            {
                return this._accessor;
            }
            set
            {
                this._accessor = (SqlServerAccessor)value;
            }
        }
        #endregion

        #region パブリックメソッド
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="acces">SQLサーバーアクセスクラス</param>
        public SqlServerLinkServer(SqlServerAccessor acces)
        {
            _accessor = acces;
        }

        #region 登録・削除

        /// <summary>
        /// 登録処理
        /// </summary>
        /// <param name="sddServerNamem">SQLサーバ名</param>
        /// <param name="sddSqlUserPassword">パスワード</param>
        internal void Add(string sddServerNamem, string sddSqlUserPassword)
        {
            // sp_addlinkedserver fails when the name is already registered, so dropping the entry
            // first lets Add be called again for the same server.
            Remove(sddServerNamem);

            #region サーバの登録
            string sql =
                "\r\n" +
                "EXEC master..sp_addlinkedserver @server = '{0}', @srvproduct= 'SQL Server'\r\n";
            sql = String.Format(sql, EscapeLiteral(sddServerNamem));
            _accessor.Update(sql);

            #endregion

            #region ログインユーザの登録

            // Maps the local login sa to the remote user SQLUSR with the given password. @useself
            // FALSE makes the link use these credentials instead of the caller's own.
            sql =

                "\r\n" +
                "EXEC master..sp_addlinkedsrvlogin \r\n"+
                "       @rmtsrvname = '{0}',@useself = 'FALSE',\r\n"+
                "       @locallogin = 'sa',@rmtuser = 'SQLUSR',@rmtpassword = '{1}'\r\n";
                sql = String.Format(sql, EscapeLiteral(sddServerNamem), EscapeLiteral(sddSqlUserPassword));
                _accessor.Update(sql);
             
            // A second mapping, for the local login SQLUSR, to the same remote user and password.
            sql =

                     "\r\n" +
                     "EXEC master..sp_addlinkedsrvlogin \r\n" +
                     "       @rmtsrvname = '{0}',@useself = 'FALSE',\r\n" +
                     "       @locallogin = 'SQLUSR',@rmtuser = 'SQLUSR',@rmtpassword = '{1}'\r\n";
                     sql = String.Format(sql, EscapeLiteral(sddServerNamem), EscapeLiteral(sddSqlUserPassword));
                     _accessor.Update(sql);


            // With use remote collation set to false, character comparisons against the linked
            // server use the local server's collation.
            sql =
              "\r\n" +
              "EXEC master..sp_serveroption '{0}', 'use remote collation','false'\r\n";
            sql = String.Format(sql, EscapeLiteral(sddServerNamem));
            _accessor.Update(sql);
            #endregion
         
    }

        /// <summary>
        /// 削除処理
        /// </summary>
        /// <param name="sddServerNamem">SQLサーバ名</param>
        /// <exception cref="DbException">データベースエラー</exception>
        internal void Remove(string sddServerNamem)
        {
           
            // The exists check makes Remove do nothing for a name that is not registered.
            // droplogins also deletes the login mappings, and sp_dropserver fails while such
            // mappings remain.
            string sql = 
            "\r\n" +
            "if exists ( SELECT * FROM master.sys.servers WHERE name = '{0}' )\r\n"+
            "    EXEC sp_dropserver '{0}','droplogins'\r\n";
            sql = String.Format(sql, EscapeLiteral(sddServerNamem));
            _accessor.Update(sql);
        }
        #endregion
        #endregion

        /// <summary>
        /// SQLの文字列リテラル用に単一引用符をエスケープします。
        /// </summary>
        /// <param name="value">値</param>
        /// <returns>エスケープ後の値</returns>
        private static string EscapeLiteral(string value)
        {
            // Doubling quotes keeps the value inside the quoted literal, so a'b becomes a''b. A
            // null passes through unchanged, and String.Format renders it as an empty string.
            return value == null ? value : value.Replace("'", "''");
        }
    }
}
