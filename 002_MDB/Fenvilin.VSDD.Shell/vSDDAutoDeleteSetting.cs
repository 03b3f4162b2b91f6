using System;

namespace Fenvilin.VSDD.Shell
{
    /// <summary>
    /// ごみ箱の自動削除設定
    /// </summary>
    [Serializable]
    public class vSDDAutoDeleteSetting
    {
        /// <summary>自動削除を行うか</summary>
        public bool autoDeleteEnable { get; set; }

        /// <summary>ごみ箱に入ってから削除するまでの日数</summary>
        public int settingDeleteDays { get; set; }

        /// <summary>自動削除の実行時刻(HH:mm:ss)</summary>
        public string settingDeleteTime { get; set; } = "00:00:00";
    }
}
