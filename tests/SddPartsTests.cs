/*
 * Tests commands that act on same-titled parts across folders, the bulk move into folders named in
 * the SDD database, SDD-J import searches, and type SDD cleanup. PartWithDocument and AddDocument
 * give parts documents from temporary files. AddToolSetup registers tool setups with
 * SaveSddInsertoolSetup, and Targets lists the same-titled parts. The bulk move and withSEM steps
 * write through SddDb, so those tests also need that database to be reachable with the credentials
 * they pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Xunit;

namespace Fenvilin.VSDD.Tests
{
    /// <summary>
    /// J35 連携SDDパーツ (同名部品) の操作、J36 SDDと同じフォルダへの一括移動、J37 SDD-J インポート、J38 タイプSDDの整理
    /// </summary>
    public class SddPartsTests
    {
        /// <summary>文書 (内容は任意) を付けた部品を作り、パスを返す。</summary>
        private static string PartWithDocument(string folder, string title, string type)
        {
            // The document is named title plus ".TXT" so each part carries one document.
            string path = Vsdd.CreateComponent(folder, title, type);
            AddDocument(path, title + ".TXT", "90000");
            return path;
        }

        private static void AddDocument(string path, string fileName, string fileTypeNo)
        {
            // The temporary file's content is just the document name; CreateDocument receives the
            // local path.
            string file = Path.GetTempFileName();
            File.WriteAllText(file, fileName);
            Vsdd.Call("CreateDocument", new EntityKey(null, path), fileName, fileTypeNo, file, "", "pc", "u", "app");
        }

        private static void AddToolSetup(string componentId, string process, string machine, string programName, List<DocumentData> programs = null)
        {
            // The instance name is empty and the layout is fixed to "L1"; ProgramName is what the
            // SDD-J bend search later matches.
            var data = new ProcessInformationData { InstanceName = "", ProcessName = process, MachineName = machine, ProgramName = programName, LayoutName = "L1" };
            object[] after;
            // The array overload with an out array is used; what comes back in after is not read.
            Vsdd.Call("SaveSddInsertoolSetup", new object[] { componentId, data, programs ?? new List<DocumentData>(), "pc", "u", "app" }, out after);
        }

        private static List<string> Targets(string part)
        {
            // The false flag is passed through unchanged. The result is a list of component paths
            // sharing the title.
            return (List<string>)Vsdd.Call("GetTargetPartsIntegratedSDD", part, false);
        }

        [Fact]
        public void IntegratedSddPartsAreRenamedInEveryFolder()
        {
            string a = Vsdd.NewName("a"), b = Vsdd.NewName("b"), part = Vsdd.NewName("p");
            Vsdd.CreateFolder("", a);
            Vsdd.CreateFolder("", b);
            PartWithDocument(a, part, "SEM");
            PartWithDocument(b, part, "SEM");

            // A single rename changes the part in both folders, since both carry the same title.
            Assert.True((bool)Vsdd.Call("RenamePartsIntegratedSDD", part, part + "n", "pc", "u", "app"));
            Assert.Equal(new[] { a + @"\" + part + "n.SEM", b + @"\" + part + "n.SEM" }, Targets(part + "n").OrderBy(p => p));
            // No part is left under the old title.
            Assert.Empty(Targets(part));
        }

        [Fact]
        public void IntegratedSddPartsCopyDeleteAndChecks()
        {
            string a = Vsdd.NewName("a"), b = Vsdd.NewName("b"), part = Vsdd.NewName("p");
            Vsdd.CreateFolder("", a);
            Vsdd.CreateFolder("", b);
            string inA = PartWithDocument(a, part, "SEM");
            PartWithDocument(b, part, "SEM");
            // An ASSY with the same title is not a target, so the count stays 2.
            Vsdd.CreateComponent(b, part, "ASSY");   // 対象外の種別

            Assert.True((bool)Vsdd.Call("IsExistPartsIntegratedSDD", part, false));
            Assert.False((bool)Vsdd.Call("IsExistPartsIntegratedSDD", part + "x", false));
            Assert.Equal(2, Targets(part).Count);
            // 新しい名前の部品が既にあれば名前変更できない
            Assert.True((bool)Vsdd.Call("VerifyRenamePartsIntegratedSDD", part, part + "-COPY1"));
            Assert.True((bool)Vsdd.Call("CopyPartsIntegratedSDD", part, part + "-COPY1", "pc", "u", "app"));
            Assert.Equal(new[] { a + @"\" + part + "-COPY1.SEM", b + @"\" + part + "-COPY1.SEM" }, Targets(part + "-COPY1").OrderBy(p => p));
            Assert.False((bool)Vsdd.Call("VerifyRenamePartsIntegratedSDD", part, part + "-COPY1"));
            // The copy's title is listed as one already taken by copying this part.
            Assert.Equal(new List<string> { part + "-COPY1" }, Vsdd.Call("GetComponentTitlesUsedCopyingIntegratedSDD", part));

            // 他のクライアントがロックしていればロック中
            Assert.False((bool)Vsdd.Call("IsLockedPartsIntegratedSDD", part, false));
            // Locking one of the two parts under another client is enough to report the whole set
            // as locked.
            Vsdd.Call("LockComponentTree", Vsdd.ComponentId(inA), "other-pc", "other", "app");
            Assert.True((bool)Vsdd.Call("IsLockedPartsIntegratedSDD", part, false));

            // Deleting the copies leaves both originals in place.
            Assert.True((bool)Vsdd.Call("DeletePartsIntegratedSDD", part + "-COPY1", "pc", "u", "app"));
            Assert.Empty(Targets(part + "-COPY1"));
            Assert.Equal(2, Targets(part).Count);
        }

        [Fact]
        public void PartsMoveToTheFolderNamedInSdd()
        {
            string from = Vsdd.NewName("from"), to = Vsdd.NewName("to"), part = Vsdd.NewName("p"), placed = Vsdd.NewName("q");
            Vsdd.CreateFolder("", from);
            Vsdd.CreateFolder("", to);
            string id = Vsdd.ComponentId(PartWithDocument(from, part, "SEM"));
            string placedPath = PartWithDocument(to, placed, "SEM");
            // Both parts are recorded with destination folder to. part starts in from, while
            // placed is already there.
            SddDb.AddPart(part, null, null, to);
            SddDb.AddPart(placed, null, null, to);

            Assert.True((bool)Vsdd.Call("BulkMove2SameFolderIsExist", SddDb.Server, "sdduser", "sddpass"));
            Assert.True((int)Vsdd.Call("BulkMove2SameFolderIsLoadPartCount", SddDb.Server, "sdduser", "sddpass") >= 1);
            var result = (List<object>)Vsdd.Call("BulkMove2SameFolderExecute", SddDb.Server, "sdduser", "sddpass");
            // result[0] is the status code and result[1] equals the sum of result[2] and
            // result[3]. For example, 2 total would split as 1 + 1 or 2 + 0.
            Assert.Equal((int)BulkMov2SameFoldereStatus.Finished, result[0]);
            Assert.Equal((int)result[1], (int)result[2] + (int)result[3]);
            // The part keeps its ID, and its path now runs under to.
            Assert.Equal(to + @"\" + part + ".SEM", ((IDictionary<string, object>)Vsdd.Call("LoadComponent", new EntityKey(id, null)))["Path"]);
            // The part already in to is neither duplicated nor moved.
            Assert.Equal(new List<string> { placedPath }, Targets(placed));
        }

        [Fact]
        public void BulkMoveRules()
        {
            string from = Vsdd.NewName("from"), to = Vsdd.NewName("to"), part = Vsdd.NewName("p");
            Vsdd.CreateFolder("", from);
            string id = Vsdd.ComponentId(PartWithDocument(from, part, "SEM"));
            SddDb.AddPart(part, null, null, to);

            // Empty credentials fault before any work, and the message names the empty parameter.
            Assert.Contains("sddPassword", Assert.ThrowsAny<FaultException>(() => Vsdd.Call("BulkMove2SameFolderExecute", SddDb.Server, "sdduser", "")).Message);
            Assert.Contains("sddServerName", Assert.ThrowsAny<FaultException>(() => Vsdd.Call("BulkMove2SameFolderIsExist", "", "sdduser", "sddpass")).Message);
            // 移動先フォルダが無ければルートに作る
            Vsdd.Call("BulkMove2SameFolderExecute", SddDb.Server, "sdduser", "sddpass");
            Assert.Contains(to, ((Dictionary<string, string>)Vsdd.Call("GetRootFolders")).Keys);
            Assert.Equal(to + @"\" + part + ".SEM", ((IDictionary<string, object>)Vsdd.Call("LoadComponent", new EntityKey(id, null)))["Path"]);
        }

        [Fact]
        public void SddjImportFindsRegisteredToolSetup()
        {
            string folder = Vsdd.NewName("f"), part = Vsdd.NewName("p");
            Vsdd.CreateFolder("", folder);
            string id = Vsdd.ComponentId(PartWithDocument(folder, part, "SEM"));
            // withSEM は vSDD のコードでは書かれない列 (SEMを持つ部品の印) なので、テストが書く
            SddDb.Execute("vSDD", "UPDATE Components SET withSEM = '1' WHERE ComponentID = @c", "@c", id);
            // This temporary file is the program document attached as part + ".BND".
            string nc = Path.GetTempFileName();
            File.WriteAllText(nc, "bend nc");
            AddToolSetup(id, "Bending", "HG1", part, new List<DocumentData> { new DocumentData { Name = part + ".BND", FilePath = nc } });

            // Each condition is a line of \f-separated fields ending in \n. A match returns the
            // line unchanged, and no match returns "".
            Assert.Equal(folder + "\f" + part + "\fHG1\n", Vsdd.Call("SddjImportSearchBendProgram", folder + "\f" + part + "\fHG1\n"));
            Assert.Equal("", Vsdd.Call("SddjImportSearchBendProgram", folder + "\f" + part + "\fHG2\n"));
        }

        [Fact]
        public void SddjImportSearchConditions()
        {
            string folder = Vsdd.NewName("f");
            Vsdd.CreateFolder("", folder);
            var names = new List<string>();
            // 21 parts give 21 condition lines, one more than a batch of 20. names[0] falls in the
            // first batch and names[20] in the second, so both batches must be searched.
            for (int i = 0; i < 21; i++)
            {
                names.Add(Vsdd.NewName("p"));
                Vsdd.CreateComponent(folder, names[i], "SEM");
            }
            SddDb.Execute("vSDD", "UPDATE Components SET withSEM = '1' WHERE Name IN (@a, @b)", "@a", names[0], "@b", names[20]);
            // 条件は1行に1つ、20件ごとに検索する。withSEM の無い部品は対象外
            string conditions = string.Concat(names.Select(n => folder + "\f" + n + "\n"));
            // Only the two parts with withSEM come back, in input order, each as its own condition
            // line.
            Assert.Equal(folder + "\f" + names[0] + "\n" + folder + "\f" + names[20] + "\n", Vsdd.Call("SddjImportSearchSem", conditions));

            // 曲げNC: BEND$機械$… 種別の部品で、直接モード種別 (属性) が 2 か 3 のもの
            string bend = Vsdd.CreateComponent(folder, names[1], "BEND$HG1$L1");
            Vsdd.Call("CreateAttribute", new EntityKey(null, bend), "Component", "MachineName", "HG1");
            Vsdd.Call("CreateAttribute", new EntityKey(null, bend), "Component", "DirectModeType", "3");
            // The last field matches the DirectModeType attribute 3. Asking with 2 for the same
            // part returns "".
            Assert.Equal(folder + "\f" + names[1] + "\fHG1\f3\n", Vsdd.Call("SddjImportSearchBendNC", folder + "\f" + names[1] + "\fHG1\f3\n"));
            Assert.Equal("", Vsdd.Call("SddjImportSearchBendNC", folder + "\f" + names[1] + "\fHG1\f2\n"));
        }

        [Fact]
        public void TypeSddCleanupDeletesIgaOrTheWholeSdd()
        {
            string folder = Vsdd.NewName("f"), kept = Vsdd.NewName("k"), gone = Vsdd.NewName("g");
            Vsdd.CreateFolder("", folder);
            string keptSem = PartWithDocument(folder, kept, "SEM"), goneSem = PartWithDocument(folder, gone, "SEM");
            string keptSdd = Vsdd.CreateComponent(folder, kept, "SDD"), goneSdd = Vsdd.CreateComponent(folder, gone, "SDD");
            // kept's SDD gets both an IGA and a BMF, while gone's SDD gets only an IGA.
            AddDocument(keptSdd, kept + ".IGA", "12001");
            AddDocument(keptSdd, kept + ".BMF", "12000");
            AddDocument(goneSdd, gone + ".IGA", "12001");

            // BMF か実行データが残る SDD は IGA だけ消し、無ければ SDD ごと消す
            Vsdd.Call("DeleteIGAinTypeSDD", new EntityKey(null, keptSem), "pc", "u", "app");
            Vsdd.Call("DeleteIGAinTypeSDD", new EntityKey(null, goneSem), "pc", "u", "app");
            var documents = (IEnumerable<IDictionary<string, object>>)Vsdd.Call("LoadDocumentsOfComponent", new EntityKey(null, keptSdd));
            // Only the BMF is left on the kept SDD.
            Assert.Equal(new[] { kept + ".BMF" }, documents.Select(d => (string)d["Name"]));
            // The gone SDD no longer loads, but its SEM remains.
            Assert.ThrowsAny<FaultException>(() => Vsdd.Call("LoadComponent", new EntityKey(null, goneSdd)));
            Assert.NotNull(Vsdd.Call("LoadComponent", new EntityKey(null, goneSem)));
        }

        [Fact]
        public void TypeSddCleanupOfOneMachine()
        {
            string folder = Vsdd.NewName("f"), part = Vsdd.NewName("p");
            Vsdd.CreateFolder("", folder);
            string sem = PartWithDocument(folder, part, "SEM");
            string sdd = Vsdd.CreateComponent(folder, part, "SDD");
            string sddId = Vsdd.ComponentId(sdd);
            // Both tool setups sit on the SDD, one per machine, for the same part name.
            AddToolSetup(sddId, "Blanking", "LC1", part);
            AddToolSetup(sddId, "Blanking", "LC2", part);
            // MachineName lives in PartProcessing, so the tool setup rows are joined to it on the
            // component, process and sequence columns.
            Func<List<object[]>> machines = () => SddDb.Rows("vSDD", "SELECT PP.MachineName FROM ToolSetup TS INNER JOIN PartProcessing PP ON PP.ComponentID = TS.ComponentID AND PP.ProcessID = TS.ProcessID AND PP.SequenceID = TS.SequenceID WHERE TS.ComponentID = @c", "@c", sddId);

            // 他の機械の実行データがあれば、その機械の実行データだけ消す
            Vsdd.Call("DeleteSY5inTypeSDD", new EntityKey(null, sem), "LC1", "pc", "u", "app");
            Assert.Equal(new[] { "LC2" }, machines().Select(r => (string)r[0]));
            // 最後の機械なら SDD ごと消す
            Vsdd.Call("DeleteSY5inTypeSDD", new EntityKey(null, sem), "LC2", "pc", "u", "app");
            Assert.ThrowsAny<FaultException>(() => Vsdd.Call("LoadComponent", new EntityKey(null, sdd)));
            // Once the SDD is gone, none of its tool setup rows remain.
            Assert.Empty(machines());
        }
    }
}
