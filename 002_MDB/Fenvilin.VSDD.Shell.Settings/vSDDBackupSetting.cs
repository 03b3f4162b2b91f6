using System;

namespace Fenvilin.VSDD.Shell.Settings
{
    /// <summary>
    /// バックアップ設定(クライアントで編集し、SystemConfigファイルに保存される)
    /// </summary>
    [Serializable]
    public class vSDDBackupSetting
    {
        /// <summary>定期バックアップを行うか</summary>
        public bool BackupEnable { get; set; }

        /// <summary>バックアップ先フォルダ</summary>
        public string BackupPath { get; set; }

        /// <summary>保持する世代数</summary>
        public int Generations { get; set; }

        /// <summary>実行間隔(日)</summary>
        public int IntervalDays { get; set; }

        /// <summary>次回実行日時</summary>
        public DateTime NextBackupTime { get; set; }
    }
}
