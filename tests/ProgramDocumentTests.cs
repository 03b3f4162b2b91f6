/*
 * Tests the commands for program documents, which address a program either by its id or by
 * ProgramKeys. The helpers create a part in a fresh folder, register a program with
 * doUpdateToolSetupAdditionals and read its ProgramID back with SQL. They also upload temp files
 * and take out-parameter values from Vsdd.Call. The result codes checked are 0 for success, 1 when
 * there is no program, 2 when the program exists but the document does not, and 3 when the keys
 * match more than one program. Document ids are taken from the load listing and passed to the
 * later calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components.Persistences;
using Xunit;

namespace Fenvilin.VSDD.Tests
{
    /// <summary>
    /// J12 プログラム (ツールセットアップ) の文書: ID/キー指定の登録・一覧・ダウンロード・削除 (サービスのコマンド操作経由)
    /// </summary>
    public class ProgramDocumentTests
    {
        #region ヘルパー

        /// <summary>
        /// 部品にプログラム (ProcessInstance/PartProcessing/ToolSetup) を doUpdateToolSetupAdditionals で登録し、プログラムIDを返す。
        /// </summary>
        private static string CreateProgram(string part, string machine, string assignment = "", string nodeName = null)
        {
            // NodeName is set only when one is given, so the first program of a part has no node
            // name.
            var values = new Dictionary<string, string>();
            if (nodeName != null)
            {
                values["NodeName"] = nodeName;
            }
            // The positional values after the part match those that Keys puts into ProgramKeys
            // (DEFAULT, Bending, the machine, JOB01 and the assignment), so key-based calls can
            // find this program.
            Vsdd.Call("doUpdateToolSetupAdditionals", part, null, "DEFAULT", "Bending", machine, "JOB01", "", assignment, "0", values);
            // Matches Components.Name against the part's title and orders by NodeName. Taking the
            // last row returns the program with the highest node name, which is the one just added
            // with "002" when a part already has a program without one.
            return Vsdd.Query("SELECT T.ProgramID FROM ToolSetup T, Components C WHERE T.ComponentID = C.ComponentID AND C.Name = @id ORDER BY T.NodeName",
                vSDDPath.GetElementTitle(part)).Last();
        }

        private static string NewPart()
        {
            // Each part gets its own uniquely named folder and name, so the title lookup in
            // CreateProgram does not collide with parts from other tests.
            string folder = Vsdd.NewName("progs");
            Vsdd.CreateFolder("", folder);
            return Vsdd.CreateComponent(folder, Vsdd.NewName("part"), "SEM");
        }

        private static ProgramKeys Keys(string part, string machine, string assignment = "")
        {
            // Uses the same values as CreateProgram. The assignment defaults to empty, which
            // matches a program created without one.
            return new ProgramKeys(part, null, "DEFAULT", "Bending", machine, "JOB01", "", assignment, "0");
        }

        /// <summary>
        /// A null keys value uploads by id, and otherwise the upload goes by keys and the id is
        /// ignored. The type is always 31000, so the vault name is the document name followed by
        /// ".31000".
        /// </summary>
        private static int Upload(string programIdOrNull, ProgramKeys keys, string name, params byte[] bytes)
        {
            string file = DocumentTests.TempFile(bytes);
            return keys == null
                ? (int)Vsdd.Call("UploadProgramDocumentById", programIdOrNull, name, "31000", "comment", file, "test-pc", "tester", "Tests")
                : (int)Vsdd.Call("UploadProgramDocumentByKeys", keys, name, "31000", "comment", file, "test-pc", "tester", "Tests");
        }

        /// <summary>ref/out 付きのコマンドを実行し、戻り値と最後の引数 (out) を返す。</summary>
        private static object CallOut(string command, out object lastOut, params object[] args)
        {
            object[] after;
            // This overload of Call returns the argument values after the call. The out parameter
            // is the last one, for example the document list or the downloaded bytes.
            object result = Vsdd.Call(command, args, out after);
            lastOut = after[after.Length - 1];
            return result;
        }

        private static IList<IDictionary<string, string>> Load(string command, object key, out int result)
        {
            object docs;
            // Passes null in the position of the out argument, and CallOut then takes its filled
            // value.
            result = (int)CallOut(command, out docs, key, null);
            return (IList<IDictionary<string, string>>)docs;
        }

        #endregion

        [Fact]
        public void ProgramDocumentIsStoredListedDownloadedAndDeletedById()
        {
            string programId = CreateProgram(NewPart(), "M1");
            Assert.Equal(0, Upload(programId, null, "prog.NC", 4, 0, 255, 9));
            // The file is stored in the vault under the document name plus "." plus the type.
            string vaultFile = DocumentTests.VaultFile(programId, "prog.NC.31000");
            Assert.Equal(new byte[] { 4, 0, 255, 9 }, File.ReadAllBytes(vaultFile));

            int result;
            IDictionary<string, string> doc = Load("LoadProgramDocumentsById", programId, out result).Single();
            Assert.Equal(0, result);
            Assert.Equal(new[] { programId, "prog.NC", "31000", "comment" }, new[] { doc["OwnerID"], doc["Name"], doc["Type"], doc["Comment"] });

            object bytes;
            Assert.Equal(0, CallOut("DownloadProgramDocumentById", out bytes, programId, doc["DocumentID"], null));
            Assert.Equal(new byte[] { 4, 0, 255, 9 }, bytes);

            // Deleting by id removes both the listing entry and the vault file.
            Assert.Equal(0, Vsdd.Call("DeleteProgramDocumentById", programId, doc["DocumentID"], "prog.NC", "31000", "test-pc", "tester", "Tests"));
            Assert.Empty(Load("LoadProgramDocumentsById", programId, out result));
            Assert.False(File.Exists(vaultFile));
        }

        [Fact]
        public void DownloadPathsAndDeleteByNameUseTheProgramVault()
        {
            string programId = CreateProgram(NewPart(), "M1");
            Upload(programId, null, "a.NC", 1, 2);
            int result;
            string documentId = Load("LoadProgramDocumentsById", programId, out result).Single()["DocumentID"];

            object outResult;
            // The trailing 0 fills the position of the out result code. The returned path points
            // to a file with the uploaded bytes.
            var path = (string)CallOut("GetDownloadProgramDocumentPath", out outResult, programId, documentId, 0);
            Assert.Equal(0, outResult);
            Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes(path));
            // Path2 finds the document by name and type instead of by document id.
            path = (string)CallOut("GetDownloadProgramDocumentPath2", out outResult, programId, "a.NC", "31000", 0);
            Assert.Equal(0, outResult);
            Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes(path));

            // 文書IDが空なら名前と種別で探して削除する (無ければ何もしない)
            Assert.Equal(0, Vsdd.Call("DeleteProgramDocumentById", programId, "", "none.NC", "31000", "test-pc", "tester", "Tests"));
            Assert.Single(Load("LoadProgramDocumentsById", programId, out result));
            Assert.Equal(0, Vsdd.Call("DeleteProgramDocumentById", programId, "", "a.NC", "31000", "test-pc", "tester", "Tests"));
            Assert.Empty(Load("LoadProgramDocumentsById", programId, out result));
            // VaultFile gives null once no stored file is left for that name.
            Assert.Null(DocumentTests.VaultFile(programId, "a.NC.31000"));
        }

        [Fact]
        public void ProgramKeysSelectExactlyOneProgram()
        {
            string part = NewPart();
            string first = CreateProgram(part, "M1");
            // With only one program matching the keys, the upload by keys attaches to it, as the
            // OwnerID shows.
            Assert.Equal(0, Upload(null, Keys(part, "M1"), "k.NC", 7, 7, 7));
            int result;
            Assert.Equal(first, Load("LoadProgramDocumentsByKeys", Keys(part, "M1"), out result).Single()["OwnerID"]);

            object outResult;
            var path = (string)CallOut("GetDownloadProgramDocumentPathByKeys", out outResult, Keys(part, "M1"), "k.NC", "31000", 0);
            Assert.Equal(new object[] { 0, new byte[] { 7, 7, 7 } }, new object[] { outResult, File.ReadAllBytes(path) });

            // 割付名 (NodeName) の違う同じキーのプログラムが増えると、割付名なしのキーは一つに決まらない (3)
            string second = CreateProgram(part, "M1", "002", "002");
            Assert.NotEqual(first, second);
            // Ambiguous keys return an empty list with result 3, and deleting by those keys is
            // refused with 3 as well.
            Assert.Empty(Load("LoadProgramDocumentsByKeys", Keys(part, "M1"), out result));
            Assert.Equal(3, result);
            Assert.Equal(3, Vsdd.Call("DeleteProgramDocumentByKeys", Keys(part, "M1"), "k.NC", "31000", "test-pc", "tester", "Tests"));
            // Keys with assignment "002" now match only the second program.
            Assert.Equal(0, Upload(null, Keys(part, "M1", "002"), "k.NC", 8));
            Assert.Equal(second, Load("LoadProgramDocumentsByKeys", Keys(part, "M1", "002"), out result).Single()["OwnerID"]);

            Assert.Equal(0, Vsdd.Call("DeleteProgramDocumentByKeys", Keys(part, "M1", "002"), "k.NC", "31000", "test-pc", "tester", "Tests"));
            // The second delete finds no document left and returns 2.
            Assert.Equal(2, Vsdd.Call("DeleteProgramDocumentByKeys", Keys(part, "M1", "002"), "k.NC", "31000", "test-pc", "tester", "Tests"));
            // The first program's document is untouched by everything done on the second program.
            Assert.Single(Load("LoadProgramDocumentsById", first, out result));
        }

        [Fact]
        public void MissingProgramsAndDocumentsAreReportedByResultCodes()
        {
            // ツールセットアップの無いプログラムID・キーは 1
            string unknown = Guid.NewGuid().ToString("N") + "p";
            string part = NewPart();
            int result;
            Load("LoadProgramDocumentsById", unknown, out result);
            Assert.Equal(1, result);
            Assert.Equal(1, Upload(unknown, null, "x.NC", 1));
            object outResult;
            Assert.Equal(1, CallOut("DownloadProgramDocumentById", out outResult, unknown, Guid.NewGuid().ToString("N") + "d", null));
            Assert.Null(CallOut("GetDownloadProgramDocumentPath", out outResult, unknown, Guid.NewGuid().ToString("N") + "d", 0));
            Assert.Equal(1, outResult);
            Assert.Null(CallOut("GetDownloadProgramDocumentPath2", out outResult, unknown, "x.NC", "31000", 0));
            Assert.Equal(1, outResult);
            Assert.Equal(1, Vsdd.Call("DeleteProgramDocumentById", unknown, "", "x.NC", "31000", "test-pc", "tester", "Tests"));
            Load("LoadProgramDocumentsByKeys", Keys(part, "M9"), out result);
            Assert.Equal(1, result);
            Assert.Equal(1, Upload(null, Keys(part, "M9"), "x.NC", 1));
            // The by-keys path command returns an empty string for a missing program, where the
            // by-id path commands return null.
            Assert.Equal("", CallOut("GetDownloadProgramDocumentPathByKeys", out outResult, Keys(part, "M9"), "x.NC", "31000", 0));
            Assert.Equal(1, outResult);

            // プログラムはあるが文書が無い: 2、同名の文書の再登録は拒否
            string programId = CreateProgram(part, "M1");
            // Once the program exists, a missing document gives 2 instead of 1.
            Assert.Equal(2, CallOut("DownloadProgramDocumentById", out outResult, programId, Guid.NewGuid().ToString("N") + "d", null));
            Assert.Null(CallOut("GetDownloadProgramDocumentPath", out outResult, programId, Guid.NewGuid().ToString("N") + "d", 0));
            Assert.Equal(2, outResult);
            Assert.Equal(0, Upload(programId, null, "x.NC", 1));
            // Uploading again under the same name does not return a code; it throws a
            // FaultException whose message says the document already exists.
            Assert.Contains("document already exists", Assert.ThrowsAny<FaultException>(() => Upload(programId, null, "x.NC", 2)).Message);
        }
    }
}
