namespace Fenvilin.VSDD.Components
{
    /// <summary>
    /// フォルダツリーのロック状態（LoadLockStatusInFolderTree の戻り値）を表す定数です。
    /// 戻り値が int のため、int と直接比較できる定数として定義します。
    /// </summary>
    public static class ComponentLockStatus
    {
        /// <summary>自分のみがロックしている（ロック解除可能）</summary>
        public const int Unlock = 0;
        /// <summary>他者がロックしている</summary>
        public const int LockedByAnother = 2;
        /// <summary>他者がロックしている（自分以外のロックを検出）</summary>
        public const int UnknownError = LockedByAnother;
        /// <summary>ロックされていない</summary>
        public const int LockParentAndChild = 3;
    }
}
