/*
 * Tests the service's SEM model update-time commands through Vsdd.Call. Each test creates its own
 * SEM part, so it never reads times stored by another test. Model times are kept for two targets
 * in one row per part. Per-program times are set by SaveWeldProgramList and
 * ImportSemModelUpdateProgram. ProgramTimes decodes, formats and sorts the program times so they
 * can be compared with fixed string arrays.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Components.Setting;
using Xunit;

namespace Fenvilin.VSDD.Tests
{
    /// <summary>
    /// J30 SEMモデルの更新時刻: 展開・統合展開の時刻とプログラムごとの時刻 (サービスのコマンド操作経由)
    /// </summary>
    public class SemModelUpdateTimeTests
    {
        /// <summary>
        /// Creates a uniquely named root folder holding a SEM part "m1" and returns the part's
        /// component ID from LoadComponent. The part path goes back through out because the import
        /// test needs it to build ProgramKeys.
        /// </summary>
        private static string NewPart(out string path)
        {
            string folder = Vsdd.NewName("semtime");
            Vsdd.CreateFolder("", folder);
            path = Vsdd.CreateComponent(folder, "m1", "SEM");
            return Vsdd.ComponentId(path);
        }

        /// <summary>部品の全プログラムの (プログラム名, 更新時刻) を返す。</summary>
        private static List<string> ProgramTimes(string componentId)
        {
            var times = new List<string>();
            // The command returns one encoded string per program, and each is turned back into a
            // ProgramUpdateTime by WcfDecoode.
            foreach (string encoded in (List<string>)Vsdd.Call("LoadSemModelUpdateTimeAllPrograms", componentId))
            {
                ProgramUpdateTime time = ProgramUpdateTime.WcfDecoode(encoded);
                // Formatting to whole seconds without a zone suffix gives strings of the shape the
                // tests expect, for example "WJ1 2021-03-04 05:06:07" for a program saved with
                // "2021-03-04 05:06:07Z".
                times.Add(time.ProgramName + " " + time.UpdateTime.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            // Sorting by the leading program name keeps comparisons independent of the order the
            // service returns programs in.
            times.Sort();
            return times;
        }

        /// <summary>
        /// Builds one weld-program entry with fixed instance, process and machine keys.
        /// ProgramUpdatetime carries the program's time, and an empty value clears a stored time,
        /// as the later tests show.
        /// </summary>
        private static Dictionary<string, string> Weld(string programName, string updateTime)
        {
            return new Dictionary<string, string> { { "InstanceName", "W" }, { "ProcessName", "Weld" }, { "MachineName", "R1" }, { "ProgramName", programName }, { "ProgramUpdatetime", updateTime } };
        }

        [Fact]
        public void ModelAndProgramUpdateTimesAreStoredAndLoaded()
        {
            string path;
            string cid = NewPart(out path);
            // Target "0" sets the FlatLayout time and "1" sets the MergedUnfold time. The load
            // result lists both as label|time pairs in that order.
            Vsdd.Call("UpdateSemModelUpdateTime", cid, "0", "2020-01-02 03:04:05Z");
            Vsdd.Call("UpdateSemModelUpdateTime", cid, "1", "2020-02-03 04:05:06Z");
            Assert.Equal("FlatLayout|2020-01-02 03:04:05Z|MergedUnfold|2020-02-03 04:05:06Z", Vsdd.Call("LoadSemModelUpdateTime", cid));
            // 公開IDでも同じ部品の時刻を更新する
            Vsdd.Call("UpdateSemModelUpdateTime", Component.GetPublicId(cid), "0", "2020-03-04 05:06:07Z");
            Assert.Equal("FlatLayout|2020-03-04 05:06:07Z|MergedUnfold|2020-02-03 04:05:06Z", Vsdd.Call("LoadSemModelUpdateTime", cid));

            Vsdd.Call("SaveWeldProgramList", cid, new[] { Weld("WJ1", "2021-03-04 05:06:07Z") });
            Assert.Equal(new[] { "WJ1 2021-03-04 05:06:07" }, ProgramTimes(cid));
        }

        [Fact]
        public void ModelTimesStartEmptyAndOnlyKnownTargetsChange()
        {
            string path;
            string cid = NewPart(out path);
            // A part with no stored times still loads both labels, each followed by an empty time.
            Assert.Equal("FlatLayout||MergedUnfold|", Vsdd.Call("LoadSemModelUpdateTime", cid));
            Assert.Equal("", Vsdd.Call("LoadSemModelUpdateTime", "00000000000000000000000000000000"));

            // 時刻を省くと現在時刻、2回目は同じ行を更新する
            DateTime before = DateTime.Now.AddSeconds(-1);
            Vsdd.Call("UpdateSemModelUpdateTime", cid, "1");
            // After splitting on '|', index 3 is the MergedUnfold time.
            string merged = ((string)Vsdd.Call("LoadSemModelUpdateTime", cid)).Split('|')[3];
            // The stored time has whole seconds only, so before is taken one second back to keep
            // the truncated value inside the range.
            Assert.InRange(DateTime.ParseExact(merged, "yyyy-MM-dd HH:mm:ss'Z'", null), before, DateTime.Now);
            Vsdd.Call("UpdateSemModelUpdateTime", cid, "0", "2020-01-02 03:04:05Z");
            // Target "2" is neither known target, and the next assert shows that it changes
            // neither time.
            Vsdd.Call("UpdateSemModelUpdateTime", cid, "2", "2030-01-01 00:00:00Z");
            Assert.Equal("FlatLayout|2020-01-02 03:04:05Z|MergedUnfold|" + merged, Vsdd.Call("LoadSemModelUpdateTime", cid));
            // One row for the part shows that repeated updates rewrite the same row instead of
            // adding rows.
            Assert.Single(Vsdd.Query("SELECT ComponentID FROM SemModelUpdateTime WHERE ComponentID = @id", cid));

            // A time not in the expected dash-and-colon format ends in a FaultException.
            Assert.ThrowsAny<FaultException>(() => Vsdd.Call("UpdateSemModelUpdateTime", cid, "0", "2020/01/02"));
        }

        [Fact]
        public void ProgramTimesAreImportedReplacedAndCleared()
        {
            string path;
            string cid = NewPart(out path);
            // WJ2 is saved with an empty time, so only WJ1 appears in the program times.
            Vsdd.Call("SaveWeldProgramList", cid, new[] { Weld("WJ1", "2021-03-04 05:06:07Z"), Weld("WJ2", "") });
            Assert.Equal(new[] { "WJ1 2021-03-04 05:06:07" }, ProgramTimes(cid));

            // 取込みは部品設定のプログラムキーで時刻を置き換える
            var setting = new ComponentSetting();
            setting.Components.Add(new ComponentData { ComponentId = cid, Name = "m1" });
            // The import gives the time in slash format, and the service stores it so that it
            // loads back in the same dash format as the other times.
            setting.ProcessInfos.Add(new ProcessInformationData { Key = new ProgramKeys(path, cid, "W", "Weld", "R1", "WJ2", "", "", "0"), SemModelUpdateTime = "2022/05/06 07:08:09" });
            Vsdd.Call("ImportSemModelUpdateProgram", setting);
            Assert.Equal(new[] { "WJ1 2021-03-04 05:06:07", "WJ2 2022-05-06 07:08:09" }, ProgramTimes(cid));

            // 空の時刻はプログラムの時刻を消す
            Vsdd.Call("SaveWeldProgramList", cid, new[] { Weld("WJ1", "") });
            Assert.Equal(new[] { "WJ2 2022-05-06 07:08:09" }, ProgramTimes(cid));

            // With no component in the setting, the import finds no target and faults with "target
            // data not found".
            setting.Components.Clear();
            Assert.Contains("target data not found", Assert.ThrowsAny<FaultException>(() => Vsdd.Call("ImportSemModelUpdateProgram", setting)).Message);
        }
    }
}
