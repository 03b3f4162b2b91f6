/*
 * Round-trips the display and action settings through the service's load and save commands. Each
 * 0/1 value is flipped with 1 - x, and the finally block restores the original values.
 */
using Fenvilin.VSDD.Shell;
using Xunit;

namespace Fenvilin.VSDD.Tests
{
    /// <summary>
    /// J39 表示・動作設定 (VSDDCommons の設定ファイル): 保存した値がサービスのコマンドで読み戻せる
    /// </summary>
    public class SettingsTests
    {
        [Fact]
        public void DisplayAndActionSettingsAreSavedAndLoaded()
        {
            // The original values are read before any change so that the finally block can put
            // them back.
            var before = (vSDDActionSetting)Vsdd.Call("LoadActionSetting");
            int singleLine = (int)Vsdd.Call("LoadDisplaySingleLineSetting"), withSdd = (int)Vsdd.Call("LoadDisplaySingleLineWithSDDSetting");
            int queryForBend = (int)Vsdd.Call("LoadSettingDoQueryForBend");
            try
            {
                // 1 - x flips the value, so a stored 0 is saved as 1 and a stored 1 as 0.
                Vsdd.Call("SaveDisplaySingleLineSetting", 1 - singleLine);
                Vsdd.Call("SaveDisplaySingleLineWithSDDSetting", 1 - withSdd);
                Assert.Equal(1 - singleLine, Vsdd.Call("LoadDisplaySingleLineSetting"));
                Assert.Equal(1 - withSdd, Vsdd.Call("LoadDisplaySingleLineWithSDDSetting"));

                // アクション設定の保存は曲げ検索のクエリ設定を変えず、曲げ検索の設定は別に保存される
                Assert.Equal(true, Vsdd.Call("SaveSettingDoQueryForBend", 1 - queryForBend));
                // changed carries the old bend-query value. The assert below shows that
                // SaveActionSetting keeps the flipped value saved just before it.
                var changed = new vSDDActionSetting { SettingEnableControlProgram = 2, SettingEnableChangeOwnClient = 1, SettingEnableHideOnlyPart = 1, SettingDoQueryForBend = queryForBend };
                Assert.Equal(true, Vsdd.Call("SaveActionSetting", changed));
                var loaded = (vSDDActionSetting)Vsdd.Call("LoadActionSetting");
                Assert.Equal(new[] { 2, 1, 1, 1 - queryForBend }, new[] { loaded.SettingEnableControlProgram, loaded.SettingEnableChangeOwnClient, loaded.SettingEnableHideOnlyPart, loaded.SettingDoQueryForBend });
                Assert.Equal(1 - queryForBend, Vsdd.Call("LoadSettingDoQueryForBend"));
            }
            finally
            {
                // Restores every original value even when an assert fails, because the settings
                // file is shared by all tests.
                Vsdd.Call("SaveDisplaySingleLineSetting", singleLine);
                Vsdd.Call("SaveDisplaySingleLineWithSDDSetting", withSdd);
                Vsdd.Call("SaveActionSetting", before);
                Vsdd.Call("SaveSettingDoQueryForBend", queryForBend);
            }
        }
    }
}
