namespace Fenvilin.VSDD.CommandServer.Sdd.Common
{
    /// <summary>
    /// SDDのスケジュールの検索結果(スケジュールデータの運転結果の集計)
    /// 日時は yyyy-MM-dd HH:mm:ssZ 形式、値が無い場合は空文字です。
    /// </summary>
    public class ScheduleSrch : ScheduleCrt
    {
        /// <summary>運転条件(0:終了, 9:仕掛中, 99:未仕掛)</summary>
        public string OperationgCondition { get; set; }

        /// <summary>開始日時(データの最も早い開始日時)</summary>
        public string StartTime { get; set; }

        /// <summary>終了日時(データの最も遅い終了日時)</summary>
        public string EndTime { get; set; }

        /// <summary>先頭納期(データの最も早い納期)</summary>
        public string TopDeliveryDate { get; set; }
    }
}
