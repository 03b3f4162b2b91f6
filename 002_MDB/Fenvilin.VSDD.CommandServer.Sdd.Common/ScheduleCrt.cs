namespace Fenvilin.VSDD.CommandServer.Sdd.Common
{
    /// <summary>
    /// SDDのスケジュール(登録単位)
    /// </summary>
    public class ScheduleCrt
    {
        /// <summary>スケジュール名</summary>
        public string ScheduleName { get; set; }

        /// <summary>工程番号</summary>
        public string WorkCenterNo { get; set; }

        /// <summary>機械名</summary>
        public string MachineName { get; set; }
    }
}
