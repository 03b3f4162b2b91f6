namespace Fenvilin.VSDD.Commons
{
    /// <summary>
    /// サービス共通の定数。
    /// </summary>
    public static class Constants
    {
        /// <summary>SDD のサービス名 (フルパスのサービス名部分)</summary>
        public const string COMPONENT_SDD_SERVICE_NAME = "SDD";
    }
}
