namespace Fenvilin.VSDD.Components
{
    /// <summary>
    /// 同一フォルダへの一括移動処理の状態です。
    /// </summary>
    public enum BulkMov2SameFoldereStatus
    {
        /// <summary>初期状態（処理なし）</summary>
        Init = 0,
        /// <summary>実行中</summary>
        Running,
        /// <summary>キャンセルされた</summary>
        Canceled,
        /// <summary>完了</summary>
        Finished,
        /// <summary>失敗</summary>
        Failed,
    }
}
