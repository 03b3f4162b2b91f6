/*
 * Tests the weld program list commands Save, Change and Delete on a new SEM part. Results are read
 * back with a SQL join of ToolSetup, PartProcessing and ProcessInstance. Weld builds each
 * program's key dictionary and can add extra name/value pairs.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Xunit;

namespace Fenvilin.VSDD.Tests
{
    /// <summary>
    /// J26 溶接プログラム一覧: 登録・名称変更・削除 (サービスのコマンド操作経由)
    /// </summary>
    public class WeldProgramTests
    {
        /// <summary>
        /// Returns one line per tool setup with instance, category, machine, node, program and
        /// comment, ordered by program name so comparisons are stable. An empty last column means
        /// there is no comment.
        /// </summary>
        private const string Rows = "SELECT PI.InstanceName, PP.Category, PP.MachineName, TS.NodeName, TS.ProgramName, TS.ProgramComment FROM ToolSetup TS"
            + " JOIN PartProcessing PP ON PP.ComponentID = TS.ComponentID AND PP.ProcessID = TS.ProcessID AND PP.SequenceID = TS.SequenceID"
            + " JOIN ProcessInstance PI ON PI.ComponentID = PP.ComponentID AND PI.ProcessID = PP.ProcessID WHERE TS.ComponentID = @id ORDER BY TS.ProgramName";

        private static string NewPart()
        {
            string folder = Vsdd.NewName("weld");
            Vsdd.CreateFolder("", folder);
            return Vsdd.ComponentId(Vsdd.CreateComponent(folder, "w1", "SEM"));
        }

        /// <summary>溶接プログラム1件分のキー(と追加の値)</summary>
        private static Dictionary<string, string> Weld(string programName, params string[] extra)
        {
            var program = new Dictionary<string, string> { { "InstanceName", "W" }, { "ProcessName", "Weld" }, { "MachineName", "R1" }, { "ProgramName", programName } };
            // extra is read in pairs and must hold an even count. For example, ("SetupName", "S1")
            // sets program["SetupName"] to "S1".
            for (int i = 0; i < extra.Length; i += 2)
            {
                program[extra[i]] = extra[i + 1];
            }
            return program;
        }

        [Fact]
        public void WeldProgramsAreSavedRenamedAndDeleted()
        {
            string cid = NewPart();
            Assert.True((bool)Vsdd.Call("SaveWeldProgramList", cid, new[] { Weld("WJ1", "SetupName", "S1"), Weld("WJ2", "SetupName", "S2") }));
            // The SetupName given at save time shows up as the NodeName column.
            Assert.Equal(new[] { "W,Weld,R1,S1,WJ1,", "W,Weld,R1,S2,WJ2," }, Vsdd.Query(Rows, cid));

            // NewSetupName and NewProgramName rename the node and the program in one change.
            Assert.True((bool)Vsdd.Call("ChangeWeldProgramList", cid, new[] { Weld("WJ1", "NewSetupName", "S9", "NewProgramName", "WJ9") }));
            Assert.True((bool)Vsdd.Call("DeleteWeldProgramList", cid, new[] { Weld("WJ2") }));
            Assert.Equal(new[] { "W,Weld,R1,S9,WJ9," }, Vsdd.Query(Rows, cid));
        }

        [Fact]
        public void SavingKnownKeysUpdatesAndTheLastDeleteRemovesTheProcess()
        {
            string cid = NewPart();
            Vsdd.Call("SaveWeldProgramList", cid, new[] { Weld("WJ1", "SetupName", "S1") });
            // 同じキーは更新: 加工の区分は Welding になる
            Assert.True((bool)Vsdd.Call("SaveWeldProgramList", cid.Substring(0, 32), new[] { null, Weld("WJ1", "ProgramComment", "second") }));
            Assert.Equal(new[] { "W,Welding,R1,S1,WJ1,second" }, Vsdd.Query(Rows, cid));

            // 無いプログラムの削除は何もしない、最後のプログラムの削除で工程・加工も消える
            Assert.True((bool)Vsdd.Call("DeleteWeldProgramList", cid, new[] { Weld("WJX") }));
            // Deleting a program that does not exist leaves the one stored row in place.
            Assert.Single(Vsdd.Query(Rows, cid));
            Assert.True((bool)Vsdd.Call("DeleteWeldProgramList", cid, new[] { Weld("WJ1") }));
            // The UNION checks both tables at once, and both must be empty after the last program
            // is deleted.
            Assert.Empty(Vsdd.Query("SELECT ProcessID FROM ProcessInstance WHERE ComponentID = @id UNION SELECT ProcessID FROM PartProcessing WHERE ComponentID = @id", cid));
        }

        [Fact]
        public void UnknownPartsListsAndProgramsAreRefused()
        {
            string cid = NewPart();
            // Each of the three commands returns false instead of faulting for these inputs,
            // including a null program list.
            foreach (string command in new[] { "SaveWeldProgramList", "ChangeWeldProgramList", "DeleteWeldProgramList" })
            {
                Assert.False((bool)Vsdd.Call(command, "00000000000000000000000000000000", new[] { Weld("WJ1") }));
                Assert.False((bool)Vsdd.Call(command, cid, null));
            }
            // Renaming a program that is not stored faults with "Program not found".
            Assert.Contains("Program not found", Assert.ThrowsAny<FaultException>(() =>
                Vsdd.Call("ChangeWeldProgramList", cid, new[] { Weld("WJ1", "NewProgramName", "WJ2") })).Message);
            // 新しい名前が無ければ探さない
            Assert.True((bool)Vsdd.Call("ChangeWeldProgramList", cid, new[] { Weld("WJ1") }));
        }
    }
}
