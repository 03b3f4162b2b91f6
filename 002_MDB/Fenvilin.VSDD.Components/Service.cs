namespace Fenvilin.VSDD.Components
{
    /// <summary>
    /// vSDD サービスの情報です。
    /// </summary>
    public static class Service
    {
        /// <summary>サービス名（フルパスのサービス部分に使う）</summary>
        public const string SERVICE_NAME = "vSDDService";
    }
}
