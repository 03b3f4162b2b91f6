namespace Fenvilin.VSDD.Shell.SearchCondition
{
    /// <summary>
    /// 並び順です。版ごとに異なる名前が付いているため、各名前を別名として定義します。
    /// </summary>
    public enum SortOrder
    {
        /// <summary>昇順</summary>
        Ascending = 0,
        /// <summary><see cref="Ascending"/> の別名</summary>
        ASC = Ascending,
        /// <summary>降順</summary>
        Descending = 1,
        /// <summary><see cref="Descending"/> の別名</summary>
        DESC = Descending,
    }
}
