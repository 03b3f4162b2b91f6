namespace Fenvilin.VSDD.CommandServer.Components.MDB.Common
{
    /// <summary>
    /// サービス全体で共有する静的な情報です。
    /// </summary>
    public static class vSDDStaticInfos
    {
        /// <summary>
        /// データベースサーバのタイプ。DBManager の生成時に設定されます。
        /// </summary>
        public static ComponentsConst.ServerType ServerType { get; set; }
    }
}
