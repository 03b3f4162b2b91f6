/*
 * Tests the production list commands (bending data, simple data and blank programs) against parts
 * built in a fresh folder. Each command is filtered by a PISearchConditionRoot from
 * SearchData.Root. The commands return rows as a list of strings, which SearchData.Rows and Column
 * turn into named fields for the asserts. The same commands are also called through Vsdd.Stream to
 * check the streaming response.
 */
using System.Collections.Generic;
using System.Linq;
using Fenvilin.VSDD.Shell.PISearchConditions;
using Xunit;

namespace Fenvilin.VSDD.Tests
{
    /// <summary>
    /// J21 生産データ一覧: 曲げデータ一覧・ブランク (板取) プログラム・簡易データ一覧 (サービスのコマンド操作経由)
    /// </summary>
    public class ProductionListTests
    {
        /// <summary>
        /// Takes only the ProgramName column and sorts it, so the comparisons do not depend on the
        /// order of the rows.
        /// </summary>
        private static List<string> Names(string command, params object[] args)
        {
            return SearchData.Column((List<string>)Vsdd.Call(command, args), "ProgramName").OrderBy(name => name).ToList();
        }

        [Fact]
        public void BendingSimpleAndBlankListsGiveTheProgramsOfTheFolder()
        {
            string folder = SearchData.Folder();
            string blank = SearchData.Part(folder, "blank", "SEM", "DEFAULT", "Blanking", "EM2510", "PRG1");
            SearchData.Part(folder, "press", "SEM", "B1", "Bending", "HG1003", "BPRG");
            SearchData.Part(folder, "robot", "SEM", "", "Bending", "HG1003", "RPRG", "1", new Dictionary<string, string> { { "ProcessType", "RobotBending" } });
            // Registers a program document for the blank part's first program, because
            // GetBlankProgram lists only programs that have one.
            SearchData.ProgramDocument(SearchData.ProgramIds(blank)[0], "PRG1", "22000");
            PISearchConditionRoot root = SearchData.Root(folder);

            // Both the press program and the robot program are Bending processes, so both appear
            // here, while the Blanking program does not.
            var bending = SearchData.Rows((List<string>)Vsdd.Call("GetBendingDataList", false, root, false, 0));
            Assert.Equal(new[] { "BPRG", "RPRG" }, bending.Select(row => row["ProgramName"]).OrderBy(name => name));
            // FolderPath is a full path that ends in the Components folder followed by the test
            // folder, so the test checks only the ending.
            Assert.All(bending, row => Assert.EndsWith(@"\Components\" + folder, row["FolderPath"]));
            // The simple list contains every program in the folder, whatever its process.
            Assert.Equal(new[] { "BPRG", "PRG1", "RPRG" }, Names("GetSimpleDataList", root));
            var blankRow = Assert.Single(SearchData.Rows((List<string>)Vsdd.Call("GetBlankProgram", root, 0)));
            Assert.EndsWith(@"\Components\" + folder + @"\blank.SEM", blankRow["fullPath"]);
            // Passing true as a third argument returns a count instead of rows: here, the one
            // blank program.
            Assert.Equal(1, Vsdd.Call("GetBlankProgram", root, 0, true));

            // 一時 CSV (LargeData) に書き出すのは 100 万件を超えるときだけ: ストリーミングサービスの応答は空
            Assert.Empty(Vsdd.Stream("GetBendingDataList", false, root, false, 0));
            Assert.Empty(Vsdd.Stream("GetSimpleDataList", root));
        }

        [Fact]
        public void BlankProgramsNeedAProgramDocumentAndFollowTheAngleAndConditions()
        {
            string folder = SearchData.Folder();
            // PRG0 never gets a program document, so none of the GetBlankProgram calls below list
            // it.
            SearchData.Part(folder, "nodoc", "SEM", "DEFAULT", "Blanking", "EM2510", "PRG0");
            string angled = SearchData.Part(folder, "angled", "SEM", "DEFAULT", "Blanking", "EM2510", "PRG1",
                vals: new Dictionary<string, string> { { "AssignmentAngle", "90" } });
            string plain = SearchData.Part(folder, "plain", "SEM", "DEFAULT", "Blanking", "LC3015", "PRG2");
            string angledProgram = SearchData.ProgramIds(angled)[0];
            SearchData.ProgramDocument(angledProgram, "PRG1", "22000");
            SearchData.ProgramDocument(SearchData.ProgramIds(plain)[0], "PRG2", "21000");
            PISearchConditionRoot root = SearchData.Root(folder);

            // プログラム図書の無いプログラムは対象外。角度区分 1 は割付角度の無い (0 の) プログラムのみ
            Assert.Equal(new[] { "PRG1", "PRG2" }, Names("GetBlankProgram", root, 0));
            Assert.Equal(new[] { "PRG2" }, Names("GetBlankProgram", root, 1));
            // A machine-name condition with a trailing wildcard keeps only the program on LC3015.
            Assert.Equal(new[] { "PRG2" }, Names("GetBlankProgram", SearchData.Root(folder, new PIMachineNameCondition { Value = "LC*" }), 0));
            // A document-type condition that matches neither registered document (22000 and 21000)
            // gives a count of 0.
            Assert.Equal(0, Vsdd.Call("GetBlankProgram", SearchData.Root(folder, new PIProgramDocumentTypeCondition { Value = "23000" }), 0, true));
            // プログラムIDのみの条件
            Assert.Equal(new[] { "PRG1" }, Names("GetBlankProgram", SearchData.Root(folder, new PIProgramIDCondition { Value = angledProgram }), 0));
        }
    }
}
