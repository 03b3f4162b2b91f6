namespace Fenvilin.VSDD.Components
{
    /// <summary>
    /// フォルダツリーのチェックアウト（ロック）状態です。
    /// </summary>
    public enum CheckOutStatus
    {
        /// <summary>他者がチェックアウト（ロック）している</summary>
        AnotherCheckOut = 2,
    }
}
