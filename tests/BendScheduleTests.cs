/*
 * Drives the bend-schedule commands of the service end to end and checks what they store. No
 * command creates a schedule, so each test first builds its own folder, schedule and detail rows
 * with BendScheduleRows.Create. It then calls commands through Vsdd.Call and reads the stored
 * state back with BendScheduleRows.Load and BendScheduleRows.Data. Create writes its rows through
 * a DBManager connection and commits them together, then hands back public IDs, which the command
 * calls take. The tests share one database, so the SDD test puts its setting back to 0 in a
 * finally block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Xunit;

namespace Fenvilin.VSDD.Tests
{
    /// <summary>
    /// J28 曲げスケジュール: 読込・コピー・移動・削除・名前/コメント/データ更新・順序変更・フォルダの確認・SDD連携設定 (サービスのコマンド操作経由)
    /// </summary>
    public class BendScheduleTests
    {
        /// <summary>曲げスケジュールフォルダのパス</summary>
        private const string BendRoot = "scheduleBendllllllllllllllllllll";

        [Fact]
        public void ScheduleIsCopiedMovedAndDeleted()
        {
            // Two details give quantities 10 and 20, which the copy check below expects back in
            // order.
            var s = BendScheduleRows.Create(2);
            // Looking the schedule up by folder ID and name must return the same public ScheduleID
            // that Create produced.
            var found = (IDictionary<string, string>)Vsdd.Call("LoadSchedulesFromFolderIdAndName", s.FolderId, s.Name);
            Assert.Equal(s.ScheduleId, found["ScheduleID"]);

            // コピー: 明細も新しい ID で複製され、未着手 (99) になる
            string copyName = Vsdd.NewName("C");
            // The command's result goes through Schedule.GetPublicId before use, because Load and
            // Data here are called with public IDs.
            string copyId = Schedule.GetPublicId((string)Vsdd.Call("CopyBendSchedule", s.ScheduleId, copyName));
            var copy = BendScheduleRows.Load(copyId);
            Assert.Equal(copyName, copy["ScheduleName"]);
            Assert.Equal(s.FolderId, copy["FolderID"]);
            Assert.Equal("99", copy["OperatingConditions"]);
            var copied = BendScheduleRows.Data(copyId);
            Assert.Equal(new[] { "10", "20" }, copied.Select(d => d["ProductionQuantity"]));
            // An empty intersection with the source's detail IDs shows the copy got new detail
            // rows rather than sharing the source's.
            Assert.Empty(copied.Select(d => d["ScheduleDataID"]).Intersect(s.DataIds));

            // 移動: 移動先の機械フォルダが作られる
            string wcName = Vsdd.NewName("wc");
            // The call takes the schedule, a target work-center number and a work-center name, and
            // returns true when the schedule was moved.
            Assert.True((bool)Vsdd.Call("MoveBendingSchedule", copyId, "77", wcName));
            // With number 77 the expected path is the bend root, a backslash, then the generated
            // work-center name followed by "(77)".
            string machinePath = BendRoot + @"\" + wcName + "(77)";
            // The folder list is read with an empty key and must now contain the machine folder
            // created by the move.
            Assert.Contains(machinePath, (IList<string>)Vsdd.Call("LoadBendingFolderPaths", new EntityKey(null, ""), true));
            var moved = BendScheduleRows.Load(copyId);
            Assert.Equal("77", moved["WorkCenterNo"]);
            Assert.Equal(wcName, moved["WorkCenterName"]);

            // 削除: スケジュールと明細、機械フォルダごとの削除
            Vsdd.Call("DeleteBendSchedule", s.ScheduleId);
            // A deleted schedule makes LoadSchedulesFromId fault with a message containing
            // "Schedule does not exist.", and its details are gone as well.
            Assert.Contains("Schedule does not exist.", Assert.ThrowsAny<FaultException>(() => BendScheduleRows.Load(s.ScheduleId)).Message);
            Assert.Empty(BendScheduleRows.Data(s.ScheduleId));
            // The copy now sits in the moved-to folder, so deleting that folder must also delete
            // the copy and remove its path from the folder list.
            Vsdd.Call("DeleteBendScheduleFolder", moved["FolderID"]);
            Assert.ThrowsAny<FaultException>(() => BendScheduleRows.Load(copyId));
            Assert.DoesNotContain(machinePath, (IList<string>)Vsdd.Call("LoadBendingFolderPaths", new EntityKey(null, ""), true));
        }

        [Fact]
        public void NameCommentAndDataUpdatesAreStored()
        {
            // Two details let the update below change the second one while the first keeps
            // quantity 10.
            var s = BendScheduleRows.Create(2);
            string name = Vsdd.NewName("R");
            // Updated and read back through separate commands, so the stored row is checked, not a
            // cached value.
            Vsdd.Call("UpdateBendScheduleName", s.ScheduleId, name);
            Vsdd.Call("UpdateBendScheduleComment", s.ScheduleId, "曲げ順確認");
            var loaded = BendScheduleRows.Load(s.ScheduleId);
            Assert.Equal(name, loaded["ScheduleName"]);
            Assert.Equal("曲げ順確認", loaded["Comment"]);

            // 数量・納期の更新。スケジュールの納期は明細の最も早い納期になる (納期の無いスケジュールでも)
            SddDb.Execute("vSDD", "UPDATE Schedules SET TopDeliveryDate = NULL WHERE ScheduleID = @id", "@id", Schedule.GetRealId(s.ScheduleId));
            // The key is spelled "ScheduleDataId" and the date is given with slashes; the stored
            // value is read back in year-month-day form with dashes.
            var info = new Dictionary<string, string> { { "ScheduleDataId", s.DataIds[1] }, { "ProductionQuantity", "7" }, { "DeliveryDate", "2020/01/02" } };
            // 0 means the detail was found and updated; an unknown detail gives 1 further down.
            Assert.Equal(0, Vsdd.Call("UpdateBendScheduleData", info));
            var data = BendScheduleRows.Data(s.ScheduleId);
            Assert.Equal("7", data[1]["ProductionQuantity"]);
            // StartsWith is used because the returned text can carry a time part after the date.
            Assert.StartsWith("2020-01-02", data[1]["DeliveryDate"]);
            Assert.Equal("10", data[0]["ProductionQuantity"]);
            // Create gave detail 1 tomorrow and detail 2 the day after; detail 2 now has an
            // earlier, past date, so it is the earliest and the schedule's top date takes it.
            Assert.StartsWith("2020-01-02", BendScheduleRows.Load(s.ScheduleId)["TopDeliveryDate"]);
            // 生産数を省けば納期だけが変わる
            Assert.Equal(0, Vsdd.Call("UpdateBendScheduleData", new Dictionary<string, string> { { "ScheduleDataId", s.DataIds[1] }, { "DeliveryDate", "2020/01/03" } }));
            data = BendScheduleRows.Data(s.ScheduleId);
            Assert.Equal("7", data[1]["ProductionQuantity"]);
            Assert.StartsWith("2020-01-03", data[1]["DeliveryDate"]);

            // 対象の明細が無ければ 1、必須の値が無ければエラー
            Assert.Equal(1, Vsdd.Call("UpdateBendScheduleData", new Dictionary<string, string> { { "ScheduleDataId", Guid.NewGuid().ToString("N") } }));
            // Missing or empty arguments fault, and each message names the argument as that
            // command spells it, so the casing differs from command to command.
            Assert.Contains("ScheduleDataId is empty.", Assert.ThrowsAny<FaultException>(() => Vsdd.Call("UpdateBendScheduleData", new Dictionary<string, string>())).Message);
            Assert.Contains("ScheduleId is empty.", Assert.ThrowsAny<FaultException>(() => Vsdd.Call("UpdateBendScheduleName", "", "x")).Message);
            Assert.Contains("name is empty.", Assert.ThrowsAny<FaultException>(() => Vsdd.Call("UpdateBendScheduleName", s.ScheduleId, "")).Message);
            Assert.Contains("ScheduleId is empty.", Assert.ThrowsAny<FaultException>(() => Vsdd.Call("UpdateBendScheduleComment", "", "x")).Message);
        }

        [Fact]
        public void DataOrderIsChangedAndDeletedDataCloseTheGap()
        {
            // Three details start at orders 1, 2 and 3, in the order of DataIds.
            var s = BendScheduleRows.Create(3);
            // Each detail maps to four numbers; the reversed result below shows that the second
            // number gives the new place, so detail 0 gets 3 and detail 2 gets 1.
            var orders = new Dictionary<string, int[]>
            {
                { s.DataIds[0], new[] { 1, 3, 0, 0 } }, { s.DataIds[1], new[] { 2, 2, 0, 0 } }, { s.DataIds[2], new[] { 3, 1, 0, 0 } },
            };
            // The order change addresses the schedule by work-center number and schedule name, not
            // by schedule ID.
            Vsdd.Call("ChangeBendingScheduleDataOrder", s.WcNo, s.Name, orders);
            // Data sorts by ScheduleOrder, so this checks the stored order values.
            Assert.Equal(new[] { s.DataIds[2], s.DataIds[1], s.DataIds[0] }, BendScheduleRows.Data(s.ScheduleId).Select(d => d["ScheduleDataID"]));

            // 明細の削除で順序が詰められ、最後の明細の削除でスケジュールも消える
            Vsdd.Call("DeleteBendScheduleData", s.DataIds[1]);
            var data = BendScheduleRows.Data(s.ScheduleId);
            Assert.Equal(new[] { s.DataIds[2], s.DataIds[0] }, data.Select(d => d["ScheduleDataID"]));
            // Removing the middle detail leaves orders 1 and 3, which are renumbered to 1 and 2.
            Assert.Equal(new[] { "1", "2" }, data.Select(d => d["ScheduleOrder"]));
            Vsdd.Call("DeleteBendScheduleData", s.DataIds[2]);
            Vsdd.Call("DeleteBendScheduleData", s.DataIds[0]);
            // Once all three details are deleted, loading the schedule faults, because deleting
            // the last detail removed the schedule too.
            Assert.ThrowsAny<FaultException>(() => BendScheduleRows.Load(s.ScheduleId));
        }

        [Fact]
        public void MoveToASameNameIsRefusedAndDeleteFindsTheName()
        {
            var a = BendScheduleRows.Create(1);
            // b shares a's name but gets its own new folder and random work center from Create.
            var b = BendScheduleRows.Create(1, name: a.Name);
            // Moving b to a's work center would put two schedules with the same name there, so the
            // move returns false and b's FolderID stays as it was.
            Assert.False((bool)Vsdd.Call("MoveBendingSchedule", b.ScheduleId, a.WcNo, a.WcName));
            Assert.Equal(b.FolderId, BendScheduleRows.Load(b.ScheduleId)["FolderID"]);
            // These messages use lower-camel argument names, unlike the update commands above.
            Assert.Contains("scheduleId is empty.", Assert.ThrowsAny<FaultException>(() => Vsdd.Call("MoveBendingSchedule", "", a.WcNo, a.WcName)).Message);
            Assert.Contains("workCenterNoTo is empty.", Assert.ThrowsAny<FaultException>(() => Vsdd.Call("MoveBendingSchedule", b.ScheduleId, "", a.WcName)).Message);
            Assert.Contains("ScheduleName is empty.", Assert.ThrowsAny<FaultException>(() => Vsdd.Call("CopyBendSchedule", a.ScheduleId, "")).Message);

            // 名前での削除は最初に見つかった 1 件、無い名前は何もしない
            Vsdd.Call("DeleteBendSchedule", Vsdd.NewName("none"), true);
            // a and b share the name, so each call removes one of them, and after two calls
            // neither loads.
            Vsdd.Call("DeleteBendSchedule", a.Name, true);
            Vsdd.Call("DeleteBendSchedule", a.Name, true);
            Assert.ThrowsAny<FaultException>(() => BendScheduleRows.Load(a.ScheduleId));
            Assert.ThrowsAny<FaultException>(() => BendScheduleRows.Load(b.ScheduleId));
        }

        [Fact]
        public void FoldersWithScheduledPartsAreDetected()
        {
            // top gets a schedule detail only in its subfolder; empty holds a component that no
            // schedule uses.
            string top = Vsdd.NewName("inc"), empty = Vsdd.NewName("empty");
            Vsdd.CreateFolder("", top);
            Vsdd.CreateFolder(top, "sub");
            Vsdd.CreateFolder("", empty);
            Vsdd.CreateComponent(empty, "free", "SEM");
            BendScheduleRows.Create(1, top + @"\sub");

            // The parent is true even though the detail sits in a subfolder, so the check covers
            // the folders below.
            Assert.True((bool)Vsdd.Call("IsIncludeBendScheduleDataInFolders", top));
            Assert.True((bool)Vsdd.Call("IsIncludeBendScheduleDataInFolders", top + @"\sub"));
            Assert.False((bool)Vsdd.Call("IsIncludeBendScheduleDataInFolders", empty));
            // An empty path and an unknown folder name both return false rather than fault.
            Assert.False((bool)Vsdd.Call("IsIncludeBendScheduleDataInFolders", ""));
            Assert.False((bool)Vsdd.Call("IsIncludeBendScheduleDataInFolders", Vsdd.NewName("none")));
        }

        [Fact]
        public void SddSettingIsSavedAndSddChecksStayOffByDefault()
        {
            // The default setting is 0, and no SDD bend schedule is reported for a name or for an
            // empty string.
            Assert.Equal(0, Vsdd.Call("LoadSettingBendScheduleOperationWithSdd"));
            Assert.False((bool)Vsdd.Call("IsExistSddBendSchedule", "S1"));
            Assert.False((bool)Vsdd.Call("IsExistSddBendSchedule", ""));
            // The finally block writes 0 back even when the assertion fails, so tests that run
            // later see the default setting.
            try
            {
                Vsdd.Call("SaveSettingBendScheduleOperationWithSdd", 1);
                Assert.Equal(1, Vsdd.Call("LoadSettingBendScheduleOperationWithSdd"));
            }
            finally
            {
                Vsdd.Call("SaveSettingBendScheduleOperationWithSdd", 0);
            }
            Assert.Equal(0, Vsdd.Call("LoadSettingBendScheduleOperationWithSdd"));
        }
    }

    /// <summary>
    /// テスト用の曲げスケジュール。スケジュールを作るコマンドは無いため、コード自身が書く行
    /// (SqlServerFolder.CreateBendScheduleFolder, SqlServerSchedules.Insert, SqlServerScheduleData.InsertToAllColumns) を登録する。
    /// ID は公開 ID。
    /// </summary>
    internal class BendScheduleRows
    {
        /// <summary>
        /// FolderId and ScheduleId hold public IDs; PartId is the ID FindComponentId returns for
        /// the created component.
        /// </summary>
        public string FolderId, ScheduleId, Name, WcNo, WcName, PartId;
        /// <summary>
        /// Public detail IDs in insertion order, which matches ScheduleOrder 1 to count.
        /// </summary>
        public List<string> DataIds = new List<string>();

        /// <summary>部品 1 個と、その部品の明細 count 件 (数量 10, 20, ...) を持つスケジュールを作る。</summary>
        public static BendScheduleRows Create(int count, string folder = null, string name = null)
        {
            // Without a folder, a new top-level folder is made to hold the part.
            if (folder == null)
            {
                folder = Vsdd.NewName("bend");
                Vsdd.CreateFolder("", folder);
            }
            string part = Vsdd.CreateComponent(folder, Vsdd.NewName("p"), "SEM");
            // Random.Next(1, 30000) gives 1 to 29999; name falls back to a new generated name when
            // null.
            var rows = new BendScheduleRows { Name = name ?? Vsdd.NewName("S"), WcNo = new Random().Next(1, 30000).ToString(), WcName = Vsdd.NewName("wc") };
            DBManager db = new DBManager(1, typeof(DBManager).Assembly);
            db.Connection();
            try
            {
                // Everything below runs on the one connection and is only visible after the
                // Commit.
                rows.PartId = db.GetServerHandlingComponent().FindComponentId(part);
                // The bend folder is made for this work-center number and name, and its stored ID
                // becomes the schedule's FolderID.
                string folderId = db.GetServerHandlingFolder().CreateBendScheduleFolder(rows.WcNo, rows.WcName);
                string scheduleId = ScheduleUtil.CreateScheduleId();
                // Schedule times are passed as DateTime.ToString() text, while the detail rows
                // below take DateTime values.
                string now = DateTime.Now.ToString();
                // TopDeliveryDate is tomorrow, the same as detail 1's delivery date, which is the
                // earliest.
                db.GetServerHandlingSchedules().Insert(new Hashtable
                {
                    { "@ScheduleID", scheduleId }, { "@FolderID", folderId }, { "@ScheduleName", rows.Name },
                    { "@WorkCenterNo", rows.WcNo }, { "@WorkCenterName", rows.WcName }, { "@MachineName", "M1" }, { "@SelsavikType", "1" },
                    { "@Category", "" }, { "@Comment", "" }, { "@TopDeliveryDate", DateTime.Today.AddDays(1).ToString() },
                    { "@OperatingConditions", "99" }, { "@CreationTime", now }, { "@LastWriteTime", now },
                });
                // Detail i gets order i, quantity 10 × i and delivery today plus i days; count 2
                // gives orders 1, 2 and quantities 10, 20, and count 0 writes a schedule with no
                // details.
                for (int i = 1; i <= count; i++)
                {
                    string id = ScheduleUtil.CreateScheduleBendId();
                    // The stored ID is written to the table, and its public form is kept for the
                    // tests.
                    rows.DataIds.Add(ScheduleData.GetPublicId(id));
                    db.GetServerHandlingScheduleData().InsertToAllColumns(new Dictionary<string, object>
                    {
                        { "@ScheduleDataID", id }, { "@ScheduleID", scheduleId }, { "@ComponentID", rows.PartId }, { "@ProgramID", "" },
                        { "@ScheduleOrder", i }, { "@MachineName", "M1" }, { "@LayoutName", "L1" }, { "@ProductionNumber", "" },
                        { "@LotGroupNumber", "" }, { "@LotNumber", "" }, { "@ProductionQuantity", 10 * i }, { "@DeliveryDate", DateTime.Today.AddDays(i) },
                        { "@ScheduledTime", 0 }, { "@ScheduledStartTime", DBNull.Value }, { "@ScheduledEndTime", DBNull.Value },
                        { "@OperatingConditions", 99 }, { "@StartTime", DBNull.Value }, { "@EndTime", DBNull.Value },
                        { "@NonDefectiveQuantity", 0 }, { "@DefectiveQuantity", 0 }, { "@CreationTime", DateTime.Now }, { "@LastWriteTime", DateTime.Now },
                        { "@DataName", "" }, { "@SddScheduleOrder", 0 },
                    });
                }
                // If any insert throws, Commit is skipped and the finally block still closes the
                // connection.
                db.Commit();
                // The IDs are converted to public form only after a successful commit.
                rows.FolderId = Folder.GetPublicId(folderId);
                rows.ScheduleId = Schedule.GetPublicId(scheduleId);
            }
            finally
            {
                db.DisConnection();
            }
            return rows;
        }

        /// <summary>スケジュールを読む (LoadSchedulesFromId コマンド)。</summary>
        public static IDictionary<string, string> Load(string scheduleId)
        {
            return (IDictionary<string, string>)Vsdd.Call("LoadSchedulesFromId", scheduleId);
        }

        /// <summary>スケジュールの明細を順序どおりに読む (SearchScheduleData コマンド)。</summary>
        public static List<IDictionary<string, string>> Data(string scheduleId)
        {
            // Rows are sorted here by parsing ScheduleOrder as an integer, so 10 sorts after 2; a
            // value that is not an integer makes int.Parse throw.
            return ((IList<IDictionary<string, string>>)Vsdd.Call("SearchScheduleData", scheduleId)).OrderBy(d => int.Parse(d["ScheduleOrder"])).ToList();
        }
    }
}
