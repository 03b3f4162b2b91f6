/*
 * Checks estimate data assembled from three sources on one part: a SEM document, a bending program
 * with a BES document, and a blanking program with a UTLX document plus a process time stored with
 * the program. NewPart builds all three with fixed values, so the expected numbers in the CSV and
 * info dictionaries can be worked out by hand. CSV numbers follow the float format in the saved
 * estimate setting, which persists between tests. Each CSV test therefore saves its own format
 * first, and the settings test sets it back to 0.0 at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Shell;
using Xunit;

namespace Fenvilin.VSDD.Tests
{
    /// <summary>
    /// J27 見積: 見積条件のCSV・情報・一括・単体ライン・出力用PI一覧・見積設定 (サービスのコマンド操作経由)。
    /// 部品の値は SEM (SEMHandler が読む)、曲げの値は BES、ブランクの値は UTLX と DB から得る。
    /// </summary>
    public class EstimateTests
    {
        /// <summary>SEMHandler が見積情報として返す SEM の値 (ここでは 1 とする)</summary>
        private const string SemCounts = "BendLineCount DotCount InnerLoopEntityCount MarkingLineEntityCount MergedUnfoldBendLineCount MergedUnfoldBendProcessCount OuterLoopEntityCount ReferenceLineEntityCount SlitLineCount"
            + " StdHoleCountFormingCenterPunchDown StdHoleCountFormingCenterPunchUp StdHoleCountFormingDown StdHoleCountFormingExtrusionTappingExtrusionDown StdHoleCountFormingExtrusionTappingExtrusionTappingDown"
            + " StdHoleCountFormingExtrusionTappingExtrusionTappingUp StdHoleCountFormingExtrusionTappingExtrusionUp StdHoleCountFormingExtrusionTappingTappingDown StdHoleCountFormingExtrusionTappingTappingUp"
            + " StdHoleCountFormingUp StdHoleCountStampingAIStampingDown StdHoleCountStampingAIStampingUp StdHoleCountStampingOneCharStampingDown StdHoleCountStampingOneCharStampingUp StdHoleCountStdHoleCount"
            + " StdHoleCountStdHoleSpecialHoleCount StdHoleKindExtDown StdHoleKindExtUp StdHoleKindFormingCenterPunchDown StdHoleKindFormingCenterPunchUp StdHoleKindFormingDown StdHoleKindFormingUp"
            + " StdHoleKindStampingAIStampingDown StdHoleKindStampingAIStampingUp StdHoleKindStampingOneCharStampingDown StdHoleKindStampingOneCharStampingUp StdHoleKindStdHoleSpecialHoleCount StdHoleKindTapDown StdHoleKindTapUp";

        /// <summary>BES (曲げプログラムの見積) の項目 (ここでは 3 とする)</summary>
        private const string BesItems = "ActualProcessing BENDCAMBendSequenceToolDecistion BENDCAMLDValueDecision DieHolderType DieSectionalToolLengthSize DieToolNumber DieToolType Dr.ABEFeasibilityReport MachineSetup None"
            + " NumberofAvailableDieSectionalTools NumberofAvailablePunchingSectionalTools NumberofFR-bends NumberofHemming-bends NumberofRR-bends NumberofSetups NumberofStages NumberofV-bends NumberofZ-bends"
            + " ProcessingInspectation PunchingHolderType PunchingSectionalToolLengthSize PunchingToolNumber PunchingToolType ReordFinalAdjustmentoValue ReturnRotation Return Rotation Sash-bend"
            + " SearchStoreBlankMaterial ToolSetup TrialBending TurnoverRotation Turnover TotalProcess NumberofBendLines TotalBendingProcesstime";

        /// <summary>作成した部品とプログラム</summary>
        private class Part
        {
            /// <summary>
            /// Path and Id describe the component; BendId and BlankId are the IDs returned by
            /// Programs.Add.
            /// </summary>
            public string Path, Id, BendId, BlankId;
        }

        /// <summary>
        /// Writes text to a new temp file, used as the source of each document upload.
        /// </summary>
        private static string TempFile(string text)
        {
            string path = System.IO.Path.GetTempFileName();
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// SEM 文書、BES を持つ曲げプログラム、UTLX を持つブランクプログラムの付いた部品を作る。
        /// </summary>
        private static Part NewPart(string folder, string title, string type = "SEM")
        {
            var part = new Part { Path = Vsdd.CreateComponent(folder, title, type) };
            part.Id = Vsdd.ComponentId(part.Path);
            // Each name in SemCounts becomes an attribute with value 1, beside fixed sizes. Unfold
            // 120 × 60 gives the rect area 7200, and with thickness 1.5 and density 0.00785 a
            // weight of 7200 × 1.5 × 0.00785 = 84.78.
            string sem = "<SEM Thickness=\"1.5\" PartSizeX=\"100\" PartSizeY=\"50\" PartSizeZ=\"20\" MergedUnfoldSizeX=\"120\" MergedUnfoldSizeY=\"60\" MassPropertiesDensity=\"0.00785\""
                + " MergedUnfoldAreaWithHole=\"7000\" OuterLoopTotalLength=\"360\" " + string.Join(" ", SemCounts.Split(' ').Select(k => k + "=\"1\"")) + " />";
            // The SEM document is named after the component title.
            Vsdd.Call("CreateDocument", new EntityKey(null, part.Path), title, "11000", TempFile(sem), "", "test-pc", "tester", "Tests");

            // B1 and L1 are the ProgramName values the tests read back.
            part.BendId = Programs.Add(part.Id, "I", "Bending", "HG", "B1");
            // Splitting on spaces makes each word an element with value 3. BendLength 140 is added
            // separately and is the bend length the CSV shows.
            string bes = "<BES>" + string.Concat(BesItems.Split(' ').Select(k => "<" + k + ">3</" + k + ">")) + "<BendLength>140</BendLength></BES>";
            Vsdd.Call("UploadProgramDocumentById", part.BendId, "B1.BES", "24060", "", TempFile(bes), "test-pc", "tester", "Tests");

            // ProcessTimeInSeconds 42 is stored with the blanking program and appears as the
            // processing time in the CSV.
            part.BlankId = Programs.Add(part.Id, "I", "Blanking", "LC", "L1", true, new Dictionary<string, object> { { "ProcessTimeInSeconds", 42L } });
            // Two ToolInfo elements and 5 + 3 hits give BlnkToolNum 2 and BlnkAllNum 8. The sheet
            // size 1219 by 2438 appears as the standard sheet.
            string utlx = "<ProgramInfo><NctInf><ToolInfo/><ToolInfo/><ProcessInfo nNumPunchingHit=\"5\" nNumNibblingHit=\"3\"/></NctInf>"
                + "<Infomation><ConfigurationInfo dSheetX=\"1219\" dSheetY=\"2438\" nPartsTotal=\"10\"/></Infomation></ProgramInfo>";
            Vsdd.Call("UploadProgramDocumentById", part.BlankId, "L1.UTLX", "21000", "", TempFile(utlx), "test-pc", "tester", "Tests");
            return part;
        }

        private static string NewFolder()
        {
            string folder = Vsdd.NewName("est");
            Vsdd.CreateFolder("", folder);
            return folder;
        }

        /// <summary>
        /// Only the float format is set; EstimateSettingIsSavedAndLoaded shows that a setting saved
        /// without a format reads back as 0.00000.
        /// </summary>
        private static void SaveFloatFormat(string format)
        {
            Vsdd.Call("SaveEstimateSetting", new vSDDServiceEstimateSetting { VsddViewerEstimateCsvFloatFormat = format });
        }

        [Fact]
        public void CriteriaCsvJoinsPartBendAndBlankValues()
        {
            SaveFloatFormat("0.0");
            Part part = NewPart(NewFolder(), "e1");
            // Commas are added at both ends so each Contains below can match a whole field,
            // including the first and last.
            string csv = "," + (string)Vsdd.Call("GetEstimationCriteriaCsvString", new EntityKey(null, part.Path), part.BendId, part.BlankId) + ",";

            Assert.StartsWith(",1,user,e1,comment,", csv);
            // Net weight is 7000 × 1.5 × 0.00785 = 82.425, shown as 82.4 with format 0.0.
            Assert.Contains(",7200.0,84.8,7000.0,82.4,360.0,", csv);   // 矩形面積・重量、正味面積・重量、展開長 (SEM)
            Assert.Contains(",100.0,50.0,20.0,", csv);                 // 部品寸法 (SEM)
            Assert.Contains(",140.0,", csv);                           // 曲げ長さ (BES)
            // Both fields show the 42 seconds stored with the blanking program.
            Assert.Contains(",42.0,42.0,", csv);                       // 加工時間 (DB)
            Assert.Contains(",1219.0,2438.0,", csv);                   // 定尺 (UTLX)
        }

        [Fact]
        public void CriteriaInfosListThePartAndEachProgram()
        {
            string folder = NewFolder();
            Part part = NewPart(folder, "e1");
            // Only the component ID is given; the path is null.
            var infos = (vSDDEstimationCriteriaInfos)Vsdd.Call("GetEstimationCriteriaInfos", new EntityKey(part.Id, null));

            Assert.Equal("1", infos.PartsInfo["HaveEstimate"]);
            // Info values do not follow the float format: the weight shows as 84.78.
            Assert.Equal(new[] { "e1", "100", "7200", "84.78", "1" }, new[] { "PrtName", "PrtDimX", "PrtRectArea", "PrtRectWeight", "PrtBendLineCount" }.Select(k => infos.PartsInfo[k]));
            var bend = infos.BendingInfos.Single();
            // ProgramID is reported as the first 32 characters of the program ID.
            Assert.Equal(new[] { part.BendId.Substring(0, 32), "B1", "1", "140" }, new[] { "ProgramID", "ProgramName", "HaveEstimate", "BndBendLength" }.Select(k => bend[k]));
            var blank = infos.BlankInfos.Single();
            Assert.Equal(new[] { "L1", "1", "2", "8", "1219" }, new[] { "ProgramName", "HaveEstimate", "BlnkToolNum", "BlnkAllNum", "BlnkMasterSheetX" }.Select(k => blank[k]));

            // SDD の部品は部品情報を持たない、単体ラインは子の曲げ・ブランクを加える
            Part sdd = NewPart(folder, "s1", "SDD");
            // The single-line form takes the SDD part's ID and a list of child part IDs.
            var single = (vSDDEstimationCriteriaInfos)Vsdd.Call("GetEstimationCriteriaInfosForSingleLine", sdd.Id, new List<string> { part.Id });
            Assert.Null(single.PartsInfo);
            // The SDD part and the child each have a program named B1, so two bending entries
            // appear.
            Assert.Equal(new[] { "B1", "B1" }, single.BendingInfos.Select(i => i["ProgramName"]));
            Assert.Equal(2, single.BlankInfos.Count);
        }

        [Fact]
        public void MultiCsvHasALinePerProgramPairAndPartsWithoutSemStayEmpty()
        {
            SaveFloatFormat("0.000");
            string folder = NewFolder();
            Part part = NewPart(folder, "e1");
            string plain = Vsdd.CreateComponent(folder, "e2", "SEM");
            // Collection initializers call Add on the lists the type already holds. The first key
            // pairs a bending program and null with one blanking program, which yields two lines;
            // the second key names no program.
            var keys = new List<EntityKeyAndProgramID>
            {
                new EntityKeyAndProgramID { Key = new EntityKey(part.Id, part.Path), BendProgramID = { part.BendId, null }, BlankProgramID = { part.BlankId } },
                new EntityKeyAndProgramID { Key = new EntityKey(Vsdd.ComponentId(plain), plain) },
            };
            // Split keeps empty entries, so a count of 3 also means the text has no trailing
            // newline.
            string[] lines = ((string)Vsdd.Call("GetMultiEstimateCriteriaCSVString", keys)).Split(new[] { Environment.NewLine }, StringSplitOptions.None);

            Assert.Equal(3, lines.Length);
            Assert.Contains(",140.000,", lines[0]);
            // The second line pairs null as bending program, so no bend length appears.
            Assert.DoesNotContain(",140.000,", lines[1]);
            Assert.All(lines.Take(2), line => Assert.Contains(",7200.000,", line));
            // e2 was created without any document, so its line has the leading fields but none of
            // the SEM values.
            Assert.StartsWith("1,user,e2,comment,", lines[2]);
            Assert.DoesNotContain(",7200.000,", lines[2]);
        }

        [Fact]
        public void ProgramListForExportIsKeyedByPublicId()
        {
            Part part = NewPart(NewFolder(), "e1");
            string publicId = part.Id.Substring(0, 32);
            // Keyed by the public ID, the first 32 characters of the component ID.
            var lists = (Dictionary<string, object>)Vsdd.Call("PIListForExportEstimateInfo", new List<string> { publicId });

            string[] csv = ((IEnumerable<string>)lists[publicId]).ToArray();
            // Three rows: one heading and one row for each of the two programs.
            Assert.Equal(3, csv.Length);   // 見出しと2プログラム
            // Fields are quoted, so each program row holds its name and its document file name in
            // quotes.
            Assert.Contains(csv, row => row.Contains("\"B1\"") && row.Contains("\"B1.BES\""));
            Assert.Contains(csv, row => row.Contains("\"L1\"") && row.Contains("\"L1.UTLX\""));
        }

        [Fact]
        public void EstimateSettingIsSavedAndLoaded()
        {
            var setting = new vSDDServiceEstimateSetting
            {
                VsddViewerEstimateCsvEnable = true,
                VsddViewerEstimateCsvOutputType = vSDDServiceEstimateSetting.CsvOutputType.PER_PART,
                VsddViewerEstimateCsvTypePartFolderPath = "/tmp/estimate",
                VsddViewerEstimateCsvAutoRemoveDays = 7,
            };
            Vsdd.Call("SaveEstimateSetting", setting);
            var loaded = (vSDDServiceEstimateSetting)Vsdd.Call("LoadEstimateSetting");
            // No float format was set, and it reads back as 0.00000.
            Assert.Equal(new object[] { true, vSDDServiceEstimateSetting.CsvOutputType.PER_PART, "/tmp/estimate", 7, "0.00000" },
                new object[] { loaded.VsddViewerEstimateCsvEnable, loaded.VsddViewerEstimateCsvOutputType, loaded.VsddViewerEstimateCsvTypePartFolderPath, loaded.VsddViewerEstimateCsvAutoRemoveDays, loaded.VsddViewerEstimateCsvFloatFormat });
            // Puts the shared setting back to format 0.0, since the setting persists after the
            // test.
            SaveFloatFormat("0.0");
        }
    }
}
