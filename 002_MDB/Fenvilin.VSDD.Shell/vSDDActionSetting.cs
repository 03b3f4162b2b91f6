/*
 * Action settings held as integer flags and loaded from or saved to an XML file through
 * vSDDSystem's helpers; SettingEnableControlProgram starts at 1 and the other flags start at 0.
 */
using System;

namespace Fenvilin.VSDD.Shell
{
    /// <summary>
    /// アクション設定(VSDDCommons\settings.config)
    /// </summary>
    [Serializable]
    public class vSDDActionSetting
    {
        #region プロパティ

        /// <summary>プログラムの有効制御(1:しない 2:する)</summary>
        public int SettingEnableControlProgram { get; set; } = 1;

        /// <summary>自クライアントでの変更を許可するか</summary>
        public int SettingEnableChangeOwnClient { get; set; }

        /// <summary>有効制御を単品入力項目のみに行うか(1:する)</summary>
        public int SettingEnableHideOnlyPart { get; set; }

        /// <summary>曲げ検索時にクエリを実行するか</summary>
        public int SettingDoQueryForBend { get; set; }

        #endregion

        #region 読込・保存

        /// <summary>
        /// 設定ファイルを読み込む。ファイルが無い場合は null を返す。
        /// </summary>
        /// <param name="path">設定ファイルのパス</param>
        public static vSDDActionSetting LoadSetting(string path)
        {
            // No defaults are applied here; a null from ReadXml reaches the caller unchanged.
            return vSDDSystem.ReadXml<vSDDActionSetting>(path);
        }

        /// <summary>
        /// 設定ファイルへ保存する。
        /// </summary>
        /// <param name="setting">アクション設定</param>
        /// <param name="path">設定ファイルのパス</param>
        public static void SaveSetting(vSDDActionSetting setting, string path)
        {
            // WriteXml takes the path first and the object second, the reverse of this method's
            // parameter order.
            vSDDSystem.WriteXml(path, setting);
        }

        #endregion
    }
}
