namespace Fenvilin.VSDD.Components.Importer
{
    /// <summary>
    /// インポートの操作種類です。
    /// </summary>
    public enum Operation
    {
        /// <summary>取込（エクスポートデータの取り込み）</summary>
        Import = 0,
        /// <summary>他のサーバからの複写</summary>
        Copy,
        /// <summary>他のサーバからの移動</summary>
        Move,
        /// <summary>既存部品への上書き取込</summary>
        OVERWRITE,
        /// <summary>リビジョン連番での取込（親フォルダの相対パスを使わない）</summary>
        IMPORT_REVISIONSERIAL,
        /// <summary>移行時に機械情報を保持する取込</summary>
        IMPORT_KEEPMACHINEATMIGRATE,
    }
}
