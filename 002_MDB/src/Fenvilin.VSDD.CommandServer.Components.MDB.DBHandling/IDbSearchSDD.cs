using System.Collections;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling
{
    /// <summary>
    /// DBアクセス用インターフェース： SDDからのサーチ
    /// </summary>
    public interface IDbSearchSdd : IDbHandling
    {
        /// <summary>
        /// パート名、メーカ名、製品番号より、sdd_sekkeidataからComponentIdを取得する
        /// </summary>
        void GetComponentIdFromSDD(Hashtable selectKeys, ref string componentId);

        /// <summary>
        /// パート名、メーカ名、製品番号より、sdd_sekkeidataからComponentIdを取得する
        /// </summary>
        void GetComponentIdFromSDDBEND(Hashtable selectKeys, ref string componentId);

        /// <summary>
        /// パート名、工程名より、プログラム情報を取得する
        /// </summary>
        void GetProgramInfo(Hashtable selectKeys, ref string processId,
            ref string sequenceId, ref string programId, ref string nodeName);
    }
}
