namespace Fenvilin.VSDD.Components
{
    /// <summary>
    /// スケジュール状態更新の始め／終わりの区別です（0:始め 1:終わり）。
    /// </summary>
    public enum start_end
    {
        /// <summary>始め</summary>
        start_end_start = 0,
        /// <summary>終わり</summary>
        start_end_end = 1,
    }
}
