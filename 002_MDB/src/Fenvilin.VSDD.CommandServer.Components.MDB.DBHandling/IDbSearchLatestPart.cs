using Fenvilin.VSDD.CommandServer.MDB.Accessor;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling
{
    /// <summary>
    /// DBアクセス用インターフェース： PartProcessサーチ
    /// </summary>
    public interface IDbSearchLatestPart : IDbHandling
    {

        /// <summary>
        /// 指定した時間までで最後に作成された接合した展開図を返す
        /// </summary>
        VSDDDataReader SelectLatestLastWriteTimeWithMergedUnfold(string name, string type, string baseComponentId, double second);

        /// <summary>
        /// 指定した時間までで最後に作成された展開図を返す
        /// </summary>
        VSDDDataReader SelectLatestLastWriteTime(string name, string type, string baseComponentId, double second);

        /// <summary>
        /// 指定したパートが接合したものか判断する
        /// </summary>
        VSDDDataReader IsExistPartWithMergedUnfold(string name, string type);

        /// <summary>
        /// 指定した部品名で最新作成された接合展開図情報を取得する
        /// </summary>
        /// <param name="name">部品名</param>
        VSDDDataReader SelectLatestMergedUnfold(string name);

        /// <summary>
        /// 指定した部品名で最新作成された接合展開図情報を取得する
        /// </summary>
        /// <param name="name">部品名</param>
        /// <param name="baseComponentId">参照するComponentId</param>
        /// <param name="second">経過時間（秒）</param>
        VSDDDataReader SelectLatestMergedUnfold(string name, string baseComponentId, double second);

        /// <summary>
        /// 指定した部品名の最新のパートでComponentIdが変わった通知があるかを探す
        /// </summary>
        VSDDDataReader SelectLatestUnfoldChange(string baseComponentId, string name, string type, double second);
    }
}
