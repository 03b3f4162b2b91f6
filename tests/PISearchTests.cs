/*
 * Searches processing information (programs of process instances) with PI conditions and checks
 * the CSV results the service returns. SearchData builds the test data: a folder, a component with
 * one program added by doUpdateToolSetupAdditionals, documents, and a condition root scoped to a
 * folder. Rows turns a result into dictionaries keyed by column name, using the first line as the
 * header, and Column picks one column out of it. Each test makes its own folder and puts parts in
 * it, so the counts depend only on that folder's programs, except where a search is not limited to
 * a folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.ServiceModel;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Shell.PISearchConditions;
using Xunit;

namespace Fenvilin.VSDD.Tests
{
    /// <summary>
    /// 検索テスト共通: 部品と加工情報 (プロセスインスタンス・工程・治工具) の登録、CSV 結果の読み取り
    /// </summary>
    internal static class SearchData
    {
        /// <summary>フォルダを作成し、そのパスを返す。</summary>
        public static string Folder(string parentPath = "")
        {
            string name = Vsdd.NewName("s");
            Vsdd.CreateFolder(parentPath, name);
            // A top-level folder's path is just its name; a nested one joins parent and name with
            // a backslash, as in "s1\s2".
            return parentPath.Length == 0 ? name : parentPath + @"\" + name;
        }

        /// <summary>部品のパスから実IDを得る (CheckExisting4WCF コマンド)。</summary>
        public static string Id(string path)
        {
            // The Handle of the returned key is used as the component's ID.
            return ((IEntityKey)Vsdd.Call("CheckExisting4WCF", "ComponentVerify", new EntityKey(null, path))).Handle;
        }

        /// <summary>
        /// 部品を作成し、加工情報を doUpdateToolSetupAdditionals コマンドで登録して実IDを返す。
        /// 工程名はカテゴリにもなる (Blanking / Bending / Welding)。
        /// </summary>
        public static string Part(string folder, string title, string type, string instance, string process, string machine,
            string program, string line = "", Dictionary<string, string> vals = null, string layout = "")
        {
            // CreateComponent returns the component's path, which Id turns into its ID.
            string id = Id(Vsdd.CreateComponent(folder, title, type));
            AddProgram(id, instance, process, machine, program, line, vals, layout);
            return id;
        }

        /// <summary>部品に加工情報 (プログラム) を追加する。</summary>
        public static void AddProgram(string id, string instance, string process, string machine, string program,
            string line = "", Dictionary<string, string> vals = null, string layout = "")
        {
            // vals defaults to an empty dictionary, so the command never gets null for the extra
            // values.
            Vsdd.Call("doUpdateToolSetupAdditionals", null, id, instance, "", process, machine, program, layout, "", line,
                vals ?? new Dictionary<string, string>());
        }

        /// <summary>部品のプログラムIDの並び (公開ID、GetProgramList コマンド)。</summary>
        public static List<string> ProgramIds(string componentId)
        {
            // GetProgramList returns CSV lines; the ProgramID column gives the public program IDs
            // in result order.
            return Rows((List<string>)Vsdd.Call("GetProgramList", componentId)).ConvertAll(row => row["ProgramID"]);
        }

        /// <summary>部品または フォルダに図書を登録する (CreateDocument コマンド)。</summary>
        public static void Document(string path, string name, string fileType, string content)
        {
            // The content goes to a temporary file whose path is handed to the command; the file
            // stays in place afterwards.
            string file = Path.GetTempFileName();
            File.WriteAllText(file, content);
            Vsdd.Call("CreateDocument", new EntityKey(null, path), name, fileType, file, "doc", "test-pc", "tester", "Tests");
        }

        /// <summary>プログラムに図書を登録する (UploadProgramDocumentById コマンド)。</summary>
        public static void ProgramDocument(string programId, string name, string fileType)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, name);
            // 0 is the success result of the upload.
            Assert.Equal(0, Vsdd.Call("UploadProgramDocumentById", programId, name, fileType, "pdoc", file, "test-pc", "tester", "Tests"));
        }

        /// <summary>フォルダ配下 (下位フォルダを含む) を対象とする PI 検索条件。</summary>
        public static PISearchConditionRoot Root(string folder, params PISearchCondition[] conditions)
        {
            // Subfolders are included by default; tests set IncludesSubFolders to false to search
            // one level only.
            var root = new PISearchConditionRoot { TargetFolder = folder, IncludesSubFolders = true };
            root.Conditions.AddRange(conditions);
            return root;
        }

        /// <summary>
        /// 見出し付き CSV (見出しは "列名\x0C型") を行ごとの辞書にする。見出しの無い結果は空。
        /// </summary>
        public static List<Dictionary<string, string>> Rows(IEnumerable<string> csv)
        {
            var rows = new List<Dictionary<string, string>>();
            string[] names = null;
            // The pieces are joined with nothing between them before splitting on CRLF, so a line
            // may span several pieces; empty lines are dropped, and a null input gives no rows.
            foreach (string line in string.Join("", csv ?? new string[0]).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Each line must start and end with a quote; dropping those two characters and
                // splitting on "," with quotes around it gives the cells, so "a","b" becomes a and
                // b.
                string[] cells = line.Substring(1, line.Length - 2).Split(new[] { "\",\"" }, StringSplitOptions.None);
                if (names == null)
                {
                    // Header cells keep only the text before the form feed, so a column's type
                    // part is dropped and rows are keyed by column name alone.
                    names = Array.ConvertAll(cells, cell => cell.Split('\x0C')[0]);
                    continue;
                }
                var row = new Dictionary<string, string>();
                // A row gets only as many cells as both header and line have, so a missing cell
                // leaves its key absent and a later row[name] throws.
                for (int i = 0; i < names.Length && i < cells.Length; i++)
                {
                    row[names[i]] = cells[i];
                }
                rows.Add(row);
            }
            return rows;
        }

        /// <summary>結果の行のうち、指定の列の値の並び。</summary>
        public static List<string> Column(IEnumerable<string> csv, string name)
        {
            // Throws KeyNotFoundException when a row lacks the requested column.
            return Rows(csv).ConvertAll(row => row[name]);
        }

    }

    /// <summary>
    /// J20 PI 検索: 加工情報の条件検索・件数、部品ID・プログラムIDによる検索、曲げ・全件・部品メタ一覧 (サービスのコマンド操作経由)
    /// </summary>
    public class PISearchTests
    {
        [Fact]
        public void SearchFindsTheProgramsOfAMachineAndCountsThem()
        {
            string folder = SearchData.Folder();
            // Only p1 uses machine EM2510, so the machine condition returns a single row.
            string id = SearchData.Part(folder, "p1", "SEM", "DEFAULT", "Blanking", "EM2510", "PRG1");
            SearchData.Part(folder, "p2", "SEM", "DEFAULT", "Blanking", "EM9999", "PRG2");

            PISearchConditionRoot root = SearchData.Root(folder, new PIMachineNameCondition { Value = "EM2510" });
            var row = Assert.Single(SearchData.Rows((List<string>)Vsdd.Call("PISearch", root)));
            // fullPath ends with \Components\, the folder path and the file name with its type
            // extension.
            Assert.EndsWith(@"\Components\" + folder + @"\p1.SEM", row["fullPath"]);
            Assert.Equal("PRG1", row["ProgramName"]);
            Assert.Equal(SearchData.ProgramIds(id)[0], row["ProgramID"]);
            // With 0 the count is not limited to one processing type; the one blanking program
            // counts under 1 and not under 2.
            Assert.Equal(1, Vsdd.Call("PICount", root, 0));
            // 加工区分を指定すれば、その区分のPIだけを数える
            Assert.Equal(1, Vsdd.Call("PICount", root, 1));
            Assert.Equal(0, Vsdd.Call("PICount", root, 2));
        }

        [Fact]
        public void EachKindOfConditionNarrowsTheSearch()
        {
            // sub lies under folder, so the root's subfolder search counts both parts.
            string folder = SearchData.Folder(), sub = SearchData.Folder(folder);
            string id = SearchData.Part(folder, "first", "SEM", "INST1", "Blanking", "EM2510", "PRG1", vals: new Dictionary<string, string> {
                { "ProcessType", "Punching" }, { "ProcessTimeInSeconds", "42" }, { "MaterialSizeX", "1000" }, { "ProgramComment", "first program" } }, layout: "LAY1");
            SearchData.Part(sub, "second", "SEM", "INST2", "Blanking", "LC3015", "PRG2", vals: new Dictionary<string, string> {
                { "ProcessType", "Laser" }, { "ProcessTimeInSeconds", "10" }, { "MaterialSizeX", "2500" } });
            // Only the first program gets a document, with type 22000 and name PRG1.
            SearchData.ProgramDocument(SearchData.ProgramIds(id)[0], "PRG1", "22000");
            DateTime now = DateTime.Now;
            // Counts the programs under folder and its subfolders for the given conditions, over
            // all processing types.
            Func<PISearchCondition[], int> count = conditions => (int)Vsdd.Call("PICount", SearchData.Root(folder, conditions), 0);

            Assert.Equal(2, count(new PISearchCondition[0]));
            // 文字列 (ワイルドカード * ?)、部品・インスタンス・工程・治工具の各列
            Assert.Equal(2, count(new[] { new PIProgramNameCondition { Value = "PRG?" } }));
            Assert.Equal(1, count(new[] { new PIComponentNameCondition { Value = "fir*" } }));
            // The component ID condition uses the first 32 characters of the ID.
            Assert.Equal(1, count(new[] { new PIComponentIDCondition { Value = id.Substring(0, 32) } }));
            Assert.Equal(1, count(new[] { new PIInstanceNameCondition { Value = "INST2" } }));
            Assert.Equal(1, count(new[] { new PIProcessTypeCondition { Value = "Laser" } }));
            Assert.Equal(1, count(new[] { new PILayoutNameCondition { Value = "LAY1" } }));
            Assert.Equal(1, count(new[] { new PIProgramCommentCondition { Value = "*program" } }));
            Assert.Equal(0, count(new[] { new PIMachineNameCondition { Value = "XX*" } }));
            // 数値 (比較演算子)、真偽、日付 (年・月)、日時の範囲、範囲 (文字列列の数値)
            Assert.Equal(1, count(new[] { new PIProcessTimeInSecondsCondition { Value = 40, Operator = PINumberCondition.Operators.GreaterThan } }));
            Assert.Equal(2, count(new[] { new PIProcessTimeInSecondsCondition { Value = 10, Operator = PINumberCondition.Operators.GreaterThanOrEqual } }));
            // Neither program has the status set, so false matches both and true matches none.
            Assert.Equal(2, count(new[] { new PIProcessStatusCondition { Value = false } }));
            Assert.Equal(0, count(new[] { new PIProcessStatusCondition { Value = true } }));
            Assert.Equal(2, count(new[] { new PIUpdateTimeCondition { Year = now.ToString("yyyy"), Month = now.ToString("MM") } }));
            Assert.Equal(0, count(new[] { new PICreationTimeCondition { Year = "1999" } }));
            Assert.Equal(2, count(new[] { new PICreationTimeFromToCondition { From = now.AddDays(-1), To = now.AddDays(1) } }));
            Assert.Equal(0, count(new[] { new PIUpdateTimeFromToCondition { From = now.AddDays(1) } }));
            // MaterialSizeX is stored as text, 1000 and 2500; only 1000 falls between 900 and
            // 1100.
            Assert.Equal(1, count(new[] { new PIBetweenCondition {
                FromStringCond = new PIMaterialSizeXCondition { Value = "900" }, ToStringCond = new PIMaterialSizeXCondition { Value = "1100" } } }));
            // プログラムの図書
            Assert.Equal(1, count(new[] { new PIProgramDocumentTypeCondition { Value = "22000" } }));
            // The only program document is named PRG1, so PRG2 matches nothing.
            Assert.Equal(0, count(new[] { new PIProgramDocumentNameCondition { Value = "PRG2" } }));
            // AND / OR の入れ子
            var or = new PIOrCondition { Conditions = { new PIMachineNameCondition { Value = "XX" }, new PIProgramNameCondition { Value = "PRG2" } } };
            Assert.Equal(1, count(new[] { or }));
            Assert.Equal(0, count(new[] { new PIAndCondition { Conditions = { or, new PIProgramNameCondition { Value = "PRG1" } } } }));

            // 下位フォルダを含めない
            PISearchConditionRoot topOnly = SearchData.Root(folder);
            topOnly.IncludesSubFolders = false;
            // Without subfolders only the first part, directly in folder, is counted.
            Assert.Equal(1, Vsdd.Call("PICount", topOnly, 0));

            // ブランク検索は SEM・MOL の部品だけを対象にする
            SearchData.Part(folder, "sm", "SM", "DEFAULT", "Blanking", "EM2510", "PRG3");
            // With false the SM part's program is also returned, three rows; with true only the
            // SEM programs remain.
            Assert.Equal(3, SearchData.Rows((List<string>)Vsdd.Call("PISearch", SearchData.Root(folder), false)).Count);
            Assert.Equal(new[] { "PRG1", "PRG2" }, SearchData.Column((List<string>)Vsdd.Call("PISearch", SearchData.Root(folder), true), "ProgramName").OrderBy(x => x));
        }

        [Fact]
        public void ProgramIdAndComponentIdFindTheirPrograms()
        {
            string folder = SearchData.Folder();
            string blank = SearchData.Part(folder, "blank", "SEM", "DEFAULT", "Blanking", "EM2510", "PRG1");
            string bend = SearchData.Part(folder, "bend", "SEM", "B1", "Bending", "HG1003", "BPRG");
            string blankProgram = SearchData.ProgramIds(blank)[0], bendProgram = SearchData.ProgramIds(bend)[0];

            // プログラムIDのみの条件はプログラムID検索 (FuncPISearch_ProgramID) になる
            var byProgram = Assert.Single(SearchData.Rows((List<string>)Vsdd.Call("PISearch", SearchData.Root(folder, new PIProgramIDCondition { Value = blankProgram }))));
            Assert.Equal("PRG1", byProgram["ProgramName"]);
            Assert.Equal(blank, Vsdd.Call("GetComponentIDByProgramID", blankProgram));

            // 部品IDのみの条件はフォルダに依らない
            var byComponent = Assert.Single(SearchData.Rows((List<string>)Vsdd.Call("PISearch",
                SearchData.Root("*", new PIComponentIDCondition { Value = bend.Substring(0, 32) }))));
            Assert.Equal(bendProgram, byComponent["ProgramID"]);

            // プログラムID・部品IDによる一覧は曲げ工程のみ
            Assert.Equal(new[] { "BPRG" }, SearchData.Column((List<string>)Vsdd.Call("GetPIListByProgramID", bendProgram), "ProgramName"));
            // The blanking program's ID gives an empty list, because these lists keep only bending
            // programs.
            Assert.Empty((List<string>)Vsdd.Call("GetPIListByProgramID", blankProgram));
            Assert.Equal(new[] { bendProgram }, SearchData.Column((List<string>)Vsdd.Call("GetPIListByComponentID", bend), "ProgramID"));

            // 属性なし検索は部品の全プログラム (部品は実ID・公開IDのどちらでも)
            Assert.Equal(new[] { "PRG1" }, SearchData.Column((List<string>)Vsdd.Call("PIComponentSearchNoAttr", blank), "ProgramName"));
            // The result is keyed by the 32-character IDs passed in, and each value is a CSV list
            // for that component.
            var lists = (Dictionary<string, object>)Vsdd.Call("PIListComponentSearchNoAttr", new List<string> { blank.Substring(0, 32), bend.Substring(0, 32) });
            Assert.Equal(new[] { "BPRG" }, SearchData.Column((List<string>)lists[bend.Substring(0, 32)], "ProgramName"));
        }

        [Fact]
        public void BendingListsKeepTheBendingProgramsAndStreamNothingBelowTheSpoolSize()
        {
            string folder = SearchData.Folder();
            SearchData.Part(folder, "blank", "SEM", "DEFAULT", "Blanking", "EM2510", "PRG1");
            SearchData.Part(folder, "press", "SEM", "B1", "Bending", "HG1003", "BPRG");
            SearchData.Part(folder, "robot", "SEM", "", "Bending", "HG1003", "RPRG", "1", new Dictionary<string, string> { { "ProcessType", "RobotBending" } });
            SearchData.Part(folder, "sdd", "SDDBEND", "", "Bending", "HG1003", "SPRG");
            PISearchConditionRoot root = SearchData.Root(folder);

            // 曲げ工程のプログラム。SDD 曲げは Selsavik 属性が 1 のものだけ (GetPIListSelsavikV5 は SDD 曲げを対象とする)
            var list = (List<string>)Vsdd.Call("GetPIList", false, root, false, 0);
            // The blanking program and the SDDBEND part's program are left out here; the SDDBEND
            // program appears only in the Selsavik list.
            Assert.Equal(new[] { "BPRG", "RPRG" }, SearchData.Column(list, "ProgramName").OrderBy(x => x));
            Assert.Equal(new[] { "SPRG" }, SearchData.Column((List<string>)Vsdd.Call("GetPIListSelsavikV5", false, root, false), "ProgramName"));

            // 100万件を超えるときだけ一時 CSV に書き出して LargeData で返す。それ以下はストリームは空で、一覧は応答に入る
            Assert.Empty(Vsdd.Stream("GetPIList", false, root, false, 0));
            Assert.Empty(Vsdd.Stream("GetProgramList", SearchData.Id(folder + @"\press.SEM")));
        }

        [Fact]
        public void AllListsMetaListAndComponentSearchCoverTheFolder()
        {
            string folder = SearchData.Folder();
            string blank = SearchData.Part(folder, "blank", "SEM", "DEFAULT", "Blanking", "EM2510", "PRG1");
            SearchData.Part(folder, "press", "SEM", "B1", "Bending", "HG1003", "BPRG");
            PISearchConditionRoot root = SearchData.Root(folder);

            Assert.Equal(new[] { "BPRG", "PRG1" }, SearchData.Column((List<string>)Vsdd.Call("GetPIAllList", root), "ProgramName").OrderBy(x => x));
            Assert.Equal(new[] { "PRG1" }, SearchData.Column((List<string>)Vsdd.Call("GetPIAllList",
                SearchData.Root(folder, new PIMachineNameCondition { Value = "EM*" })), "ProgramName"));
            // "*" searches every folder, so PRG1 is among other tests' programs.
            Assert.Contains("PRG1", SearchData.Column((List<string>)Vsdd.Call("GetPIAllList", SearchData.Root("*")), "ProgramName"));
            // A folder that does not exist faults with a message containing "does not exists".
            var error = Assert.ThrowsAny<FaultException>(() => Vsdd.Call("GetPIAllList", SearchData.Root(folder + @"\none")));
            Assert.Contains("does not exists", error.Message);

            // 部品メタ一覧は部品ID・カテゴリ・設備名の条件で引く (フォルダに依らない)
            Assert.Equal(new[] { "PRG1" }, SearchData.Column((List<string>)Vsdd.Call("GetPartMetaList",
                SearchData.Root(folder, new PIComponentIDCondition { Value = blank }, new PICategoryCondition { Value = "Blanking" })), "ProgramName"));
            Assert.Empty(SearchData.Rows((List<string>)Vsdd.Call("GetPartMetaList",
                SearchData.Root(folder, new PIComponentIDCondition { Value = blank }, new PICategoryCondition { Value = "Bending" }))));
            // 部品単位の検索 (PICPSearch) は部品ごとに1行。図書付き (1) では部品図書の条件が使え、図書有無フラグ名は図書種類番号になる
            Assert.Equal(2, SearchData.Rows((List<string>)Vsdd.Call("PICPSearch", root, 0)).Count);
            // Registers a document of type 11000 on the blank part.
            SearchData.Document(folder + @"\blank.SEM", "blank", "11000", "sem");
            // In mode 1, withSEM matches the part that has the document, and withBlankLaser
            // matches none.
            Assert.Equal(new[] { "blank" }, SearchData.Column((List<string>)Vsdd.Call("PICPSearch",
                SearchData.Root(folder, new PIComponentDocumentTypeCondition { Value = "withSEM" }), 1), "Name"));
            Assert.Empty(SearchData.Rows((List<string>)Vsdd.Call("PICPSearch",
                SearchData.Root(folder, new PIComponentDocumentTypeCondition { Value = "withBlankLaser" }), 1)));
            // Both programs in the folder come back, the blanking one and the bending one.
            Assert.Equal(new[] { "BPRG", "PRG1" }, SearchData.Column((List<string>)Vsdd.Call("PISearchSelsavikV5", root), "ProgramName").OrderBy(x => x));
        }
    }
}
