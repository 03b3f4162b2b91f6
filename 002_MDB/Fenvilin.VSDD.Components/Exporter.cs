namespace Fenvilin.VSDD.Components
{
    /// <summary>
    /// 部品エクスポートデータの書式です。
    /// </summary>
    public static class Exporter
    {
        /// <summary>エクスポートデータ（XML）に書く日時の書式</summary>
        public const string DATETIME_FORMAT = "yyyy/MM/dd HH:mm:ss";
    }
}
