namespace Fenvilin.VSDD.CommandServer.Components.MDB
{
    /// <summary>
    /// プログラム（ツールセットアップ）の状態です。ToolSetup.ProgramStatus に数値で格納されます。
    /// 未設定（NULL）は 1（新規）として扱われます。
    /// </summary>
    public enum ProgramStatus
    {
        /// <summary>新規</summary>
        New = 1,
        /// <summary>修正</summary>
        Modify = 2,
        /// <summary>削除</summary>
        Deleted = 3,
        /// <summary>取消</summary>
        Cancel = 4,
    }
}
