/*
 * Exercises the service's geometry-file commands end to end. BMF input is converted into a SEM
 * container and fetched back, the SEM is attached to a component, and the IGA inside it is
 * resolved either by program ID or by the component's current program. Helpers write each
 * throwaway input file into its own random temp folder and build folders and SEM-typed components
 * through the Vsdd helper. Further tests read tube attributes back as XML and check which
 * component types the production designer path accepts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.Text;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Shell;
using Xunit;

namespace Fenvilin.VSDD.Tests
{
    /// <summary>
    /// J31 形状ファイル: BMF から SEM への変換と取り出し、SEM からの IGA、パイプ情報の XML、生産設計で開くパス (サービスのコマンド操作経由)
    /// </summary>
    public class GeometryFileTests
    {
        /// <summary>
        /// Each call makes its own random subfolder under the temp directory, so files given the
        /// same name by different calls land in different folders; the folders are left in place.
        /// </summary>
        private static string TempFile(string name, string text)
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>IGA を持つ SEM ファイル (SemConvertUtil の形式) を作る。</summary>
        private static string SemWithIga(string igaText)
        {
            // The IGA text is stored as UTF-8 bytes in Base64 inside a File element of kind IGA.
            // This is the same element layout that the BMF entry of a converted SEM is checked
            // against further down.
            return TempFile("part.SEM", "<SEM><File Kind=\"IGA\" Name=\"part.IGA\">" + Convert.ToBase64String(Encoding.UTF8.GetBytes(igaText)) + "</File></SEM>");
        }

        private static string NewFolder()
        {
            string folder = Vsdd.NewName("geo");
            Vsdd.CreateFolder("", folder);
            return folder;
        }

        /// <summary>SEM 文書を付けた部品を作る。</summary>
        private static string NewPart(string folder, string title, string semFile)
        {
            string path = Vsdd.CreateComponent(folder, title, "SEM");
            // Attaches semFile to the new component as a document of type 11000, recorded under
            // the test client names. UploadDocument later targets the same document as
            // title.11000.
            Vsdd.Call("CreateDocument", new EntityKey(null, path), title, "11000", semFile, "", "test-pc", "tester", "Tests");
            return path;
        }

        [Fact]
        public void ConvertedSemGivesTheIgaOfAProgram()
        {
            string bmf = TempFile("b1.BMF", "BMF"), iga = TempFile("b1.IGA", "IGA of b1");
            // The arguments run in this order: machine name, IGA and BMF names, IGA and BMF temp
            // paths, SEM name, unit, thickness, material name and material type. The reply starts
            // with a success flag and a code, and its third entry is the path of the produced SEM.
            var converted = (List<string>)Vsdd.Call("ConvertToSEM", "HG", "", "b1.IGA", "b1.BMF", "", iga, bmf, "b1.SEM", "mm", "1.5", "SPCC", "1");
            Assert.Equal(new[] { "True", "0" }, converted.GetRange(0, 2));
            // DownloadFile returns the SEM as bytes, which are decoded as UTF-8 and written to a
            // new temp file because CreateDocument takes a file path.
            string sem = TempFile("b1.SEM", Encoding.UTF8.GetString((byte[])Vsdd.Call("DownloadFile", converted[2])));

            string path = NewPart(NewFolder(), "b1", sem);
            // Registering a program for the component lets GetIGAFilePath find the SEM by program
            // ID, and the file at the returned path must hold exactly the IGA text given to the
            // conversion.
            string programId = Programs.Add(Vsdd.ComponentId(path), "I", "Bending", "HG", "B1");
            Assert.Equal("IGA of b1", File.ReadAllText((string)Vsdd.Call("GetIGAFilePath", programId)));
        }

        [Fact]
        public void ConversionNeedsBmfAndDownloadOnlyTakesTempFilesOnce()
        {
            // With no BMF input the conversion does not throw; it reports False with code 1 and an
            // empty SEM path. A thickness that is not a number ("thick") becomes a FaultException
            // instead.
            Assert.Equal(new[] { "False", "1", "" }, Vsdd.Call("ConvertToSEM", "HG", "", "", "", "", "", "", "c.SEM", "mm", "1.5", "SPCC", "1"));
            Assert.ThrowsAny<FaultException>(() => Vsdd.Call("ConvertToSEM", "HG", "", "", "", "", "", "", "c.SEM", "mm", "thick", "SPCC", "1"));

            // 変換元の一時ファイルは消え、SEM は取り出すとフォルダごと消える
            string bmf = TempFile("b2.BMF", "BMF");
            // Only the BMF name and path are given here, and the source temp file must be gone
            // once the conversion returns.
            string sem = ((List<string>)Vsdd.Call("ConvertToSEM", "HG", "", "", "b2.BMF", "", "", bmf, "b2.SEM", "inch", "2", "SUS", "2"))[2];
            Assert.False(File.Exists(bmf));
            string text = Encoding.UTF8.GetString((byte[])Vsdd.Call("DownloadFile", sem));
            // The conversion parameters show up as attributes in argument order: machine HG, unit
            // inch, thickness 2, material SUS, type 2.
            Assert.Contains("MachineName=\"HG\" Unit=\"inch\" Thickness=\"2\" MaterialName=\"SUS\" MaterialType=\"2\"", text);
            Assert.Contains("<File Kind=\"BMF\" Name=\"b2.BMF\">" + Convert.ToBase64String(Encoding.UTF8.GetBytes("BMF")) + "</File>", text);
            // Downloading deletes the SEM's whole temp folder. A second download of the same path
            // therefore faults, as do an empty path and a path outside the temp directory, whose
            // message names the filePath parameter.
            Assert.False(Directory.Exists(Path.GetDirectoryName(sem)));

            Assert.ThrowsAny<FaultException>(() => Vsdd.Call("DownloadFile", sem));
            Assert.ThrowsAny<FaultException>(() => Vsdd.Call("DownloadFile", ""));
            string outside = Path.Combine(Path.GetPathRoot(Path.GetTempPath()), "vsdd-outside-temp", "x.SEM");
            Assert.Contains("filePath", Assert.ThrowsAny<FaultException>(() => Vsdd.Call("DownloadFile", outside)).Message);
        }

        [Fact]
        public void IgaIsFoundByProgramOrByTheCurrentInstanceAndRemadeForANewerSem()
        {
            string folder = NewFolder();
            string path = NewPart(folder, "g1", SemWithIga("first"));
            string cid = Vsdd.ComponentId(path);
            Programs.Add(cid, "OLD", "Bending", "HG", "B0", false);
            // While the only program is OLD, added with the extra false argument, lookup by
            // component path fails with "Fail to get instance name". Once NOW is added without
            // that argument, the same lookup succeeds with either a null or an empty program ID.
            Assert.Contains("Fail to get instance name", Assert.ThrowsAny<FaultException>(() => Vsdd.Call("GetIGAFilePath", "", path)).Message);
            Programs.Add(cid, "NOW", "Bending", "HG", "B1");
            Assert.Equal("first", File.ReadAllText((string)Vsdd.Call("GetIGAFilePath", null, path)));

            // SEM が IGA より新しければ作り直す
            System.Threading.Thread.Sleep(1100);
            // The sleep of just over a second keeps the uploaded SEM strictly newer than the IGA
            // extracted above, so the next lookup re-extracts and returns "second" instead of
            // "first". The document key is the component path plus title.11000, the document made
            // by NewPart.
            Vsdd.Call("UploadDocument", new EntityKey(null, path + @"\g1.11000"), SemWithIga("second"));
            Assert.Equal("second", File.ReadAllText((string)Vsdd.Call("GetIGAFilePath", "", path)));

            string noIga = NewPart(folder, "g2", TempFile("g2.SEM", "<SEM />"));
            string programId = Programs.Add(Vsdd.ComponentId(noIga), "I", "Bending", "HG", "B1");
            // A SEM with no IGA entry makes the lookup fault with SEM API error code 1.
            Assert.Contains("Error in SEM API. Error Code : 1", Assert.ThrowsAny<FaultException>(() => Vsdd.Call("GetIGAFilePath", programId)).Message);
            Assert.Contains("Fail to get elementPath", Assert.ThrowsAny<FaultException>(() => Vsdd.Call("GetIGAFilePath", "00000000000000000000000000000000")).Message);
        }

        [Fact]
        public void TubePartsGiveTheirPipeInfoAsXml()
        {
            string folder = NewFolder();
            string tube = folder + @"\t1.SEM";
            // PipeType 2 and PipeLength 500 are the values the tube XML is later checked for; the
            // other item entries fill the component row, with ID left null.
            var attributes = new Dictionary<string, vSDDAttribute> { { "PipeType", new vSDDAttribute("PipeType", "2") }, { "PipeLength", new vSDDAttribute("PipeLength", "500") } };
            var item = new Dictionary<string, object>
            {
                { "ItemType", "Component" }, { "Path", tube }, { "ID", null }, { "Title", "t1" }, { "Type", "SEM" }, { "Uses", "" }, { "Comment", "" },
                { "CreationTime", DateTime.Now }, { "LastWriteTime", DateTime.Now }, { "Attributes", attributes },
                { "IsExistSemMergedUnfold", false }, { "IsChangedSemMergedUnfold", false }, { "SemMergedUnfoldUpdateTime", DateTime.MinValue },
                { "IsExistSemFlatLayout", false }, { "IsChangedSemFlatLayout", false }, { "SemFlatLayoutUpdateTime", DateTime.MinValue },
            };
            Vsdd.Call("SaveComponent", tube, new List<IDictionary<string, object>> { item }, false, "test-pc", "tester", "Tests", false, null, 0, true);
            string tubeId = Vsdd.ComponentId(tube);

            string xml = File.ReadAllText((string)Vsdd.Call("GetXmlFilePathForTube", tubeId));
            // The XML carries only the first 32 characters of the component ID, so the check cuts
            // the ID from ComponentId to that length.
            Assert.Contains("<ComponentID>" + tubeId.Substring(0, 32) + "</ComponentID>", xml);
            Assert.Contains("<PipeType>2</PipeType>", xml);
            Assert.Contains("<PipeLength>500</PipeLength>", xml);
            // A SEM component created without pipe attributes gives null instead of an XML path.
            Assert.Null(Vsdd.Call("GetXmlFilePathForTube", Vsdd.ComponentId(Vsdd.CreateComponent(folder, "t2", "SEM"))));
        }

        [Fact]
        public void ProductionDesignerOpensPartsAndAssembliesButNotPlainSdd()
        {
            string folder = NewFolder();
            string top = Vsdd.CreateComponent(folder, "top", "SEM");
            string assy = Vsdd.CreateComponent(folder, "a1", "ASSY");
            string sdd = Vsdd.CreateComponent(folder, "s1", "SDD");

            // SEM and ASSY components come back as their own path and an SDD component as an empty
            // string. LoadBmfToSemPath with these mostly empty inputs returns null.
            Assert.Equal(top, Vsdd.Call("GetTargePathForProductionDesigner", Vsdd.ComponentId(top)));
            Assert.Equal(assy, Vsdd.Call("GetTargePathForProductionDesigner", Vsdd.ComponentId(assy)));
            Assert.Equal("", Vsdd.Call("GetTargePathForProductionDesigner", Vsdd.ComponentId(sdd)));
            Assert.Null(Vsdd.Call("LoadBmfToSemPath", "", "", "", "top", "HG", "", "mm", "1", "SPCC", "1"));
        }
    }
}
