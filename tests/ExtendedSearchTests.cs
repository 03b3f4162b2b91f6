/*
 * Runs searches through the service with condition trees built by Root: a folder, conditions under
 * one AND node, and further top-level conditions combined by OR. SheetSearch and InPlanSearch
 * return CSV lines, from which Paths takes the element path, while ExtendSearchCount returns only
 * the number of matches. Test data lives in new folders, so counts cover only components made in
 * each test. The tests cover wildcard patterns, each condition kind, sort order, subfolder names
 * and the display mode argument. They also cover lookups inside sheet CAM files and plan
 * documents, and the fault messages for bad input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Shell.SearchCondition;
using Xunit;

namespace Fenvilin.VSDD.Tests
{
    /// <summary>
    /// J22 拡張検索: データ検索 (SheetSearch → ExtendSearch) と件数、シートの CAM ファイル・計画の中身による検索 (サービスのコマンド操作経由)
    /// </summary>
    public class ExtendedSearchTests
    {
        /// <summary>条件を AND で結んだ検索条件 (フォルダ配下)。</summary>
        private static WcfSearchConditionRoot Root(string folder, params WcfSearchCondition[] conditions)
        {
            // The flag true lets the search reach subfolders: second, under sub, counts toward the
            // SEM total of 2.
            var root = new WcfSearchConditionRoot(folder, true);
            // With no conditions the root stays empty and matches every component under the
            // folder.
            if (conditions.Length > 0)
            {
                var and = new WcfAndCondition();
                and.Conditions.AddRange(conditions);
                root.Conditions.Add(and);
            }
            return root;
        }

        /// <summary>検索結果の行の要素パス (vSDDService\ の後ろ) の並び。</summary>
        private static List<string> Paths(object result)
        {
            // Field 8 of each comma-split line is the path, and its surrounding double quotes are
            // trimmed.
            return ((IList<string>)result).Select(line => line.Split(',')[8].Trim('"')).ToList();
        }

        private static List<string> Search(WcfSearchConditionRoot root, int mode = 0)
        {
            // Results are sorted by path so assertions do not depend on the service's order; mode
            // is passed as the last argument.
            return Paths(Vsdd.Call("SheetSearch", root, 20190101, mode)).OrderBy(path => path).ToList();
        }

        [Fact]
        public void SheetSearchWithoutDataNameListsTheComponentsThatMeetTheConditions()
        {
            string folder = SearchData.Folder();
            string part = folder + @"\part.SEM";
            // Only part's machine starts with EM, and only part gets the Material attribute below.
            SearchData.Part(folder, "part", "SEM", "DEFAULT", "Blanking", "EM2510", "P1");
            SearchData.Part(folder, "other", "SEM", "DEFAULT", "Blanking", "LC3015", "P2");
            Vsdd.Call("CreateAttribute", new EntityKey(null, part), "Component", "Material", "SPCC");
            WcfSearchConditionRoot root = Root(folder, new WcfAttributeCondition { AttributeName = "Material", AttributeValue = "SP*" },
                new WcfMachineNameCondition { MachineName = "EM*" });

            Assert.Equal(new[] { part }, Search(root));
            Assert.Equal(1, Vsdd.Call("ExtendSearchCount", root));
            // 何も加えない条件 (データ名 "*") だけの組は、条件の無い検索と同じ件数になる
            Assert.Equal(Vsdd.Call("ExtendSearchCount", Root(folder)), Vsdd.Call("ExtendSearchCount", Root(folder, new WcfDataNameCondition { DataName = "*" })));
            // The folder holds exactly the two parts.
            Assert.Equal(2, Vsdd.Call("ExtendSearchCount", Root(folder)));
        }

        [Fact]
        public void EachKindOfConditionSelectsComponents()
        {
            string folder = SearchData.Folder(), sub = SearchData.Folder(folder);
            string first = folder + @"\first.SEM", second = sub + @"\second.SEM", sheet = folder + @"\sheet.SHEET";
            // first has a layout and process type Punching; second, in sub, is a bending part with
            // process type Bending.
            SearchData.Part(folder, "first", "SEM", "DEFAULT", "Blanking", "EM2510", "P1", vals: new Dictionary<string, string> { { "ProcessType", "Punching" } }, layout: "LAY1");
            string secondId = SearchData.Part(sub, "second", "SEM", "B1", "Bending", "HG1003", "P2", vals: new Dictionary<string, string> { { "ProcessType", "Bending" } });
            Vsdd.CreateComponent(folder, "sheet", "SHEET");
            SearchData.Document(first, "first", "11000", "sem");
            Vsdd.Call("CreateAttribute", new EntityKey(null, second), "Component", "Thickness", "1.6");
            DateTime now = DateTime.Now;
            // Counts the matches under folder for one condition placed in the AND node.
            Func<WcfSearchCondition, int> count = condition => (int)Vsdd.Call("ExtendSearchCount", Root(folder, condition));

            // ? stands for one character, so f?rst matches first only.
            Assert.Equal(1, count(new WcfDataNameCondition { DataName = "f?rst" }));
            // All three components match comm*.
            Assert.Equal(3, count(new WcfCommentCondition { Comment = "comm*" }));
            Assert.Equal(2, count(new WcfTypeCondition("SEM")));
            // The sheet is the only component that is not SEM.
            Assert.Equal(1, count(new WcfExcludeTypeCondition { ExcludeTypeName = "SEM" }));
            // The ID condition takes the first 32 characters of second's ID.
            Assert.Equal(1, count(new WcfIDCondition { ID = secondId.Substring(0, 32) }));
            // The year is a four-digit string and the month has no leading zero. All three
            // components were created just now.
            Assert.Equal(3, count(new WcfCreateDateCondition { Year = now.ToString("yyyy"), Month = now.Month.ToString() }));
            Assert.Equal(0, count(new WcfLastWriteDateCondition { Year = "1999" }));
            Assert.Equal(3, count(new WcfLastWriteDateFromToCondition { From = now.AddDays(-1), To = now.AddDays(1) }));
            Assert.Equal(0, count(new WcfCreateDateFromToCondition { From = now.AddDays(1), To = now.AddDays(2) }));
            // A From one day ahead with no To matches nothing.
            Assert.Equal(0, count(new WcfLastWriteDateFromToOrCondition { From = now.AddDays(1) }));
            // 属性の値・数値範囲、図書 (名前・種類、以前の図書有無フラグ名)
            Assert.Equal(1, count(new WcfBetweenCondition {
                From = new WcfAttributeCondition { AttributeName = "Thickness", AttributeValue = "1.5" },
                To = new WcfAttributeCondition { AttributeName = "Thickness", AttributeValue = "2" } }));
            // Only first has a document.
            Assert.Equal(1, count(new WcfDocumentCondition { DocumentName = "fir*" }));
            Assert.Equal(1, count(new WcfDocumentCondition { DocumentType = "withSEM" }));
            Assert.Equal(0, count(new WcfDocumentCondition { DocumentType = "withBlankLaser" }));
            // 加工情報 (工程の種類・曲げ設備の有無)
            Assert.Equal(1, count(new WcfProcessTypeCondition { ProcessType = "Punching" }));
            // Only second was made with a Bending program, on machine HG1003.
            Assert.Equal(1, count(new WcfExistBendingMachineNamesCondition { Value = true }));
            // レイアウト名は一覧の検索でだけ使える (治工具を結合する)
            Assert.Equal(new[] { first }, Search(Root(folder, new WcfLayoutNameCondition { LayoutName = "LAY*" })));

            // 最上位の条件どうしは OR
            WcfSearchConditionRoot either = Root(folder, new WcfDataNameCondition { DataName = "first" });
            // A second top-level condition is ORed with the AND node, selecting first or any
            // SHEET.
            either.Conditions.Add(new WcfTypeCondition("SHEET"));
            Assert.Equal(new[] { first, sheet }, Search(either));

            // 並び替え、下位フォルダ名の条件、アセンブリのみの表示
            WcfSearchConditionRoot sorted = Root(folder, new WcfTypeCondition("SEM"));
            sorted.SortOrders = new List<WcfSortOrder> { new WcfSortOrder { SortKey = "DataName", SortOrder = SortOrder.Descending } };
            // Not re-sorted here: descending DataName order puts second before first.
            Assert.Equal(new[] { second, first }, Paths(Vsdd.Call("SheetSearch", sorted, 20190101, 0)));
            WcfSearchConditionRoot named = Root(folder);
            // The folder name condition takes the subfolder's path relative to folder.
            named.FolderNameCondition = sub.Substring(folder.Length + 1);
            Assert.Equal(new[] { second }, Search(named));
            // Mode 2 shows assemblies only, and none exist here.
            Assert.Empty(Search(Root(folder), 2));

            // An empty target folder, a missing folder and an unknown attribute name are each
            // refused with a fault.
            var error = Assert.ThrowsAny<FaultException>(() => Vsdd.Call("ExtendSearchCount", Root("")));
            Assert.Contains("TargetFolder IsNullOrEmpty", error.Message);
            error = Assert.ThrowsAny<FaultException>(() => Vsdd.Call("SheetSearch", Root(folder + @"\none"), 20190101, 0));
            Assert.Contains("folder is not found", error.Message);
            error = Assert.ThrowsAny<FaultException>(() => count(new WcfAttributeCondition { AttributeName = "NoSuchAttribute", AttributeValue = "1" }));
            Assert.Contains("AttributeName is not Exist", error.Message);
        }

        [Fact]
        public void SheetSearchByDataNameAlsoLooksIntoTheSheetCamFiles()
        {
            string folder = SearchData.Folder(), name = Vsdd.NewName("part");
            string holding = Vsdd.CreateComponent(folder, "holding", "SHEET");
            string other = Vsdd.CreateComponent(folder, "other", "SHEET");
            string part = Vsdd.CreateComponent(folder, name, "SEM");
            // holding's VCAM lists the new part's name; other's lists a different name and must
            // not match.
            SearchData.Document(holding, "holding.VCAM", "21000", "<Cam><Part><DataName>" + name + "</DataName></Part></Cam>");
            SearchData.Document(other, "other.VCAM", "21000", "<Cam><Part><DataName>another</DataName></Part></Cam>");

            // データ名に合う部品と、その名前の部品を配置したシート
            Assert.Equal(new[] { holding, part }, Search(Root(folder, new WcfDataNameCondition { DataName = name.Substring(0, 6) + "*" })));
            // 表示対象 2 (アセンブリのみ) はデータ名があっても拡張検索
            Assert.Empty(Search(Root(folder, new WcfDataNameCondition { DataName = name }), 2));
        }

        [Fact]
        public void InPlanSearchKeepsThePlansHoldingTheNamedPartOrSheet()
        {
            string folder = SearchData.Folder();
            string partPlan = Vsdd.CreateComponent(folder, "partplan", "PLAN");
            string sheetPlan = Vsdd.CreateComponent(folder, "sheetplan", "PLAN");
            Vsdd.CreateComponent(folder, "part", "SEM");
            SearchData.Document(partPlan, "partplan", "30000", "<InfTable><PropertyTable><PartTable><Part><Name>P-100</Name></Part></PartTable></PropertyTable></InfTable>");
            SearchData.Document(sheetPlan, "sheetplan", "30000", "<InfTable><PropertyTable><SheetTable><Sheet><SheetName>SH-9</SheetName></Sheet></SheetTable></PropertyTable></InfTable>");
            // Runs InPlanSearch with no conditions when name is null, else with a data name
            // condition, and sorts the paths.
            Func<string, List<string>> plans = name => Paths(Vsdd.Call("InPlanSearch", name == null ? Root(folder)
                : Root(folder, new WcfDataNameCondition { DataName = name }), 20190101, 0)).OrderBy(path => path).ToList();

            // Only the two plans are returned; the SEM part is not.
            Assert.Equal(new[] { partPlan, sheetPlan }, plans(null));
            // p-1* matches P-100, so case is ignored here.
            Assert.Equal(new[] { partPlan }, plans("p-1*"));
            // SH-? matches SH-9 from the plan's sheet table.
            Assert.Equal(new[] { sheetPlan }, plans("SH-?"));
            // A name found in neither plan returns no rows.
            Assert.Empty(plans("none"));
        }
    }
}
