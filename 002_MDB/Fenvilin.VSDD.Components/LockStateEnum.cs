namespace Fenvilin.VSDD.Components
{
    /// <summary>
    /// ロック状態の取得結果です（FuncLoadLockStatus.LoadLockStatus の戻り値と同じ値）。
    /// </summary>
    public enum LockStateEnum
    {
        /// <summary>自分のみがロックしている</summary>
        LockHaveLock = 0,
        /// <summary>他者のみがロックしている</summary>
        LockOthersLocked = 2,
        /// <summary>ロックされていない</summary>
        LockOk = 3,
        /// <summary>自分と他者がロックしている（共有ロック）</summary>
        LockSharedLocked = 4,
    }
}
