namespace Fenvilin.VSDD.CommandServer.Sdd.Common
{
    /// <summary>
    /// SDDのスケジュールデータの検索結果(パーツ・曲げ実行データの情報を含む)
    /// 日時は yyyy-MM-dd HH:mm:ssZ 形式、値が無い場合は空文字です。
    /// </summary>
    public class ScheduleDataSrch : ScheduleCrt
    {
        /// <summary>加工順(SDD)</summary>
        public string DataOrderNo { get; set; }

        /// <summary>運転条件(0:終了, 9:仕掛中, 空文字:未仕掛)</summary>
        public string DataOperationgCondition { get; set; }

        /// <summary>納期</summary>
        public string DataDeliveryDate { get; set; }

        /// <summary>生産数</summary>
        public string DataProductQuantity { get; set; }

        /// <summary>開始日時</summary>
        public string DataStartTime { get; set; }

        /// <summary>終了日時</summary>
        public string DataEndTime { get; set; }

        /// <summary>良品数</summary>
        public string DataNonDefectiveQuantity { get; set; }

        /// <summary>不良数</summary>
        public string DataDefectiveQuantity { get; set; }

        /// <summary>段取り時間</summary>
        public string DataScheduleTime { get; set; }

        /// <summary>パーツコメント</summary>
        public string Comment { get; set; }

        /// <summary>パーツ材質</summary>
        public string PartMaterialName { get; set; }

        /// <summary>実行データの材質</summary>
        public string ProgramMaterialName { get; set; }

        /// <summary>板厚</summary>
        public string Thickness { get; set; }

        /// <summary>素材</summary>
        public string Material { get; set; }

        /// <summary>パンチ名</summary>
        public string PunchNo { get; set; }

        /// <summary>ダイ名</summary>
        public string DaiNo { get; set; }

        /// <summary>架台幅X(mm)</summary>
        public string DevX { get; set; }

        /// <summary>架台幅Y(mm)</summary>
        public string DevY { get; set; }

        /// <summary>実行データ名</summary>
        public string ProgramName { get; set; }

        /// <summary>実行データの最終更新日時</summary>
        public string LastWriteTimeProgram { get; set; }

        /// <summary>パーツの最終更新日時</summary>
        public string LastWriteTimePart { get; set; }
    }
}
