using System.Collections.Generic;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling
{
    /// <summary>
    /// Lookups come in two forms: GetTubeInfo takes a Hashtable key, while Select takes a single
    /// component ID. Delete accepts a whole list of IDs.
    /// </summary>
    public interface IDbTubeInfo : IDbHandling
    {
        /// <summary>
        /// Search the TubeInfo table by combinations id as condition.
        /// </summary>
        VSDDDataReader GetTubeInfo(System.Collections.Hashtable selKey);

        /// <summary>
        /// チューブ情報情報登録
        /// </summary>
        /// <param name="keys">キーからデータのマップ</param>
        /// <returns>登録したレコードのカウント</returns>
        int Insert(Dictionary<string, object> keys);

        /// <summary>
        /// チューブ情報情報削除
        /// </summary>
        /// <param name="componentIds">コンポーネントIDリスト</param>
        /// <returns>削除したレコードのカウント</returns>
        int Delete(List<string> componentIds);

        /// <summary>
        /// チューブ情報情報情報取得
        /// </summary>
        /// <param name="componentId">コンポーネントID</param>
        /// <returns>チューブ情報</returns>
        VSDDDataReader Select(string componentId);

        /// <summary>
        /// The source ID comes first and the destination ID second.
        /// </summary>
        int Copy(string orgComponentId, string newComponentId);
    }
}
