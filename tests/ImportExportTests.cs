/*
 * Tests moving component data out of and back into the service. A component's vault folder is
 * copied flat into a work folder, packed with a serialized component definition into a ZIP, and
 * imported into another folder as a new component. Archive builds the ZIP that Import unpacks with
 * FuncImportComponent before sending the ImportComponent command, so both must agree on a root XML
 * entry plus Vault/ entries. The remaining tests read folder and component lists as CSV lines and
 * probe whether an output path can be written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Xml.Serialization;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Components.Setting;
using Xunit;
using Service = Fenvilin.VSDD.VsddWcfService.VsddWcfService;

namespace Fenvilin.VSDD.Tests
{
    /// <summary>
    /// J17/J18 部品データの取込とエクスポート (Vaultの複写、部品一覧CSV、出力先の確認)
    /// </summary>
    public class ImportExportTests
    {
        [Fact]
        public void ExportedVaultIsImportedAsANewComponent()
        {
            string from = Vsdd.NewName("exp"), to = Vsdd.NewName("imp"), title = Vsdd.NewName("p");
            Vsdd.CreateFolder("", from);
            string toId = Vsdd.CreateFolder("", to);
            string part = Vsdd.CreateComponent(from, title, "SEM");
            // 部品の文書ファイル (Vault: フォルダ名.FOLDER/部品名/文書名.種類)
            string partVault = Path.Combine(vSDDInfo.VaultDirectoryPath, "Components", from + ".FOLDER", title + ".SEM");
            Directory.CreateDirectory(partVault);
            // Writing the document file straight into the vault gives the export something to copy
            // without a document command. Its content is compared after the export and again after
            // the import.
            File.WriteAllText(Path.Combine(partVault, title + ".SEM.12000"), "sem data");

            // J18 エクスポート: 部品のVaultを作業フォルダへ複写
            string work = Path.Combine(Path.GetTempPath(), Vsdd.NewName("work"));
            Directory.CreateDirectory(work);
            // The export is keyed by component ID, so the ID is looked up in the Components table
            // by the unique title.
            string partId = Vsdd.Query("SELECT ComponentID FROM Components WHERE Name = @id", title).Single();
            // FuncExportVault is run against the function data rather than as a service command,
            // and it places the files at the top level of work, where the next assertion reads
            // title.SEM.12000.
            Vsdd.WithFuncData(funcData => new FuncExportVault(funcData).ExportVault(new EntityKey(partId, null), work));
            Assert.Equal("sem data", File.ReadAllText(Path.Combine(work, title + ".SEM.12000")));

            // J17 取込: 部品定義XMLと /Vault/ 配下の文書からなるアーカイブを読み、別フォルダへ取り込む
            byte[] archive = Archive(work, new ComponentData
            {
                Name = title + ".SEM", Comment = "imported", CreationTime = "2020/01/02 03:04:05", LastWriteTime = "2020/01/02 03:04:05",
                Attributes = new AttributeCollection { new AttributeData { Key = "Material", Value = "SPCC" } },
                Documents = { new DocumentData { Name = title + ".SEM.12000", Comment = "", CreationTime = "2020/01/02 03:04:05", LastWriteTime = "2020/01/02 03:04:05" } },
            });
            // The document named in the definition matches the file that was copied into work,
            // which Archive packs under Vault/.
            string newId = Import(archive, new EntityKey(toId, to), title);
            // The imported component gets a new ID, keeps the comment from the definition and has
            // one document row of type 12000. Its file lands under the target folder's vault path.
            Assert.Equal(new[] { newId + ",imported" }, Vsdd.Query("SELECT ComponentID, Comment FROM Components WHERE ComponentID = @id", newId));
            Assert.Equal(new[] { title + ".SEM,12000" }, Vsdd.Query("SELECT Name, Type FROM Documents WHERE OwnerID = @id", newId));
            Assert.Equal("sem data", File.ReadAllText(Path.Combine(vSDDInfo.VaultDirectoryPath, "Components", to + ".FOLDER", title + ".SEM", title + ".SEM.12000")));
        }

        [Fact]
        public void ImportReplacesTheSameNameAndNeedsAnExistingFolder()
        {
            string folder = Vsdd.NewName("imp"), title = Vsdd.NewName("p");
            string folderId = Vsdd.CreateFolder("", folder);
            string work = Path.Combine(Path.GetTempPath(), Vsdd.NewName("work"));
            Directory.CreateDirectory(work);
            // An archive with no documents is enough here, since only the component rows are
            // checked.
            byte[] archive = Archive(work, new ComponentData { Name = title + ".SEM", Comment = "c", CreationTime = "2020/01/02 03:04:05", LastWriteTime = "2020/01/02 03:04:05" });
            string first = Import(archive, new EntityKey(folderId, folder), title);
            // 同じフォルダに同名で取り込むと置き換わる
            string second = Import(archive, new EntityKey(folderId, folder), title);
            // Importing the same name twice yields a different ID but leaves one component of that
            // name, so the first import was replaced rather than duplicated.
            Assert.NotEqual(first, second);
            Assert.Equal(new[] { second }, Vsdd.Query("SELECT ComponentID FROM Components WHERE Name = @id", title));

            // A folder key with no ID and a name that does not exist faults, with "folder does not
            // exists" in the message.
            var error = Assert.ThrowsAny<FaultException>(() => Import(archive, new EntityKey(null, Vsdd.NewName("none")), title));
            Assert.Contains("folder does not exists", error.Message);
        }

        [Fact]
        public void ComponentListsOfFolderAndComponent()
        {
            string folder = Vsdd.NewName("csv");
            Vsdd.CreateFolder("", folder);
            string a = Vsdd.CreateComponent(folder, Vsdd.NewName("a"), "SEM"), b = Vsdd.CreateComponent(folder, Vsdd.NewName("b"), "SEM");
            // 1件1行 (CSV版数 20181201)
            var folderCsv = (IList<string>)Vsdd.Call("LoadAllComponentsFromFolderCSV", new EntityKey(null, folder), true, true, false, 20181201, 0);
            // Each component gives one line that holds its path in double quotes, which is how the
            // two lines are told apart; the component form yields a single line.
            Assert.Equal(2, folderCsv.Count);
            Assert.Contains(folderCsv, line => line.Contains("\"" + a + "\""));
            Assert.Contains(folderCsv, line => line.Contains("\"" + b + "\""));
            var componentCsv = (IList<string>)Vsdd.Call("LoadAllComponentsFromComponentCSV", new EntityKey(null, a), true, true, false, 20181201);
            Assert.Contains("\"" + a + "\"", Assert.Single(componentCsv));

            // ごみ箱は一覧にできない
            Assert.Contains("RECYCLER", Assert.ThrowsAny<FaultException>(() => Vsdd.Call("LoadAllComponentsFromFolderCSV", new EntityKey(null, "RECYCLER"), true, true, false, 20181201, 0)).Message);
        }

        [Fact]
        public void ExportablePathIsProbed()
        {
            string dir = Path.Combine(Path.GetTempPath(), Vsdd.NewName("out"));
            Directory.CreateDirectory(dir);
            // IsExportablePath gives true for an existing directory, and the directory must still
            // be empty afterwards, so the check leaves nothing behind. A missing subdirectory or
            // an empty path gives false.
            Assert.Equal(true, Vsdd.Call("IsExportablePath", dir));
            Assert.Empty(Directory.GetFileSystemEntries(dir));
            Assert.Equal(false, Vsdd.Call("IsExportablePath", Path.Combine(dir, "missing")));
            Assert.Equal(false, Vsdd.Call("IsExportablePath", ""));
        }

        /// <summary>アーカイブを作業フォルダへ展開し (GetComponentFromBytes)、ImportComponent コマンドで取り込んで部品IDを返す。</summary>
        private static string Import(byte[] archive, EntityKey folder, string title)
        {
            ComponentData data = null;
            ComponentSetting setting = null;
            string workDir = null, arcFile = null;
            // GetComponentFromBytes fills data, setting, workDir and arcFile through ref. Data,
            // setting and the extracted work directory are then handed to the command.
            Vsdd.WithFuncData(funcData => new FuncImportComponent(funcData).GetComponentFromBytes(archive, ref data, ref setting, ref workDir, ref arcFile));
            object[] after;
            // The out array returns the arguments as the service left them, and the ComponentData
            // at index 3 then carries the ID given to the imported component. The other values are
            // the archive name title.zip, the client names and two false flags.
            Vsdd.Call("ImportComponent", new object[] { folder, title + ".zip", setting, data, workDir, "pc", "user", "app", false, false }, out after);
            return ((ComponentData)after[3]).ComponentId;
        }

        /// <summary>部品定義XML (ルート) と作業フォルダの文書 (/Vault/) のZIPを作る。</summary>
        private static byte[] Archive(string vaultDir, ComponentData component)
        {
            // The ZipArchive has to be disposed before ToArray, because the archive's central
            // directory is written on dispose; reading the stream inside the inner using would
            // give an incomplete ZIP.
            using (var stream = new MemoryStream())
            {
                using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
                {
                    // The definition entry sits at the archive root, named after the component
                    // with .xml, and holds a ComponentSetting with export version 1.0.0 that wraps
                    // the single component.
                    using (var xml = zip.CreateEntry(component.Name + ".xml").Open())
                    {
                        new XmlSerializer(typeof(ComponentSetting)).Serialize(xml, new ComponentSetting { ExportFileVersion = "1.0.0", Components = { component } });
                    }
                    foreach (string file in Directory.GetFiles(vaultDir))
                    {
                        // Every file in the work folder becomes a Vault/ entry with its file name
                        // URI-escaped, so names with spaces or non-ASCII characters survive as
                        // entry names.
                        zip.CreateEntryFromFile(file, "Vault/" + Uri.EscapeDataString(Path.GetFileName(file)));
                    }
                }
                return stream.ToArray();
            }
        }
    }
}
