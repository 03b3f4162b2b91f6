/*
 * Drives document operations through the service's command calls and checks the results both in
 * the replies and in the vault directory on disk. Helpers create a new folder and a component,
 * then add documents from temp files holding known bytes, so each check compares exact byte
 * arrays. A document is addressed by an EntityKey carrying either a handle or a path of the form
 * owner\name.type. The tests cover upload replacing content, rename moving the vault file, listing
 * by path or ID, each download form, and refusals reported as FaultException messages. They also
 * cover type-based BMF and VCAM checks and schedule XML turned into attribute rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.ServiceModel;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.VsddWcfService;
using Xunit;

namespace Fenvilin.VSDD.Tests
{
    /// <summary>
    /// J11 文書: 作成・アップロード・ダウンロード (ストリーミング含む)・名前変更・添付ファイル一覧・BMF/VCAM の有無 (サービスのコマンド操作経由)
    /// </summary>
    public class DocumentTests
    {
        #region ヘルパー

        /// <summary>内容を書いた一時ファイルのパスを返す。</summary>
        internal static string TempFile(params byte[] bytes)
        {
            // GetTempFileName creates an empty file with a unique name, and WriteAllBytes then
            // replaces its content. The file is left in place.
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>保管庫 (MDBBasePath\Vault) にあるファイル (フォルダ名 owner の直下) を探す。無ければ null。</summary>
        internal static string VaultFile(string owner, string fileName)
        {
            // Searches every subdirectory of the vault for the file name and keeps the first whose
            // parent directory name begins with owner, so extra characters after the owner still
            // match. FirstOrDefault gives null when nothing matches.
            return Directory.GetFiles(vSDDInfo.VaultDirectoryPath, fileName, SearchOption.AllDirectories)
                .FirstOrDefault(f => Path.GetFileName(Path.GetDirectoryName(f)).StartsWith(owner));
        }

        /// <summary>部品に文書を作成し、部品IDを返す。</summary>
        private static string CreateDocument(string elementPath, string name, string type, params byte[] bytes)
        {
            object[] after;
            // The arguments go in an array with an out copy so the key the service fills in can be
            // read back from after[0]. The last three strings identify the caller. Tests is the
            // same name used to take the lock in RefusedDocumentRequests, where a caller with
            // different values is turned away.
            Vsdd.Call("CreateDocument", new object[] { new EntityKey(null, elementPath), name, type, TempFile(bytes), "comment", "test-pc", "tester", "Tests" }, out after);
            // The handle read back is the owner's ID: a component ID for a part and, as
            // DocumentOfAFolderLivesInTheFolderVault checks, the folder's ID for a folder.
            return ((IEntityKey)after[0]).Handle;
        }

        private static string NewPart(string type = "UTLX")
        {
            // Each part gets its own new top-level folder, so document lists and vault lookups see
            // only this test's files.
            string folder = Vsdd.NewName("docs");
            Vsdd.CreateFolder("", folder);
            return Vsdd.CreateComponent(folder, Vsdd.NewName("part"), type);
        }

        #endregion

        [Fact]
        public void DocumentIsStoredUploadedDownloadedAndRenamed()
        {
            string part = NewPart();
            CreateDocument(part, "memo", "90000", 1, 2, 3);
            // A document path is the owner path, a backslash, then name.type.
            string memo = part + @"\memo.90000";
            // The vault copy, found under the directory named after the element, holds exactly the
            // bytes of the source file.
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(VaultFile(vSDDPath.GetElementName(part), "memo.90000")));

            // The replacement bytes include 0 and 255, so any byte altered on the way through
            // would show.
            Vsdd.Call("UploadDocument", new EntityKey(null, memo), TempFile(0, 255, 7, 10));
            // The streamed download must return the uploaded bytes, not the ones given at
            // creation.
            Assert.Equal(new byte[] { 0, 255, 7, 10 }, Vsdd.Stream("DownloadDocument", new EntityKey(null, memo), true));

            // Rename takes the new name and type separately and returns the new full path.
            Assert.Equal(part + @"\memo2.90001", Vsdd.Call("RenameDocument", new EntityKey(null, memo), "memo2", "90001"));
            var keys = (IList<IEntityKey>)Vsdd.Call("GetAttachedFileEntityKeyListByPath", part);
            // Only the renamed document is listed; the old name is gone from the list.
            Assert.Equal(new[] { part + @"\memo2.90001" }, keys.Select(k => k.Path));
            Assert.Equal(new byte[] { 0, 255, 7, 10 }, Vsdd.Stream("DownloadDocument", new EntityKey(null, part + @"\memo2.90001"), true));
            // The old vault file no longer exists, so rename moves the file rather than copying
            // it.
            Assert.Null(VaultFile(vSDDPath.GetElementName(part), "memo.90000"));
        }

        [Fact]
        public void FileUploadedToTheServerIsTheUploadDocumentSource()
        {
            string part = NewPart();
            CreateDocument(part, "memo", "90000", 1);
            // UploadFile is called on a service object created here rather than through Vsdd.Call.
            // UploadDocument accepts the path it returns as a source, just like a local temp file.
            string path = new VsddWcfService.VsddWcfService().UploadFile("memo.bin", new byte[] { 4, 0, 200 });
            Vsdd.Call("UploadDocument", new EntityKey(null, part + @"\memo.90000"), path);
            // This download form returns the bytes as the call's result.
            Assert.Equal(new byte[] { 4, 0, 200 }, Vsdd.Call("DownloadDocument", new EntityKey(null, part + @"\memo.90000")));
        }

        [Fact]
        public void EveryDownloadFormReturnsTheVaultBytes()
        {
            string part = NewPart();
            string componentId = CreateDocument(part, "drawing", "10001", 5, 4, 3, 2, 1);
            CreateDocument(part, "note", "90000", 9);

            // ID 指定の一覧 (公開IDでも同じ)。文書の実IDで取り出す
            var keys = (IList<IEntityKey>)Vsdd.Call("GetAttachedFileEntityKeyListByID", componentId.Substring(0, 32));
            IEntityKey drawing = keys.Single(k => k.Path == part + @"\drawing.10001");
            // Both documents of the part are listed: the drawing and the note.
            Assert.Equal(2, keys.Count);
            // A key with only a handle and a null path is enough to find the document.
            Assert.Equal(new byte[] { 5, 4, 3, 2, 1 }, Vsdd.Call("DownloadDocument", new EntityKey(drawing.Handle, null)));

            string target = Path.GetTempFileName();
            // Given a target path, the same command writes the bytes into that file.
            Vsdd.Call("DownloadDocument", new EntityKey(drawing.Handle, null), target);
            Assert.Equal(new byte[] { 5, 4, 3, 2, 1 }, File.ReadAllBytes(target));

            object[] after;
            // The out array lets the reply fill the second argument. Given null, after[1] comes
            // back as the document's type, 10001, and the returned path holds its bytes.
            var path = (string)Vsdd.Call("GetDownloadDocumentPath", new object[] { new EntityKey(null, drawing.Path), null }, out after);
            Assert.Equal("10001", after[1]);
            Assert.Equal(new byte[] { 5, 4, 3, 2, 1 }, File.ReadAllBytes(path));
            // This form takes a component ID and a type. Only the note has type 90000, so its
            // one-byte file is returned.
            Assert.Equal(new byte[] { 9 }, File.ReadAllBytes((string)Vsdd.Call("GetDownloadDocumentPath", componentId, "90000")));
        }

        [Fact]
        public void DocumentOfAFolderLivesInTheFolderVault()
        {
            string folder = Vsdd.NewName("fdocs");
            string folderId = Vsdd.CreateFolder("", folder);
            // For a folder owner, the returned ID is the folder's own ID.
            Assert.Equal(folderId, CreateDocument(folder, "spec", "90000", 1));
            Vsdd.Call("UploadDocument", new EntityKey(null, folder + @"\spec.90000"), TempFile(2, 2));
            Assert.Equal(folder + @"\spec2.90000", Vsdd.Call("RenameDocument", new EntityKey(null, folder + @"\spec.90000"), "spec2", "90000"));
            // A folder's vault directory name starts with the folder name plus .FOLDER. It holds
            // the renamed file with the uploaded bytes.
            Assert.Equal(new byte[] { 2, 2 }, File.ReadAllBytes(VaultFile(folder + ".FOLDER", "spec2.90000")));
            Assert.Equal(new byte[] { 2, 2 }, Vsdd.Call("DownloadDocument", new EntityKey(null, folder + @"\spec2.90000")));
        }

        [Fact]
        public void RefusedDocumentRequests()
        {
            string part = NewPart();
            string componentId = CreateDocument(part, "memo", "90000", 1);
            string file = TempFile(1);
            // Runs one command, requires a FaultException or a subclass, and returns its message,
            // so each refusal is checked by a fragment of text.
            Func<string, object[], string> fault = (command, args) => Assert.ThrowsAny<FaultException>(() => Vsdd.Call(command, args)).Message;

            // The same name and type on the same part is refused.
            Assert.Contains("document already exists", fault("CreateDocument", new object[] { new EntityKey(null, part), "memo", "90000", file, "", "test-pc", "tester", "Tests" }));
            // The part path with an extra character matches no component.
            Assert.Contains("component is not found", fault("CreateDocument", new object[] { new EntityKey(null, part + "x"), "memo", "90000", file, "", "test-pc", "tester", "Tests" }));
            // A fresh GUID in N form plus a suffix letter, so no document can have this handle.
            Assert.Contains("document not found", fault("DownloadDocument", new object[] { new EntityKey(Guid.NewGuid().ToString("N") + "d", null) }));
            // Rename and upload both refuse a document name that was never created.
            Assert.Contains("document is not found", fault("RenameDocument", new object[] { new EntityKey(null, part + @"\none.90000"), "x", "90000" }));
            Assert.Contains("document is not found", fault("UploadDocument", new object[] { new EntityKey(null, part + @"\none.90000"), file }));

            // 他のクライアントがロックした部品には追加できない (ロックした本人は追加できる)
            Vsdd.Call("LockComponent", componentId, "Tests");
            try
            {
                // This caller differs from the lock holder in all three identifying strings, so
                // the add is refused.
                Assert.Contains("COMPONENT_LOCK_ANOTHERLOCK", fault("CreateDocument", new object[] { new EntityKey(null, part), "other", "90000", file, "", "other-pc", "other", "Other" }));
                CreateDocument(part, "mine", "90000", 1);
            }
            finally
            {
                // Unlocked in finally so a failed check does not leave the component locked.
                Vsdd.Call("UnLockComponent", componentId, "Tests");
            }
            // Only memo and mine are listed; the refused document was never added.
            Assert.Equal(2, ((IList<IEntityKey>)Vsdd.Call("GetAttachedFileEntityKeyListByPath", part)).Count);
        }

        [Fact]
        public void BmfAndVcamListsFollowTheDocumentTypes()
        {
            // Both parts are SEM components; only their documents differ.
            string withBoth = NewPart("SEM"), withNeither = NewPart("SEM");
            // unfold.BMF with type 12000 counts as a BMF. The first 32 characters of the owner's
            // ID key the result dictionaries.
            string a = CreateDocument(withBoth, "unfold.BMF", "12000", 1).Substring(0, 32);
            CreateDocument(withBoth, "path.VCAM", "21000", 1);
            // VCAM は種別 21000/22000/23000 で名前が .VCAM のものだけ
            string b = CreateDocument(withNeither, "path.VCAM", "90000", 1).Substring(0, 32);
            // path.VCAM above has the wrong type, and path.TXT has a VCAM type but the wrong name,
            // so each fails one of the two rules.
            CreateDocument(withNeither, "path.TXT", "22000", 1);

            // An empty ID is accepted and answers false rather than failing.
            var bmf = (Dictionary<string, object>)Vsdd.Call("GetBmfFileStatusCheckList", new List<string> { a, b, "" });
            Assert.Equal(new object[] { true, false, false }, new[] { bmf[a], bmf[b], bmf[""] });
            var vcam = (Dictionary<string, object>)Vsdd.Call("GetListHasVcamFile", new List<string> { a, b });
            Assert.Equal(new object[] { true, false }, new[] { vcam[a], vcam[b] });
        }

        [Fact]
        public void UploadedScheduleSetsTheResultAttributes()
        {
            string part = NewPart("SHEET");
            string componentId = CreateDocument(part, "schedule", "21100", 0);
            // Reads attributes 10 to 13 of the component in number order. Each row comes back as
            // number,value, and rows are joined with spaces.
            Func<string> attributes = () => string.Join(" ", Vsdd.Query("SELECT SchemaAttributeNo, AttributeValue FROM Attributes WHERE OwnerID = @id AND SchemaAttributeNo BETWEEN 10 AND 13 ORDER BY SchemaAttributeNo", componentId));
            // Each upload replaces the schedule document's content from a UTF-8 temp file.
            Action<string> upload = xml => Vsdd.Call("UploadDocument", new EntityKey(null, part + @"\schedule.21100"), TempFile(System.Text.Encoding.UTF8.GetBytes(xml)));

            // 全シートが完了 (3): 状態・期限・開始 (最も早い)・終了 (最も遅い)
            upload("<ScheduleTable>" +
                   "<Sheet><Dates><Due><Date>2026/03/01</Date><Time>17:00</Time></Due></Dates><Result><EndStatus>3</EndStatus><Dates><Process>" +
                   "<Start><Date>2026/02/01</Date><Time>08:30</Time></Start><End><Date>2026/02/01</Date><Time>12:00</Time></End></Process></Dates></Result></Sheet>" +
                   "<Sheet><Result><EndStatus>3</EndStatus><Dates><Process>" +
                   "<Start><Date>2026/02/02</Date><Time>09:00</Time></Start><End><Date>2026/02/03</Date><Time>10:15</Time></End></Process></Dates></Result></Sheet>" +
                   "</ScheduleTable>");
            // Traced: both sheets end with status 3, so 10 is 3. Attribute 11 comes from the only
            // sheet with a due time. Attribute 12 is the earlier of the two starts, and 13 is the
            // later of the two ends, which is the second sheet's end.
            Assert.Equal("10,3 11,2026/03/01 17:00 12,2026/02/01 08:30 13,2026/02/03 10:15", attributes());

            // 未着手 (0): 状態だけが残る
            upload("<ScheduleTable><Sheet><Result><EndStatus>0</EndStatus></Result></Sheet></ScheduleTable>");
            // Attributes 11 to 13 are removed rather than kept from the previous upload.
            Assert.Equal("10,0", attributes());
        }
    }
}
