/*
 * SddDb lets tests reach the databases directly. It reads the server name from the registry, saves
 * the integrated SDD server setting through the service, and runs parameterized SQL against the
 * "SDD" or "vSDD" catalog. Tests use it to write rows the other product normally writes and to
 * read back what the service wrote. Each Execute or Rows call opens and disposes its own
 * connection, so no connection is shared between calls. SddTests covers the integrated SDD setting
 * and connection, SearchSdd's result codes, change detection of geometry, BMF and unfold dates
 * against SDD, and sheet-to-part references with their states.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.ServiceModel;
using Fenvilin.VSDD.Commons;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Shell;
using Microsoft.Win32;
using Xunit;

namespace Fenvilin.VSDD.Tests
{
    /// <summary>
    /// SDD (別製品のデータベース、SQL Server の代替上の "SDD") のテスト用の入口。
    /// SDD の行 (パーツ・実行データ・スケジュール) は別製品が書くものなので、テストが SqlClient で書く。
    /// </summary>
    internal static class SddDb
    {
        /// <summary>SQL Server の代替 (レジストリの SqlServerName)。SDD も同じサーバーにある。</summary>
        public static string Server
        {
            // The registry key must exist; OpenSubKey returns null otherwise, and the GetValue
            // call then throws.
            get { return (string)Registry.LocalMachine.OpenSubKey(@"SOFTWARE\FENVILIN\VSDD Service").GetValue("SqlServerName"); }
        }

        /// <summary>クライアントと同じく連携SDDサーバー設定を保存する。</summary>
        public static void UseIntegratedSdd(string server = null)
        {
            // A null server falls back to the registry server, while an empty string is saved as
            // is; ChangeDetectionRules uses that as "not set". The credentials are the same fixed
            // pair that Open uses.
            Vsdd.Call("SaveIntegratedSDDServerSetting", new vSDDIntegratedSDDServerSetting { SDDServerName = server ?? Server, SqlServerLoginUser = "sdduser", SqlServerLoginPassword = "sddpass" });
        }

        /// <summary>データベースに SQL を実行する (パラメータは名前, 値の順)。</summary>
        public static int Execute(string database, string sql, params object[] nameValues)
        {
            // Returns the affected row count from ExecuteNonQuery.
            using (var connection = Open(database))
            {
                return Command(connection, sql, nameValues).ExecuteNonQuery();
            }
        }

        /// <summary>検索結果の行を返す。</summary>
        public static List<object[]> Rows(string database, string sql, params object[] nameValues)
        {
            var rows = new List<object[]>();
            using (var connection = Open(database))
            using (var reader = Command(connection, sql, nameValues).ExecuteReader())
            {
                while (reader.Read())
                {
                    // One array per row sized by FieldCount. GetValues keeps database types, so
                    // tests compare against boxed ints and DateTimes, and NULL arrives as
                    // DBNull.Value.
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
            }
            return rows;
        }

        /// <summary>SDD にパーツを登録する (形状・BMFの更新日時と格納フォルダ)。</summary>
        public static void AddPart(string partName, DateTime? iga, DateTime? bmf, string folder)
        {
            // Every part gets the same comment, material and thickness (1.6); null dates become
            // NULL through Command.
            Execute("SDD", "INSERT INTO Parts (PartName, Comment, MaterialName, Thickness, IgaUpdateTime, BmfUpdateTime) VALUES (@p, 'sdd part', 'SPCC', 1.6, @i, @b)",
                "@p", partName, "@i", iga, "@b", bmf);
            // A folder row is written only when a folder name is given;
            // SheetPartsReferencesFollowSdd reads it back as FolderPath.
            if (folder != null) Execute("SDD", "INSERT INTO PartFolders (PartName, FolderName) VALUES (@p, @f)", "@p", partName, "@f", folder);
        }

        private static SqlConnection Open(string database)
        {
            // Enlist = false keeps the connection out of any ambient System.Transactions
            // transaction.
            var connection = new SqlConnection(new SqlConnectionStringBuilder { DataSource = Server, InitialCatalog = database, UserID = "sdduser", Password = "sddpass", Enlist = false }.ConnectionString);
            connection.Open();
            return connection;
        }

        private static SqlCommand Command(SqlConnection connection, string sql, object[] nameValues)
        {
            var command = new SqlCommand(sql, connection);
            // nameValues alternates name and value and must have even length, or nameValues[i + 1]
            // goes out of range. A null value is replaced by DBNull.Value because AddWithValue
            // with null sends no value at all.
            for (int i = 0; i < nameValues.Length; i += 2) command.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1] ?? DBNull.Value);
            return command;
        }
    }

    /// <summary>
    /// J32 SDD 接続と連携SDDサーバー設定、J33 SDD との変更検知 (形状・BMF・展開図)、J34 シートとパーツの参照
    /// </summary>
    public class SddTests : IDisposable
    {
        /// <summary>曲げスケジュールのSDD連携を切っておく (他のテストに残さない)。</summary>
        public void Dispose()
        {
            // Several tests turn linking on or change the saved SDD server, and this resets the
            // linking flag after each test.
            Vsdd.Call("SaveSettingBendScheduleOperationWithSdd", 0);
        }

        [Fact]
        public void IntegratedSddSettingIsKeptAndConnects()
        {
            // Saves and reloads the setting to check that server, user and password round-trip
            // unchanged.
            SddDb.UseIntegratedSdd();
            var setting = (vSDDIntegratedSDDServerSetting)Vsdd.Call("LoadIntegratedSDDServerSetting");
            Assert.Equal(new[] { SddDb.Server, "sdduser", "sddpass" }, new[] { setting.SDDServerName, setting.SqlServerLoginUser, setting.SqlServerLoginPassword });

            // SDD連携の曲げスケジュール管理が無効なら接続しない
            Vsdd.Call("SaveSettingBendScheduleOperationWithSdd", 0);
            // Even with a server saved, no connection is made while SDD-linked bend scheduling is
            // 0; after switching to 1 it connects.
            Assert.False((bool)Vsdd.Call("WcfConnectSdd"));
            Vsdd.Call("SaveSettingBendScheduleOperationWithSdd", 1);
            Assert.Equal(1, Vsdd.Call("LoadSettingBendScheduleOperationWithSdd"));
            Assert.True((bool)Vsdd.Call("WcfConnectSdd"));
        }

        [Fact]
        public void SearchSddFindsPartAndProgramOfMachineAndLayout()
        {
            string folder = Vsdd.NewName("f"), part = Vsdd.NewName("p");
            Vsdd.CreateFolder("", folder);
            string id = Vsdd.ComponentId(Vsdd.CreateComponent(folder, part, "SEM"));
            // A bending setup on machine HG1, layout L1, with the program named after the part, is
            // saved for the component so that SearchSdd can find a program.
            var bend = new ProcessInformationData { InstanceName = "", MachineName = "HG1", ProcessName = "Bending", ProgramName = part, LayoutName = "L1" };
            object[] after;
            Vsdd.Call("SaveSddInsertoolSetup", new object[] { id, bend, new List<DocumentData>(), "pc", "u", "app" }, out after);

            // Builds the eleven SearchSdd arguments for one folder, name, program mode, machine
            // and layout. The out array is returned with slot 0 replaced by the result's text, so
            // one array holds both the result code and the outputs.
            Func<string, string, string, string, object[]> search = (name, prgMode, machine, layout) =>
            {
                object[] args = { new EntityKey(null, folder), name, "SEM", prgMode, machine, layout, "", "", "", "", "" };
                object result = Vsdd.Call("SearchSdd", args, out after);
                after[0] = result.ToString();
                return after;
            };
            object[] found = search(part, "1", "HG1", "L1");
            Assert.Equal("ExistProgram", found[0]);
            // Output slot 6 carries the found component ID.
            Assert.Equal(id, found[6]);
            Assert.Equal("000", found[10]);
            // Changing only the layout, machine or name in turn yields the matching "not exist"
            // code.
            Assert.Equal("NotExistSameLayout", search(part, "1", "HG1", "L2")[0]);
            Assert.Equal("NotExistSameMachine", search(part, "1", "HG2", "L1")[0]);
            Assert.Equal("NotExistPart", search(part + "x", "1", "HG1", "L1")[0]);
            // prgMode 2/3 は SDDBEND$機械$レイアウト 種別の部品を探す
            Assert.Equal("NotExistPart", search(part, "2", "HG1", "L1")[0]);
            // With prgMode 2 a SEM component alone isn't found; once a component of type
            // SDDBEND$HG1$L1 exists, the result becomes ExistOnlyPart.
            Vsdd.CreateComponent(folder, part, "SDDBEND$HG1$L1");
            Assert.Equal("ExistOnlyPart", search(part, "2", "HG1", "L1")[0]);
        }

        [Fact]
        public void NewerSddGeometryAndBmfAreReported()
        {
            SddDb.UseIntegratedSdd();
            string folder = Vsdd.NewName("f"), part = Vsdd.NewName("p");
            Vsdd.CreateFolder("", folder);
            string id = Vsdd.ComponentId(Vsdd.CreateComponent(folder, part, "SEM"));
            // Both SDD dates are an hour ahead of the component just created, so SDD counts as
            // newer.
            SddDb.AddPart(part, DateTime.Now.AddHours(1), DateTime.Now.AddHours(1), "SddFolder");

            // The result list starts with "1", followed by the IDs of components whose SDD date is
            // newer.
            Assert.Equal(new List<string> { "1", id }, Vsdd.Call("IsGeometryChange", new List<string> { id }));
            Assert.Equal(new List<string> { "1", id }, Vsdd.Call("IsPairedBmfChange", new List<string> { id }));
        }

        [Fact]
        public void ChangeDetectionRules()
        {
            SddDb.UseIntegratedSdd();
            string folder = Vsdd.NewName("f"), same = Vsdd.NewName("s"), flat = Vsdd.NewName("b"), none = Vsdd.NewName("n"), sheet = Vsdd.NewName("u");
            Vsdd.CreateFolder("", folder);
            string sameId = Vsdd.ComponentId(Vsdd.CreateComponent(folder, same, "SEM"));
            string flatId = Vsdd.ComponentId(Vsdd.CreateComponent(folder, flat, "SEM"));
            string noneId = Vsdd.ComponentId(Vsdd.CreateComponent(folder, none, "SEM"));
            string sheetId = Vsdd.ComponentId(Vsdd.CreateComponent(folder, sheet, "UTLX"));
            // 1分以内の差は同じ時刻、SDDに無いパーツ・SEMを持たない種別は対象外
            SddDb.AddPart(same, DateTime.Now.AddSeconds(30), null, null);
            SddDb.AddPart(sheet, DateTime.Now.AddHours(1), null, null);
            var ids = new List<string> { sameId, noneId, sheetId };
            Assert.Equal(new List<string> { "1" }, Vsdd.Call("IsGeometryChange", ids));

            // BMFはvSDDのフラット展開日時と比べる (BMFが無ければ対象外)
            SddDb.AddPart(flat, null, DateTime.Now.AddHours(1), null);
            // sameId has no BMF date and is skipped; flatId's BMF an hour ahead is reported.
            Assert.Equal(new List<string> { "1", flatId }, Vsdd.Call("IsPairedBmfChange", new List<string> { flatId, sameId }));
            // Moving the vSDD time two hours ahead, past the BMF's one hour, clears the change.
            Vsdd.Call("UpdateSemModelUpdateTime", flatId, "0", DateTime.Now.AddHours(2).ToString("u"));
            Assert.Equal(new List<string> { "1" }, Vsdd.Call("IsPairedBmfChange", new List<string> { flatId }));

            // 連携SDD未設定なら比較しない、接続できなければ "0"
            SddDb.UseIntegratedSdd("");
            Assert.Equal(new List<string> { "1" }, Vsdd.Call("IsGeometryChange", new List<string> { flatId }));
            SddDb.UseIntegratedSdd("127.0.0.1,1");
            Assert.Equal(new List<string> { "0" }, Vsdd.Call("IsPairedBmfChange", new List<string> { flatId }));
        }

        [Fact]
        public void UnfoldChangeCarriesSddFolderAndDates()
        {
            SddDb.UseIntegratedSdd();
            string folder = Vsdd.NewName("f"), part = Vsdd.NewName("p");
            Vsdd.CreateFolder("", folder);
            string id = Vsdd.ComponentId(Vsdd.CreateComponent(folder, part, "SEM"));
            DateTime iga = DateTime.Now.AddHours(1);
            SddDb.AddPart(part, iga, null, "SddFolder");

            // 引数のサーバー (パスワードは暗号化して渡す) に接続して比べる
            var result = (List<object>)Vsdd.Call("IsUnfoldChange", id, false, SddDb.Server, "sdduser", Encryption.Encrypt("sddpass"));
            Assert.Equal("1", result[0]);
            var change = (Dictionary<string, string>)result[1];
            Assert.Equal("SddFolder", change["SddFolderName"]);
            // SddModifyDate is the SDD geometry time formatted "u".
            Assert.Equal(iga.ToString("u"), change["SddModifyDate"]);
            Assert.Equal(SddDb.Server, change["SddServerName"]);
            Assert.Equal(folder, change["VsddFolder"]);
            Assert.Equal(Component.GetPublicId(id), change["VsddId"]);

            // 統合展開のほうが新しければ変更なし
            Vsdd.Call("UpdateSemModelUpdateTime", id, "1", DateTime.Now.AddHours(2).ToString("u"));
            Assert.Equal(new List<object> { "1" }, Vsdd.Call("IsUnfoldChange", id, false, "", "", ""));

            // フルパスのリストでは MOL か統合展開のある部品を調べる (無い部品は飛ばす)。SDD は引数で指定する
            string mol = Vsdd.CreateComponent(folder, part, "MOL");
            string full = vSDDPath.GetFullPath("pc", vSDDPath.ServiceName, mol);
            // The path to none.SEM has no component and is skipped, so the list holds "1" and one
            // dictionary, keyed by the MOL's full path.
            var list = (List<object>)Vsdd.Call("IsUnfoldChange", new List<string> { full, vSDDPath.GetFullPath("pc", vSDDPath.ServiceName, folder + @"\none.SEM") }, true, false, SddDb.Server, "sdduser", Encryption.Encrypt("sddpass"));
            Assert.Equal(2, list.Count);
            Assert.Equal(full, ((Dictionary<string, string>)list[1])["Key"]);
            Assert.Equal(Component.GetPublicId(Vsdd.ComponentId(mol)), ((Dictionary<string, string>)list[1])["VsddId"]);
            // SDD のフルパスは同名で最新の統合展開を持つ部品を調べ、vSDD のほうが新しいものを返す
            Assert.Single((List<object>)Vsdd.Call("IsUnfoldChange", new List<string> { vSDDPath.GetFullPath("pc", "SDD", part + ".SEM") }, false, false, SddDb.Server, "sdduser", Encryption.Encrypt("sddpass")));
            Vsdd.Call("UpdateSemModelUpdateTime", Vsdd.ComponentId(mol), "1", DateTime.Now.AddHours(3).ToString("u"));
            list = (List<object>)Vsdd.Call("IsUnfoldChange", new List<string> { vSDDPath.GetFullPath("pc", "SDD", part + ".SEM") }, false, false, SddDb.Server, "sdduser", Encryption.Encrypt("sddpass"));
            Assert.Equal(Vsdd.ComponentId(mol), ((Dictionary<string, string>)list[1])["VsddId"] + "c");
        }

        [Fact]
        public void SheetPartsReferencesFollowSdd()
        {
            // The sheet name keeps its .UTLX extension for the reference calls; GetElementTitle
            // gives the title used to create the component.
            string folder = Vsdd.NewName("f"), part = Vsdd.NewName("p"), sheet = Vsdd.NewName("s") + ".UTLX";
            Vsdd.CreateFolder("", folder);
            Vsdd.CreateComponent(folder, vSDDPath.GetElementTitle(sheet), "UTLX");
            // Fixed dates let the stored dates be compared exactly.
            DateTime iga = new DateTime(2024, 5, 6, 7, 8, 9), blank = new DateTime(2024, 1, 2, 3, 4, 5);
            SddDb.AddPart(part, iga, null, "SddFolder");
            SddDb.Execute("SDD", "INSERT INTO BlankPrograms (PartName, MachineName, UpdateTime) VALUES (@p, 'LC1', @t)", "@p", part, "@t", blank);
            var parts = new List<SheetComponentParts> { new SheetComponentParts { Component = part, DataName = part, Program = "LC1", Quantity = 2, ServerName = SddDb.Server } };
            // Registering takes UnfoldDate from the SDD part's IgaUpdateTime and ProgramDate from
            // the LC1 blank program, and stores IsVsdd false.
            Vsdd.Call("RegisterSheetPartsRef", sheet, folder, parts, SddDb.Server, "sdduser", "sddpass");

            var stored = (SheetComponentParts)((List<object>)Vsdd.Call("GetSheetPartsRef", sheet, folder))[0];
            Assert.Equal(new object[] { part, false, iga, blank, "LC1", 2 }, new object[] { stored.Component, stored.IsVsdd, stored.UnfoldDate, stored.ProgramDate, stored.MachineName, stored.Quantity });

            // While the SDD geometry time is unchanged the state is LatestVersion, with FolderPath
            // from PartFolders. Once the time moves an hour later it becomes
            // GeneratedBeforeLatestVer.
            var state = (SheetComponentParts)((List<object>)Vsdd.Call("IsComponentPartsChange", sheet, folder, SddDb.Server, "sdduser", "sddpass"))[0];
            Assert.Equal(SheetPartsState.LatestVersion, state.State);
            Assert.Equal("SddFolder", state.FolderPath);
            SddDb.Execute("SDD", "UPDATE Parts SET IgaUpdateTime = @t WHERE PartName = @p", "@t", iga.AddHours(1), "@p", part);
            state = (SheetComponentParts)((List<object>)Vsdd.Call("IsComponentPartsChange", sheet, folder, SddDb.Server, "sdduser", "sddpass"))[0];
            Assert.Equal(SheetPartsState.GeneratedBeforeLatestVer, state.State);
        }

        [Fact]
        public void SheetPartsRulesAndStates()
        {
            string folder = Vsdd.NewName("f"), part = Vsdd.NewName("p"), gone = Vsdd.NewName("g"), sheet = Vsdd.NewName("s") + ".UTLX";
            Vsdd.CreateFolder("", folder);
            Vsdd.CreateComponent(folder, vSDDPath.GetElementTitle(sheet), "UTLX");
            string vsddPart = Vsdd.ComponentId(Vsdd.CreateComponent(folder, part, "SEM"));
            string notSem = Vsdd.ComponentId(Vsdd.CreateComponent(folder, part, "ASSY"));
            SddDb.AddPart(part, null, null, null);
            // Expects registration of the two entries to fail with a FaultException and returns
            // its message.
            Func<SheetComponentParts, SheetComponentParts, string> register = (a, b) => Assert.ThrowsAny<FaultException>(() =>
                Vsdd.Call("RegisterSheetPartsRef", sheet, folder, new List<SheetComponentParts> { a, b }, SddDb.Server, "sdduser", "sddpass")).Message;

            var sddPart = new SheetComponentParts { Component = part, DataName = part, Quantity = 1 };
            Assert.Contains("duplication", register(sddPart, sddPart));
            Assert.Contains("Quantity", register(new SheetComponentParts { Component = vsddPart, DataName = part, IsVsdd = true }, sddPart));
            Assert.Contains("other than SEM", register(new SheetComponentParts { Component = notSem, DataName = part, IsVsdd = true, Quantity = 1 }, sddPart));
            // SDDに形状の無いパーツは登録できない
            Assert.Contains("GetSddigaModfyDate", register(sddPart, new SheetComponentParts { Component = vsddPart, DataName = part, IsVsdd = true, Quantity = 1 }));
            Assert.Empty((List<object>)Vsdd.Call("GetSheetPartsRef", sheet, folder));
            // SDDを指定しなければ、展開日の無いSDDパーツは登録できず、実行データの日付はSDDに無いときと同じになる
            Assert.Contains("GetSddigaModfyDate", Assert.ThrowsAny<FaultException>(() => Vsdd.Call("RegisterSheetPartsRef", sheet, folder, new List<SheetComponentParts> { sddPart }, "", "", "")).Message);
            string programSheet = Vsdd.NewName("s") + ".UTLX";
            Vsdd.CreateComponent(folder, vSDDPath.GetElementTitle(programSheet), "UTLX");
            Vsdd.Call("RegisterSheetPartsRef", programSheet, folder, new List<SheetComponentParts> { new SheetComponentParts { Component = gone, DataName = gone, Program = "LC1", Quantity = 1, UnfoldDate = DateTime.Now } }, "", "", "");
            Assert.Single((List<object>)Vsdd.Call("GetSheetPartsRef", programSheet, folder));

            var goneParts = new List<SheetComponentParts> { new SheetComponentParts { Component = gone, DataName = gone, Quantity = 1, UnfoldDate = DateTime.Now } };
            // gone has an UnfoldDate but no SDD row: it reports NotFound when an SDD is given and
            // NoData when none is.
            Vsdd.Call("RegisterSheetPartsRef", sheet, folder, goneParts, "", "", "");
            // SDDに無いパーツは NotFound、SDDを指定しなければ NoData
            var withSdd = (List<object>)Vsdd.Call("IsComponentPartsChange", sheet, folder, SddDb.Server, "sdduser", "sddpass");
            Assert.Equal(SheetPartsState.NotFound, ((SheetComponentParts)withSdd[0]).State);
            var withoutSdd = (List<object>)Vsdd.Call("IsComponentPartsChange", sheet, folder, "", "", "");
            Assert.Equal(SheetPartsState.NoData, ((SheetComponentParts)withoutSdd[0]).State);
        }
    }
}
