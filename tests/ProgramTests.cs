/*
 * Tests the program commands by first building real rows through the service. Programs.Add inserts
 * a process instance, a part processing row and a tool setup row in parent-to-child order. The
 * test methods then call status, disable, naming and setting commands and read the rows back with
 * Vsdd.Query, which returns each row as one comma-joined string. Each test makes its own part in a
 * freshly named root folder, so no test relies on rows left by another.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Shell.PISearchConditions;
using Xunit;

namespace Fenvilin.VSDD.Tests
{
    /// <summary>
    /// プログラム(ツールセットアップ)の登録とテスト間で共有する読み出し (サービスのコマンド操作経由)
    /// </summary>
    internal static class Programs
    {
        /// <summary>
        /// 工程・加工・ツールセットアップの行を DoUpdateInsertWCF で登録し、プログラムIDを返す。
        /// </summary>
        /// <param name="toolSetup">ツールセットアップに加える列の値</param>
        public static string Add(string componentId, string instanceName, string category, string machineName, string programName, bool currentInstance = true, Dictionary<string, object> toolSetup = null)
        {
            // A new GUID in "N" format is 32 hex characters, so each call writes its process rows
            // under a process ID no other call uses.
            string processId = Guid.NewGuid().ToString("N") + "i";
            // This one condition object grows as the method goes on. Each table's key is therefore
            // the previous key plus one more column: ComponentID/ProcessID, then SequenceID, then
            // NodeName.
            var keys = new PIAndCondition();
            keys.Conditions.Add(new PIComponentIDCondition { Value = componentId });
            keys.Conditions.Add(new PIProcessIDCondition { Value = processId });
            // The process instance goes in first because the service refuses part processing with
            // no parent process ("Parent data does not exist" in the test below).
            DoUpdateInsert("ProcessInstance", keys, new Dictionary<string, object> { { "ComponentID", componentId }, { "ProcessID", processId }, { "InstanceName", instanceName }, { "CurrentInstanceFlg", currentInstance ? "1" : "0" } });
            keys.Conditions.Add(new PISequenceIDCondition { Value = "000000000001" });
            DoUpdateInsert("PartProcessing", keys, new Dictionary<string, object> { { "ComponentID", componentId }, { "ProcessID", processId }, { "SequenceID", "000000000001" }, { "Category", category }, { "ProcessName", category }, { "MachineName", machineName }, { "AssySetupName", "" } });
            keys.Conditions.Add(new PINodeNameCondition { Value = "001" });
            // toolSetup is copied before the key columns are added. The initializer's Add throws
            // ArgumentException if the caller's dictionary already holds any of these six column
            // names.
            var values = new Dictionary<string, object>(toolSetup ?? new Dictionary<string, object>())
            {
                { "ComponentID", componentId }, { "ProcessID", processId }, { "SequenceID", "000000000001" }, { "NodeName", "001" }, { "ProgramName", programName }, { "LayoutName", "" }
            };
            object[] after;
            // The array overload is used because the seventh argument is an output. after holds
            // the arguments as they stand after the call, and slot 6 is read as the new program
            // ID.
            var result = (Dictionary<bool, int>)Vsdd.Call("DoUpdateInsertWCF", new object[] { "ToolSetup", keys, values, "test-pc", "tester", "Tests", null }, out after);
            // The result maps "inserted?" to a row count, so {true: 1} means exactly one row was
            // inserted. If nothing was inserted the indexer throws KeyNotFoundException.
            Assert.Equal(1, result[true]);
            return (string)after[6];
        }

        /// <summary>DoUpdateInsertWCF で1行を登録または更新し、{挿入したか: 行数} を返す。</summary>
        public static Dictionary<bool, int> DoUpdateInsert(string table, PISearchCondition keys, Dictionary<string, object> values)
        {
            // The key, values and client fields are passed without the output slot, so no program
            // ID comes back through this overload.
            return (Dictionary<bool, int>)Vsdd.Call("DoUpdateInsertWCF", table, keys, values, "test-pc", "tester", "Tests");
        }
    }

    /// <summary>
    /// J25 プログラム: 登録・ステータス・無効化・工程不可・名称・有効化設定 (サービスのコマンド操作経由)
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// The prefix ends in "WHERE " so callers append their own condition. Null columns come
        /// back as empty fields, e.g. "JOB01,001,," for a program with no status and no disabled
        /// flag.
        /// </summary>
        private const string ProgramColumns = "SELECT ProgramName, NodeName, ProgramStatus, ProgramDisabled FROM ToolSetup WHERE ";

        /// <summary>
        /// Each call gets a unique root folder from Vsdd.NewName, so the component path and ID
        /// never collide with other tests.
        /// </summary>
        private static string NewPart(string type, out string componentId)
        {
            string folder = Vsdd.NewName("prog");
            Vsdd.CreateFolder("", folder);
            string path = Vsdd.CreateComponent(folder, "p1", type);
            componentId = Vsdd.ComponentId(path);
            return path;
        }

        [Fact]
        public void ProgramIsRegisteredGivenStatusAndDisabled()
        {
            string cid;
            string path = NewPart("SEM", out cid);
            string programId = Programs.Add(cid, "INST", "Bending", "HG", "JOB01");

            Assert.True((bool)Vsdd.Call("SetProgramStatus", path, "INST", "", "Bending", "HG", "JOB01", 2));
            Vsdd.Call("UpdateProgramDisabledByKeys", path, null, "INST", "Bending", "HG", "JOB01", "", "", "0", true);

            // "JOB01,001,2,1" reads as name JOB01, node 001 set by Add, status 2 from
            // SetProgramStatus, and disabled 1 from the last argument true.
            Assert.Equal(new[] { "JOB01,001,2,1" }, Vsdd.Query(ProgramColumns + "ProgramID = @id", programId));
            Assert.True((bool)Vsdd.Call("IsExistDisableProgram", cid));
            var disabled = (List<IDictionary<string, string>>)Vsdd.Call("LoadDisabledPrograms");
            // The "Name" of a disabled program is the owning component's title "p1", not the
            // program name.
            Assert.Contains(disabled, p => p["ProgramID"] == programId && p["Name"] == "p1" && p["InstanceName"] == "INST" && p["MachineName"] == "HG");
        }

        [Fact]
        public void DoUpdateInsertUpdatesTheKeyedRowAndRefusesBadInput()
        {
            string cid;
            NewPart("SEM", out cid);
            string programId = Programs.Add(cid, "INST", "Bending", "HG", "JOB01");
            // The first row is split on commas to get the ProcessID and SequenceID that Add
            // generated, so the update below can carry the same key columns.
            string[] row = Vsdd.Query("SELECT ProcessID, SequenceID FROM ToolSetup WHERE ProgramID = @id", programId)[0].Split(',');
            var key = new PIAndCondition();
            key.Conditions.Add(new PIProgramIDCondition { Value = programId });

            // キーに合う行があれば更新 (挿入しない)
            var values = new Dictionary<string, object> { { "ComponentID", cid }, { "ProcessID", row[0] }, { "SequenceID", row[1] }, { "ProgramComment", "changed" } };
            // The key here is the ProgramID alone. A matching row exists, so the result is {false:
            // 1}, an update, and no second row appears.
            Assert.Equal(1, Programs.DoUpdateInsert("ToolSetup", key, values)[false]);
            Assert.Equal(new[] { "changed" }, Vsdd.Query("SELECT ProgramComment FROM ToolSetup WHERE ProgramID = @id", programId));

            // "Folders" is not accepted as a target table; the empty values never get used.
            Assert.Contains("Is not a valid table name", Assert.ThrowsAny<FaultException>(() => Programs.DoUpdateInsert("Folders", key, new Dictionary<string, object>())).Message);
            // UpdateTime given as a string is refused, so date columns need a DateTime value.
            Assert.Contains("Datetime type is required", Assert.ThrowsAny<FaultException>(() =>
                Programs.DoUpdateInsert("ToolSetup", key, new Dictionary<string, object> { { "ComponentID", cid }, { "UpdateTime", "2020/01/01" } })).Message);
            // 親の工程が無い加工は登録しない
            Assert.Contains("Parent data does not exist", Assert.ThrowsAny<FaultException>(() =>
                Programs.DoUpdateInsert("PartProcessing", key, new Dictionary<string, object> { { "ComponentID", cid }, { "ProcessID", "none" }, { "SequenceID", "1" } })).Message);
        }

        [Fact]
        public void SetProgramStatusAddsMissingJobProgramsAndChecksTheStatus()
        {
            string cid;
            string path = NewPart("SEM", out cid);
            Programs.Add(cid, "INST", "Bending", "HG", "JOB01");

            // 無いプログラムは JOBnn の番号をノード名として追加する
            Assert.True((bool)Vsdd.Call("SetProgramStatus", path, "INST", "", "Bending", "HG", "JOB07", 3));
            // JOB07 is missing, so it is added with node name "07", the digits after "JOB", and
            // status 3. JOB01 keeps node 001 and has no status yet.
            Assert.Equal(new[] { "JOB01,001,,", "JOB07,07,3," }, Vsdd.Query(ProgramColumns + "ComponentID = @id ORDER BY ProgramName", cid));

            // The call returns false rather than throwing: status 4 for JOB01 is refused.
            Assert.False((bool)Vsdd.Call("SetProgramStatus", path, "INST", "", "Bending", "HG", "JOB01", 4));
            // A path that names no component also gives false, not a fault.
            Assert.False((bool)Vsdd.Call("SetProgramStatus", path + "x", "INST", "", "Bending", "HG", "JOB01", 1));
            // Only the missing-program path needs the JOBnn form; "PRG1" is rejected with a fault.
            Assert.Contains("ProgramName is not 'JOBNN'", Assert.ThrowsAny<FaultException>(() => Vsdd.Call("SetProgramStatus", path, "INST", "", "Bending", "HG", "PRG1", 1)).Message);
            // 全引数版は elementPath を使う
            Assert.True((bool)Vsdd.Call("SetProgramStatus", "ignored", "INST", "", "Bending", "HG", "JOB01", 1, path));
            // The status of JOB01 is now 1, which shows the trailing elementPath was used and
            // "ignored" was not.
            Assert.Equal(new[] { "JOB01,001,1," }, Vsdd.Query(ProgramColumns + "ComponentID = @id AND NodeName = '001'", cid));
        }

        [Fact]
        public void DisablingByKeysAndByComponentFollowsTheRange()
        {
            string cid;
            string path = NewPart("SEM", out cid);
            string bend = Programs.Add(cid, "INST", "Bending", "HG", "B1");
            string weld = Programs.Add(cid, "INST", "Welding", "R1", "W1");
            // flags lists ProgramDisabled per program in name order (B1, then W1) and then the
            // component's DisableProcessing. For example, "1||1" means B1 disabled, W1 unset,
            // component disabled.
            Func<string> flags = () => string.Join("|", Vsdd.Query("SELECT ProgramDisabled FROM ToolSetup WHERE ComponentID = @id ORDER BY ProgramName", cid))
                + "|" + Vsdd.Query("SELECT DisableProcessing FROM Components WHERE ComponentID = @id", cid)[0];

            // Program B9 does not exist. With a null component ID the key cannot resolve to a
            // program ID, so the service faults.
            Assert.Contains("ID can not be specified from key", Assert.ThrowsAny<FaultException>(() =>
                Vsdd.Call("UpdateProgramDisabledByKeys", path, null, "INST", "Bending", "HG", "B9", "", "", "0", true)).Message);

            // 0: 部品だけ、1: 曲げ・ブランクのプログラムだけ、2: 両方
            Vsdd.Call("UpdateDisableProcessingByComponentId", new List<string> { cid }, 1, 0);
            Assert.Equal("||1", flags());
            // Only the first 32 characters of the ID are passed, yet B1 (Bending) becomes 1. W1
            // (Welding) stays empty because welding is outside range 1.
            Vsdd.Call("UpdateDisableProcessingByComponentId", new List<string> { cid.Substring(0, 32) }, 1, 1);
            Assert.Equal("1||1", flags());
            // An empty entry in the list does not stop the check from finding the disabled program
            // of cid.
            Assert.True((bool)Vsdd.Call("IsExistDisableProgram", new List<string> { "", cid }));
            Vsdd.Call("UpdateDisableProcessingByComponentId", new List<string> { cid }, 0, 2);
            // Range 2 with value 0 clears both B1 and the component. W1 was never set, so it stays
            // empty.
            Assert.Equal("0||0", flags());
            Assert.False((bool)Vsdd.Call("IsExistDisableProgram", cid));
            // A list holding only an empty ID finds nothing.
            Assert.False((bool)Vsdd.Call("IsExistDisableProgram", new List<string> { "" }));
            Assert.DoesNotContain((List<IDictionary<string, string>>)Vsdd.Call("LoadDisabledPrograms"), p => p["ProgramID"] == bend || p["ProgramID"] == weld);
        }

        [Fact]
        public void ProgramNamesFollowTheComponentNameOnlyForSdd()
        {
            string sem, sdd;
            NewPart("SEM", out sem);
            NewPart("SDD", out sdd);
            Programs.Add(sem, "INST", "Bending", "HG", "B1");
            Programs.Add(sdd, "INST", "Bending", "HG", "B1");

            // Both parts are titled "p1" and both programs are named "B1". Only the SDD row is
            // renamed to the title.
            Vsdd.Call("UpdateProgramNameFromComponentName", sem);
            Vsdd.Call("UpdateProgramNameFromComponentName", sdd);
            Assert.Equal(new[] { "B1" }, Vsdd.Query("SELECT ProgramName FROM ToolSetup WHERE ComponentID = @id", sem));
            Assert.Equal(new[] { "p1" }, Vsdd.Query("SELECT ProgramName FROM ToolSetup WHERE ComponentID = @id", sdd));
        }

        [Fact]
        public void EnablingControlProgramsClearsEveryDisabledFlag()
        {
            string cid;
            string path = NewPart("SEM", out cid);
            string programId = Programs.Add(cid, "INST", "Bending", "HG", "B1");
            // Here the component ID is given, so the program is looked up with it as well as the
            // keys.
            Vsdd.Call("UpdateProgramDisabledByKeys", path, cid, "INST", "Bending", "HG", "B1", "", "", "0", true);

            Assert.True((bool)Vsdd.Call("SaveSettingEnableControlProgram", 0));
            Assert.Equal(0, Vsdd.Call("LoadSettingEnableControlProgram"));
            // Saving setting 0 leaves the disabled flag of this program at 1.
            Assert.Equal(new[] { "1" }, Vsdd.Query("SELECT ProgramDisabled FROM ToolSetup WHERE ProgramID = @id", programId));
            Assert.True((bool)Vsdd.Call("SaveSettingEnableControlProgram", 1));
            Assert.Equal(1, Vsdd.Call("LoadSettingEnableControlProgram"));
            // Saving setting 1 resets this program's disabled flag to 0.
            Assert.Equal(new[] { "0" }, Vsdd.Query("SELECT ProgramDisabled FROM ToolSetup WHERE ProgramID = @id", programId));
        }
    }
}
