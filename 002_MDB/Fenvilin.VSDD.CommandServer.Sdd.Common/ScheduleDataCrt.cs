using System;

namespace Fenvilin.VSDD.CommandServer.Sdd.Common
{
    /// <summary>
    /// SDDへ登録するスケジュールデータ
    /// </summary>
    public class ScheduleDataCrt
    {
        /// <summary>状態ビット：登録エラー(パーツがSDDに無い)</summary>
        public const uint StatusRegistError = 0x00000001;

        /// <summary>パーツ名</summary>
        public string PartName { get; set; }

        /// <summary>機械名</summary>
        public string MachineName { get; set; }

        /// <summary>レイアウト名</summary>
        public string LayoutName { get; set; }

        /// <summary>加工指示番号</summary>
        public string ProductNo { get; set; }

        /// <summary>納期</summary>
        public DateTime DeliveryDate { get; set; }

        /// <summary>生産数</summary>
        public int ProductQuantity { get; set; }

        /// <summary>登録の状態ビット(StatusRegistError)</summary>
        public uint Status { get; set; }
    }
}
