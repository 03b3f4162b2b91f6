namespace Fenvilin.VSDD.CommandServer.Sdd.Common
{
    /// <summary>
    /// SDDへのスケジュール登録エラー
    /// </summary>
    public class BendScheduleSvError
    {
        /// <summary>
        /// エラーコード
        /// </summary>
        public enum RegistError
        {
            /// <summary>登録できなかった</summary>
            CERR_REGIST = 1
        }

        /// <summary>パーツ名</summary>
        public string PartName { get; set; }

        /// <summary>機械名</summary>
        public string MachineName { get; set; }

        /// <summary>加工指示番号</summary>
        public string ProductNo { get; set; }

        /// <summary>エラーコード</summary>
        public RegistError ErrorCode { get; set; }
    }
}
