using System.Collections.Generic;

using static Fenvilin.VSDD.CommandServer.Components.MDB.Common.ComDisableProcessing;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Components;

using Fenvilin.VSDD.Shell.SearchCondition;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling
{
    /// <summary>
    /// DBアクセス用インターフェース： Schemaキャッシュ取得
    /// </summary>
    public interface IDbSearch : IDbHandling
    {
        /// <summary>
        /// //引数 IDlist からDBを参照し、Reader を返す
        /// </summary>
        /// <param name="idList"> ID のリストのwhereとして有効な文字列（）付き)</param>
        /// <param name="hasDocuments">マクロデータや関係紐付けのドキュメントをチェックする</param>
        /// <param name="hasPIMachineName">機械名を取得するか</param>
        /// <param name="whereString">検索条件の文字列</param>
        /// <param name="sorters">ソート条件</param>
        /// <returns>SelsaVik3のダイナミック属性検索結果、また、データが存在しない場合はnull</returns>
        VSDDDataReader ExtendSearch(
            string idList,
            bool hasDocuments,
            bool hasPIMachineName,
            string whereString,
            List<WcfSortOrder> sorters,
            DisableProcessingStatus disableProcessingStatus,
            DXDisplayTarget mode,
            List<string> componentPartsIDs);

        /// <summary>
        /// ツールセットアップシート一覧から拡張検索
        /// </summary>
        /// <param name="idList"> ID のリストのwhereとして有効な文字列（）付き)</param>
        /// <param name="hasDocuments">マクロデータや関係紐付けのドキュメントをチェックする</param>
        /// <param name="hasPIMachineName">機械名を取得するか</param>
        /// <param name="whereString">検索条件の文字列</param>
        /// <returns>SelsaVik3のダイナミック属性検索結果、また、データが存在しない場合はnull</returns>
        VSDDDataReader SheetSearch(
            string idList,
            bool hasDocuments,
            bool hasPIMachineName,
            string whereString,
            DisableProcessingStatus disableProcessingStatus,
            DXDisplayTarget mode);

        /// <summary>
        /// Schema検索の件数確認シーン
        /// </summary>
        VSDDDataReader ExtendSearchCount(
            string idList,
            bool hasDocuments,
            bool hasPIMachineName,
            string whereString
            );

        /// <summary>
        /// 引数 idList,extSearchWhere からDBを参照し、Reader を返す
        /// </summary>
        /// <returns>SelsaVik3のダイナミック属性検索結果、また、データが存在しない場合はnull</returns>
        VSDDDataReader ExtendSearch(
            Dictionary<string, object> folderIds,
            string whereString,
            List<WcfSortOrder> sorters,
            DisableProcessingStatus disableProcessingStatus,
            DXDisplayTarget mode,
            List<string> componentPartsIDs
        );
    }
}
