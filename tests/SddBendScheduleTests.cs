/*
 * Exercises the vSDD bend schedule operations while SDD linking is switched on. The tests check
 * which edits, searches, renames, copies, deletes, reorderings and progress updates land in the
 * SDD schedule tables, and what happens to vSDD's own rows. The constructor builds one fixture per
 * test instance: an SDD schedule and a vSDD schedule with the same name. Each holds two data rows
 * paired by processing order (OrderNo in SDD, SddScheduleOrder in vSDD). The first row points at a
 * real vSDD component; the second only names a part. Dispose switches linking back off so later
 * tests don't run linked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Xunit;

namespace Fenvilin.VSDD.Tests
{
    /// <summary>
    /// J28/J29 曲げスケジュールの SDD 連携 (曲げスケジュール管理をSDD連携で動かす設定のとき)。
    /// SDD のスケジュールと、それに対応する vSDD のスケジュール (データの SddScheduleOrder = SDD の加工順) は
    /// 別製品が書くものなので、テストが SqlClient で書く。
    /// </summary>
    public class SddBendScheduleTests : IDisposable
    {
        /// <summary>曲げスケジュールの保存先: 曲げスケジュールフォルダ</summary>
        private const string BendFolderId = "scheduleBendllllllllllllllllllllf";

        /// <summary>
        /// The schedule name is the first nine characters of a Vsdd.NewName result. Tests derive
        /// further schedule names from it by appending one letter (R, C or x).
        /// </summary>
        private readonly string name = Vsdd.NewName("S").Substring(0, 9);
        private readonly string folder = Vsdd.NewName("f");
        /// <summary>
        /// part becomes a vSDD component and an SDD Parts row. sddOnlyPart is only written as a
        /// part name into the two schedule data tables.
        /// </summary>
        private readonly string part = Vsdd.NewName("p"), sddOnlyPart = Vsdd.NewName("q");
        /// <summary>
        /// Set in the constructor: partPath is the created component's path, scheduleId the vSDD
        /// schedule ID, and data1/data2 the vSDD ScheduleDataID values of the rows with order 1 and
        /// 2.
        /// </summary>
        private readonly string partPath, scheduleId, data1, data2;

        /// <summary>
        /// SDD連携を有効にし、2件のデータ (加工順1: vSDDにもある部品、2: SDDだけのパーツ) を持つスケジュールを SDD と vSDD に作る。
        /// </summary>
        public SddBendScheduleTests()
        {
            // Saves the integrated SDD server setting for the test server, then turns on
            // SDD-linked bend schedule operation; Dispose resets the latter to 0.
            SddDb.UseIntegratedSdd();
            Vsdd.Call("SaveSettingBendScheduleOperationWithSdd", 1);
            Vsdd.CreateFolder("", folder);
            partPath = Vsdd.CreateComponent(folder, part, "SEM");
            // Without dates or folder the SDD part still carries comment 'sdd part' and thickness
            // 1.6, which SearchScheduleData is expected to return as CommentCmp and Thickness for
            // data1.
            SddDb.AddPart(part, null, null, null);
            // Bend program for part on machine HG1, layout L1; it supplies the ProgramName NC1 and
            // PunchName PU1 that the search list reports for data1.
            SddDb.Execute("SDD", "INSERT INTO BendPrograms (PartName, MachineName, LayoutName, ProgramName, PunchNo, DaiNo) VALUES (@p, 'HG1', 'L1', 'NC1', 'PU1', 'DI1')", "@p", part);
            // SDD schedule header; WorkCenterNo 1 is what the WorkCenterNo condition in
            // SearchByConditionsTakesSddData matches.
            SddDb.Execute("SDD", "INSERT INTO BVSDD_SDD_SCHEDULE (ScheduleName, WorkCenterNo, MachineName) VALUES (@n, 1, 'HG1')", "@n", name);
            // The vSDD header is stored in the fixed bend folder under the same name as the SDD
            // header. Its OperatingConditions of 99 is expected to become 0 once linking is
            // switched off.
            scheduleId = ScheduleUtil.CreateScheduleId();
            SddDb.Execute("vSDD", @"INSERT INTO Schedules (ScheduleID, FolderID, ScheduleName, WorkCenterNo, WorkCenterName, MachineName, SelsavikType, Category, Comment, TopDeliveryDate, OperatingConditions, CreationTime, LastWriteTime)
VALUES (@s, @f, @n, 1, 'WC1', 'HG1', 0, 'Bending', '', '2030-01-02', 99, GETDATE(), GETDATE())", "@s", scheduleId, "@f", BendFolderId, "@n", name);
            // data1: order 1, quantity 5, delivery 2030-01-02, linked to the component ID. data2:
            // order 2, quantity 7, delivery 2030-01-03, with an empty component ID. The search
            // assertions filter on exactly these quantities and dates.
            data1 = AddData(1, Vsdd.ComponentId(partPath), part, 5, new DateTime(2030, 1, 2));
            data2 = AddData(2, "", sddOnlyPart, 7, new DateTime(2030, 1, 3));
        }

        public void Dispose()
        {
            Vsdd.Call("SaveSettingBendScheduleOperationWithSdd", 0);
        }

        /// <summary>
        /// Writes one matching pair of rows: an SDD row keyed by schedule name and OrderNo, and a
        /// vSDD row whose ScheduleOrder and SddScheduleOrder both equal order. Results and
        /// scheduled time start at 0, and the product number is "P" plus the order (order 2 gives
        /// "P2"). The returned vSDD ID is what the tests pass to the service.
        /// </summary>
        private string AddData(int order, string componentId, string partName, int quantity, DateTime deliveryDate)
        {
            SddDb.Execute("SDD", @"INSERT INTO BVSDD_SDD_SCHEDULE_DATA (ScheduleName, OrderNo, PartName, LayoutName, ProductNo, DeliveryDate, ProductQuantity, ScheduleTime, NonDefectiveQuantity, DefectiveQuantity)
VALUES (@n, @o, @p, 'L1', @pn, @d, @q, 0, 0, 0)", "@n", name, "@o", order, "@p", partName, "@pn", "P" + order, "@d", deliveryDate, "@q", quantity);
            string id = ScheduleUtil.CreateScheduleBendId();
            SddDb.Execute("vSDD", @"INSERT INTO ScheduleData (ScheduleDataID, ScheduleID, ComponentID, ProgramID, ScheduleOrder, MachineName, LayoutName, ProductionNumber, LotGroupNumber, LotNumber,
    ProductionQuantity, DeliveryDate, ScheduledTime, OperatingConditions, NonDefectiveQuantity, DefectiveQuantity, CreationTime, LastWriteTime, DataName, SddScheduleOrder)
VALUES (@id, @s, @c, '', @o, 'HG1', 'L1', @pn, '', '', @q, @d, 0, 99, 0, 0, GETDATE(), GETDATE(), @p, @o)",
                "@id", id, "@s", scheduleId, "@c", componentId, "@o", order, "@pn", "P" + order, "@q", quantity, "@d", deliveryDate, "@p", partName);
            return id;
        }

        /// <summary>SDD のスケジュールデータ (スケジュール名, 加工順, パーツ, 生産数, 運転条件, 良品数, 不良数, 開始, 終了) を加工順に。</summary>
        private static List<object[]> SddData(string scheduleName)
        {
            // Column positions the tests index by: 0 ScheduleName, 1 OrderNo, 2 PartName, 3
            // ProductQuantity, 4 OperatingCondition, 5 NonDefectiveQuantity, 6 DefectiveQuantity,
            // 7 StartTime, 8 EndTime.
            return SddDb.Rows("SDD", @"SELECT ScheduleName, OrderNo, PartName, ProductQuantity, OperatingCondition, NonDefectiveQuantity, DefectiveQuantity, StartTime, EndTime
FROM BVSDD_SDD_SCHEDULE_DATA WHERE ScheduleName = @n ORDER BY OrderNo", "@n", scheduleName);
        }

        private IDictionary<string, string> Data(IList<IDictionary<string, string>> list, string dataId)
        {
            // The search list carries public IDs, so the internal ID is converted with
            // ScheduleData.GetPublicId before matching. Single throws unless exactly one entry
            // matches.
            return list.Single(d => d["ScheduleDataID"] == ScheduleData.GetPublicId(dataId));
        }

        [Fact]
        public void LinkedScheduleDataIsEditedInSdd()
        {
            // A result of 0 marks success. The new quantity 9 must reach the SDD row, while the
            // vSDD row keeps its original 5.
            Assert.Equal(0, Vsdd.Call("UpdateBendScheduleData", new Dictionary<string, string> { { "ScheduleDataId", data1 }, { "ProductionQuantity", "9" }, { "DeliveryDate", "2030/02/01" } }));

            Assert.Equal(9, SddData(name)[0][3]);
            Assert.Equal(5, SddDb.Rows("vSDD", "SELECT ProductionQuantity FROM ScheduleData WHERE ScheduleDataID = @d", "@d", data1)[0][0]);
            // 一覧は SDD の値とパーツ・曲げ実行データの情報を重ねて返す
            var list = (IList<IDictionary<string, string>>)Vsdd.Call("SearchScheduleData", scheduleId);
            // The list overlays SDD quantity and date (in "u" form), the SDD part's comment and
            // thickness, and the SDD bend program's names onto the vSDD row.
            Assert.Equal(new[] { "9", "2030-02-01 00:00:00Z", "sdd part", "1.6", "NC1", "PU1", "99" },
                new[] { "ProductionQuantity", "DeliveryDate", "CommentCmp", "Thickness", "ProgramName", "PunchName", "OperatingConditions" }.Select(k => Data(list, data1)[k]));
            // data2 is listed even though it has no component.
            Assert.Equal(sddOnlyPart, Data(list, data2)["PartName"]);
            // 生産数を省けば納期だけが変わる
            Assert.Equal(0, Vsdd.Call("UpdateBendScheduleData", new Dictionary<string, string> { { "ScheduleDataId", data1 }, { "DeliveryDate", "2030/03/01" } }));
            Assert.Equal(9, SddData(name)[0][3]);
            Assert.Equal("2030-03-01 00:00:00Z", Data((IList<IDictionary<string, string>>)Vsdd.Call("SearchScheduleData", scheduleId), data1)["DeliveryDate"]);
        }

        [Fact]
        public void SearchByConditionsTakesSddData()
        {
            // Pins every search to this fixture's schedule name and flattens each result to
            // "Name:Quantity" so the assertions stay short.
            Func<Dictionary<string, string>, List<string>> search = conditions =>
            {
                conditions["ScheduleName"] = name;
                var list = (IList<IDictionary<string, string>>)Vsdd.Call("SearchScheduleData", conditions, 0);
                return list.Select(d => d["Name"] + ":" + d["ProductionQuantity"]).ToList();
            };
            // SDD だけのパーツのデータも SDD の検索結果から加わる
            Assert.Equal(new List<string> { part + ":5", sddOnlyPart + ":7" }, search(new Dictionary<string, string>()).OrderBy(x => x[0]).ToList());
            // Only data2 falls in the 2030-01-03 delivery range.
            Assert.Equal(new List<string> { sddOnlyPart + ":7" }, search(new Dictionary<string, string> { { "DeliveryDateFrom", "2030/01/03" }, { "DeliveryDateTo", "2030/01/03" } }));
            // The exact date 2030-01-02 selects data1, whose product number P1 also satisfies
            // "P?".
            Assert.Equal(new List<string> { part + ":5" }, search(new Dictionary<string, string> { { "DeliveryDate", "2030/01/02" }, { "ProductionNumber", "P?" } }));
            // A name prefix of sddOnlyPart plus "*" and work center 1 are expected to return only
            // data2.
            Assert.Equal(new List<string> { sddOnlyPart + ":7" }, search(new Dictionary<string, string> { { "PartsName", sddOnlyPart.Substring(0, 3) + "*" }, { "WorkCenterNo", "1" } }));
        }

        [Fact]
        public void LinkedScheduleIsRenamedCopiedAndDeletedInSdd()
        {
            // The lookup goes by SDD schedule name; an unknown name gives false.
            Assert.True((bool)Vsdd.Call("IsExistSddBendSchedule", name));
            Assert.False((bool)Vsdd.Call("IsExistSddBendSchedule", name + "x"));

            // Renaming moves both SDD data rows to the new name and leaves none under the old one.
            Vsdd.Call("UpdateBendScheduleName", scheduleId, name + "R");
            Assert.Empty(SddData(name));
            Assert.Equal(2, SddData(name + "R").Count);

            // 複写は運転結果を戻して複写する
            Vsdd.Call("UpdateBendScheduleStatusResult", data1, 4, 1);
            string copyId = (string)Vsdd.Call("CopyBendSchedule", scheduleId, name + "C");
            Assert.Equal(new[] { part, sddOnlyPart }, SddData(name + "C").Select(r => r[2]));
            Assert.Equal(0, SddData(name + "C")[0][5]);
            // Both copied vSDD rows keep a positive SddScheduleOrder, so the copy stays linked.
            Assert.Equal(2, SddDb.Rows("vSDD", "SELECT * FROM ScheduleData WHERE ScheduleID = @s AND SddScheduleOrder > 0", "@s", copyId).Count);

            // Deleting the renamed schedule removes its SDD header and data, and leaves the copy's
            // two rows untouched.
            Vsdd.Call("DeleteBendSchedule", scheduleId);
            Assert.Empty(SddData(name + "R"));
            Assert.Empty(SddDb.Rows("SDD", "SELECT * FROM BVSDD_SDD_SCHEDULE WHERE ScheduleName = @n", "@n", name + "R"));
            Assert.Equal(2, SddData(name + "C").Count);
        }

        [Fact]
        public void DataOrderChangesInSdd()
        {
            // The assertions expect the two rows to have swapped places: SDD lists data2's part
            // first, and data1's SddScheduleOrder becomes 2.
            Vsdd.Call("ChangeBendingScheduleDataOrder", "1", name, new Dictionary<string, int[]> { { data1, new[] { 1, 2, 1, 2 } }, { data2, new[] { 2, 1, 2, 1 } } });

            Assert.Equal(new[] { sddOnlyPart, part }, SddData(name).Select(r => r[2]));
            Assert.Equal(2, SddDb.Rows("vSDD", "SELECT SddScheduleOrder FROM ScheduleData WHERE ScheduleDataID = @d", "@d", data1)[0][0]);
            // 変更後も同じデータを指す
            Vsdd.Call("UpdateBendScheduleData", new Dictionary<string, string> { { "ScheduleDataId", data1 }, { "ProductionQuantity", "3" }, { "DeliveryDate", "2030/01/02" } });
            Assert.Equal(new object[] { part, 3 }, SddData(name)[1].Skip(2).Take(2));
        }

        [Fact]
        public void DeletedPartLeavesSddScheduleInStep()
        {
            // Deleting the linked component drops data1 from both sides.
            Vsdd.Call("DeleteComponent", new EntityKey(null, partPath), false, "pc", "u", "app");

            // SDD も vSDD も残りのデータの加工順を1から詰める
            Assert.Equal(new object[] { name, 1, sddOnlyPart }, SddData(name).Single().Take(3));
            // data2 moves from order 2 to 1 in vSDD as well, and updates through its ID still
            // reach the single remaining SDD row.
            Assert.Equal(1, SddDb.Rows("vSDD", "SELECT SddScheduleOrder FROM ScheduleData WHERE ScheduleDataID = @d", "@d", data2)[0][0]);
            Vsdd.Call("UpdateBendScheduleData", new Dictionary<string, string> { { "ScheduleDataId", data2 }, { "ProductionQuantity", "11" }, { "DeliveryDate", "2030/01/03" } });
            Assert.Equal(11, SddData(name).Single()[3]);
        }

        [Fact]
        public void ProductionProgressIsRecordedInSdd()
        {
            // Starting sets the SDD OperatingCondition to the value the assertion expects (9) and
            // writes StartTime, while EndTime stays NULL.
            Assert.Equal(0, Vsdd.Call("UpdateBendScheduleStatusStart", data1));
            object[] started = SddData(name)[0];
            Assert.Equal(9, started[4]);
            Assert.IsType<DateTime>(started[7]);
            Assert.Equal(DBNull.Value, started[8]);

            // After result (4 good, 1 defective) and finish, SDD holds condition 0, 4 and 1, plus
            // an EndTime.
            Assert.Equal(0, Vsdd.Call("UpdateBendScheduleStatusResult", data1, 4, 1));
            Assert.Equal(0, Vsdd.Call("UpdateBendScheduleStatusFinish", data1));
            object[] finished = SddData(name)[0];
            Assert.Equal(new object[] { 0, 4, 1 }, finished.Skip(4).Take(3));
            Assert.IsType<DateTime>(finished[8]);
            // vSDD のデータはそのまま
            Assert.Equal(new object[] { 99, 0 }, SddDb.Rows("vSDD", "SELECT OperatingConditions, NonDefectiveQuantity FROM ScheduleData WHERE ScheduleDataID = @d", "@d", data1)[0]);
        }

        [Fact]
        public void ScheduleListShowsSddProgress()
        {
            // Only data2 is started, so the list's StartTime must equal data2's SDD start time
            // formatted "u".
            Vsdd.Call("UpdateBendScheduleStatusStart", data2);
            var schedules = (IList<IDictionary<string, string>>)Vsdd.Call("SearchSchedules", new EntityKey(BendFolderId, null));
            IDictionary<string, string> schedule = schedules.Single(s => s["ScheduleName"] == name);
            Assert.Equal("9", schedule["OperatingConditions"]);
            Assert.Equal(((DateTime)SddData(name)[1][7]).ToString("u"), schedule["StartTime"]);
            // The SddOrderMax of "2" matches the fixture's two orders.
            Assert.Equal("2", schedule["SddOrderMax"]);
        }

        [Fact]
        public void SwitchingToVsddTakesOverSddResults()
        {
            // The SDD results recorded here are what switching off must carry over into vSDD.
            Vsdd.Call("UpdateBendScheduleStatusResult", data1, 4, 1);
            Vsdd.Call("UpdateBendScheduleStatusFinish", data1);

            // vSDD に切り替えると SDD の運転結果を vSDD に写し、SDD だけのパーツのデータは消して連携を外す
            Vsdd.Call("SaveSettingBendScheduleOperationWithSdd", 0);
            Assert.Equal(0, Vsdd.Call("LoadSettingBendScheduleOperationWithSdd"));
            // data1 gets condition 0, results 4 and 1, SddScheduleOrder 0 and ScheduleOrder 1. The
            // SDD-only row data2 is removed, and the schedule header's OperatingConditions becomes
            // 0.
            Assert.Equal(new object[] { 0, 4, 1, 0, 1 }, SddDb.Rows("vSDD", "SELECT OperatingConditions, NonDefectiveQuantity, DefectiveQuantity, SddScheduleOrder, ScheduleOrder FROM ScheduleData WHERE ScheduleDataID = @d", "@d", data1)[0]);
            Assert.Empty(SddDb.Rows("vSDD", "SELECT * FROM ScheduleData WHERE ScheduleDataID = @d", "@d", data2));
            Assert.Equal(0, SddDb.Rows("vSDD", "SELECT OperatingConditions FROM Schedules WHERE ScheduleID = @s", "@s", scheduleId)[0][0]);

            // 連携が無効なら SDD は使わない
            Assert.False((bool)Vsdd.Call("IsExistSddBendSchedule", name));
            // With linking off the update lands in vSDD (8) and the SDD row keeps 5.
            Vsdd.Call("UpdateBendScheduleData", new Dictionary<string, string> { { "ScheduleDataId", data1 }, { "ProductionQuantity", "8" }, { "DeliveryDate", "2030/01/02" } });
            Assert.Equal(8, SddDb.Rows("vSDD", "SELECT ProductionQuantity FROM ScheduleData WHERE ScheduleDataID = @d", "@d", data1)[0][0]);
            Assert.Equal(5, SddData(name)[0][3]);
        }
    }
}
