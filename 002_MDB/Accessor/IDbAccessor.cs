using System.Collections.Generic;

namespace Fenvilin.VSDD.CommandServer.MDB.Accessor
{
    #region IDbAccessor

    /// <summary>
    /// データベースアクセサのインターフェース
    /// </summary>
    public interface IDbAccessor
    {
        /// <summary>
        /// データベースと接続し、トランザクションを開始します。
        /// </summary>
        void Connection();

        /// <summary>
        /// データベースから切断します。
        /// </summary>
        void DisConnection();

        /// <summary>
        /// 接続が開いているかどうかを返却します。
        /// </summary>
        /// <returns>接続の有無</returns>
        bool IsExists();

        /// <summary>
        /// トランザクションをコミットします。
        /// </summary>
        void Commit();

        /// <summary>
        /// トランザクションをロールバックします。
        /// </summary>
        void RollBack();

        /// <summary>
        /// パラメータ付きの検索SQLを実行します。
        /// </summary>
        /// <param name="sql">SQL文</param>
        /// <param name="parameters">パラメータ（キーは @name）</param>
        /// <returns>検索結果</returns>
        VSDDDataReader Select(string sql, Dictionary<string, object> parameters);
    }

    #endregion
}
