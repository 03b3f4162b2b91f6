namespace Fenvilin.VSDD.Components
{
    /// <summary>
    /// シートに配置された部品の状態です。
    /// </summary>
    public enum SheetPartsState
    {
        /// <summary>不明</summary>
        Unknown = 0,
        /// <summary>シートの部品表の情報</summary>
        Factsheet,
        /// <summary>部品が見つからない</summary>
        NotFound,
        /// <summary>展開データを持っていない</summary>
        DoHaveNot,
        /// <summary>データなし</summary>
        NoData,
        /// <summary>展開データが最新</summary>
        LatestVersion,
        /// <summary>展開データが最新版より前に作られている</summary>
        GeneratedBeforeLatestVer,
    }
}
