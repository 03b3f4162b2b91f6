using System.Collections.Generic;

using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling
{
    /// <summary>
    ///  DB 問い合わせテスト用インターフェース
    /// </summary>
    public interface IDbQueryForTest : IDbHandling
    {
        /// <summary>
        ///  引数 sql + parameters 指定のクエリにより Select する
        /// </summary>
        VSDDDataReader Select(string sql, Dictionary<string, object> parameters);
    }
}
