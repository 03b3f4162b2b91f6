/*
 * Tests progress reporting through service commands, for bend schedule detail rows and for sheet
 * schedules kept in .scf documents. The bend tests use BendScheduleRows to create a schedule with
 * detail rows. After each status command they read back both the details and the schedule row, to
 * check that status and times flow from the details up to the schedule. The sheet tests use
 * SheetPlan: it creates a SCHEDULE and a SHEET component, attaches a .scf that names the sheet,
 * calls UpdateScheduleStatus, and then reads back the stored XML and the schedule's attributes. In
 * these commands 0 means success, and 1 is returned for an unknown or empty detail id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.Components.Persistences;
using Xunit;

namespace Fenvilin.VSDD.Tests
{
    /// <summary>
    /// J29 生産進捗: 曲げスケジュール明細の開始・結果・完了、シートスケジュール (.scf ドキュメント) の予実 (サービスのコマンド操作経由)
    /// </summary>
    public class ProductionProgressTests
    {
        [Fact]
        public void BendDataIsStartedResultedAndFinished()
        {
            // Two detail rows are created so that finishing the first one leaves the schedule
            // still in progress.
            var s = BendScheduleRows.Create(2);
            Assert.Equal(0, Vsdd.Call("UpdateBendScheduleStatusStart", s.DataIds[0]));
            var data = BendScheduleRows.Data(s.ScheduleId);
            var schedule = BendScheduleRows.Load(s.ScheduleId);
            // Starting one detail sets OperatingConditions to "9" on that detail and on the
            // schedule, and copies its start time to the schedule.
            Assert.Equal("9", data[0]["OperatingConditions"]);
            Assert.Equal("9", schedule["OperatingConditions"]);
            Assert.NotEqual("", data[0]["StartTime"]);
            Assert.Equal(data[0]["StartTime"], schedule["StartTime"]);

            // The two numbers are the non-defective and defective quantities, read back as "5" and
            // "1". Reporting a result also stamps an end time on the detail.
            Assert.Equal(0, Vsdd.Call("UpdateBendScheduleStatusResult", s.DataIds[0], 5, 1));
            data = BendScheduleRows.Data(s.ScheduleId);
            Assert.Equal(new[] { "5", "1" }, new[] { data[0]["NonDefectiveQuantity"], data[0]["DefectiveQuantity"] });
            Assert.NotEqual("", data[0]["EndTime"]);

            // 明細がすべて完了するとスケジュールも完了 (0)
            Assert.Equal(0, Vsdd.Call("UpdateBendScheduleStatusFinish", s.DataIds[0]));
            Assert.Equal("0", BendScheduleRows.Data(s.ScheduleId)[0]["OperatingConditions"]);
            // The schedule stays at "9" after the first finish, because the second detail is not
            // finished yet.
            Assert.Equal("9", BendScheduleRows.Load(s.ScheduleId)["OperatingConditions"]);
            Assert.Equal(0, Vsdd.Call("UpdateBendScheduleStatusFinish", s.DataIds[1]));
            Assert.Equal("0", BendScheduleRows.Load(s.ScheduleId)["OperatingConditions"]);
        }

        [Fact]
        public void FinishSetsAnEndTimeOnceAndRestartClearsIt()
        {
            var s = BendScheduleRows.Create(1);
            string id = s.DataIds[0];
            // Start and Finish are each checked with a random id and with an empty id, and both
            // commands answer 1 in every case.
            foreach (string command in new[] { "UpdateBendScheduleStatusStart", "UpdateBendScheduleStatusFinish" })
            {
                Assert.Equal(1, Vsdd.Call(command, Guid.NewGuid().ToString("N")));
                Assert.Equal(1, Vsdd.Call(command, ""));
            }
            // Result also answers 1 for an unknown id, without touching any row.
            Assert.Equal(1, Vsdd.Call("UpdateBendScheduleStatusResult", Guid.NewGuid().ToString("N"), 1, 0));

            // 終了時刻の無い明細の完了は終了時刻を記録する
            Vsdd.Call("UpdateBendScheduleStatusStart", id);
            Vsdd.Call("UpdateBendScheduleStatusFinish", id);
            var data = BendScheduleRows.Data(s.ScheduleId)[0];
            Assert.NotEqual("", data["EndTime"]);
            // When Finish records the end time, it is copied to the schedule row as well.
            Assert.Equal(data["EndTime"], BendScheduleRows.Load(s.ScheduleId)["EndTime"]);

            // 再開始は明細の終了時刻を消し、スケジュールを仕掛中に戻す
            Vsdd.Call("UpdateBendScheduleStatusStart", id);
            data = BendScheduleRows.Data(s.ScheduleId)[0];
            Assert.Equal("", data["EndTime"]);
            Assert.Equal("9", data["OperatingConditions"]);
            var schedule = BendScheduleRows.Load(s.ScheduleId);
            Assert.Equal("9", schedule["OperatingConditions"]);
            // The schedule's end time is cleared too, not only the detail's end time.
            Assert.Equal("", schedule["EndTime"]);
        }

        [Fact]
        public void SheetScheduleProgressIsWrittenToItsScfDocument()
        {
            // The .scf plans a quantity of 3 for the sheet.
            var plan = SheetPlan.Create(3);
            // The first argument is 0 for the start call and 1 for the result calls. The last two
            // arguments are the normal and error counts reported in that call.
            Vsdd.Call("UpdateScheduleStatus", 0, plan.ScheduleId, plan.SheetId, 0, 0);
            XmlNode result = plan.Result();
            // After the start, the Result node has EndStatus "1" and a start date, and the
            // schedule attribute Status becomes "1" with a StartTime.
            Assert.Equal("1", result.SelectSingleNode("EndStatus").InnerText);
            Assert.NotNull(result.SelectSingleNode("Dates/Process/Start/Date"));
            var attributes = plan.Attributes();
            Assert.Equal("1", attributes["Status"]);
            Assert.Contains("StartTime", attributes.Keys);
            // DueTime comes from the Due date and time written into the .scf. It is compared
            // through DateTime.ToString, so the expected text follows the current culture.
            Assert.Equal(new DateTime(2030, 1, 2, 10, 0, 0).ToString(), attributes["DueTime"]);

            // 一部の完了は途中 (2、アップロードで状態の属性も 2)、計画数に達すると終了 (3)
            Vsdd.Call("UpdateScheduleStatus", 1, plan.ScheduleId, plan.SheetId, 1, 1);
            result = plan.Result();
            Assert.Equal("2", result.SelectSingleNode("EndStatus").InnerText);
            Assert.Equal("2", plan.Attributes()["Status"]);
            Vsdd.Call("UpdateScheduleStatus", 1, plan.ScheduleId, plan.SheetId, 2, 0);
            result = plan.Result();
            Assert.Equal("3", result.SelectSingleNode("EndStatus").InnerText);
            // Counts add up across calls: normal 1 + 2 = 3 and error 1 + 0 = 1. The status "3"
            // appears once this total reaches the planned quantity.
            Assert.Equal(new[] { "3", "1", "4" }, new[] { "Normal", "Error", "Plan" }.Select(n => result.SelectSingleNode("Quantites/" + n).InnerText));
            Assert.NotNull(result.SelectSingleNode("Dates/Process/End/Date"));
            attributes = plan.Attributes();
            Assert.Equal("3", attributes["Status"]);
            Assert.Contains("EndTime", attributes.Keys);
        }

        [Fact]
        public void OnlyTheScheduleOwnScfIsUpdated()
        {
            // 別スケジュールのヘッダ ID を持つ .scf と、スケジュール以外のファイルタイプは変更しない
            var other = SheetPlan.Create(1, Guid.NewGuid().ToString("N"));
            // A random header id ties the .scf to some other schedule, so no Result node is
            // written into it.
            Vsdd.Call("UpdateScheduleStatus", 0, other.ScheduleId, other.SheetId, 0, 0);
            Assert.Null(other.Result());
            // File type 21200 instead of the default 21100: neither the document nor the Status
            // attribute is changed.
            var list = SheetPlan.Create(1, null, "21200");
            Vsdd.Call("UpdateScheduleStatus", 0, list.ScheduleId, list.SheetId, 0, 0);
            Assert.Null(list.Result());
            Assert.DoesNotContain("Status", list.Attributes().Keys);

            // 開始済みのシートの再開始は何も変えない
            var plan = SheetPlan.Create(2);
            Vsdd.Call("UpdateScheduleStatus", 0, plan.ScheduleId, plan.SheetId, 0, 0);
            // The whole XML, start date included, is captured so that the second start can be
            // shown to change nothing.
            string started = plan.Document().OuterXml;
            Vsdd.Call("UpdateScheduleStatus", 0, plan.ScheduleId, plan.SheetId, 0, 0);
            Assert.Equal(started, plan.Document().OuterXml);
        }

        /// <summary>
        /// シートスケジュールの部品と、シート 1 枚の予定を持つ .scf ドキュメント (CreateDocument コマンドで添付)。
        /// </summary>
        private class SheetPlan
        {
            /// <summary>
            /// CreateComponent returns paths, so the component ids needed in the .scf and in the
            /// command calls are looked up separately. DocumentPath is where the attached .scf can
            /// be downloaded from.
            /// </summary>
            public string SchedulePath, ScheduleId, SheetId, DocumentPath;

            /// <summary>
            /// headerId replaces the schedule id in the .scf header, so the document can point at
            /// another schedule. fileTypeNo sets both the document type and the suffix of
            /// DocumentPath.
            /// </summary>
            public static SheetPlan Create(int quantity, string headerId = null, string fileTypeNo = "21100")
            {
                string folder = Vsdd.NewName("plan");
                Vsdd.CreateFolder("", folder);
                var plan = new SheetPlan { SchedulePath = Vsdd.CreateComponent(folder, "plan", "SCHEDULE") };
                string sheet = Vsdd.CreateComponent(folder, "sheet", "SHEET");
                // A database connection is opened only to look up the two ids, and the finally
                // block disconnects even if a lookup throws.
                DBManager db = new DBManager(1, typeof(DBManager).Assembly);
                db.Connection();
                try
                {
                    plan.ScheduleId = db.GetServerHandlingComponent().FindComponentId(plan.SchedulePath);
                    plan.SheetId = db.GetServerHandlingComponent().FindComponentId(sheet);
                }
                finally
                {
                    db.DisConnection();
                }
                // The XML is written to a uniquely named temp file, uploaded with CreateDocument
                // under the schedule as "plan", and then the local file is deleted.
                string file = Path.Combine(Path.GetTempPath(), Vsdd.NewName("scf"));
                // The sheet ID links the .scf to the sheet passed to UpdateScheduleStatus, and the
                // Due date and time are what later appear as DueTime.
                File.WriteAllText(file, "<ScheduleTable><Header><ID>" + (headerId ?? plan.ScheduleId) + "</ID></Header><Sheet><ID>" + plan.SheetId
                    + "</ID><Quantity>" + quantity + "</Quantity><Dates><Due><Date>2030-01-02</Date><Time>10:00:00</Time></Due></Dates></Sheet></ScheduleTable>");
                Vsdd.Call("CreateDocument", new EntityKey(null, plan.SchedulePath), "plan", fileTypeNo, file, "", "pc", "tester", "Tests");
                File.Delete(file);
                // With the default type this gives the schedule path followed by \plan.21100.
                plan.DocumentPath = plan.SchedulePath + @"\plan." + fileTypeNo;
                return plan;
            }

            /// <summary>保管されている .scf を読む (DownloadDocument コマンド)。</summary>
            public XmlDocument Document()
            {
                var xml = new XmlDocument();
                // DownloadDocument returns the raw bytes, which are parsed from memory without
                // writing a file.
                xml.Load(new MemoryStream((byte[])Vsdd.Call("DownloadDocument", new EntityKey(null, DocumentPath))));
                return xml;
            }

            /// <summary>シートの実績 (Result) ノード。</summary>
            public XmlNode Result()
            {
                // Returns null when no Result node has been written, which the tests for documents
                // left unchanged rely on.
                return Document().SelectSingleNode("/ScheduleTable/Sheet/Result");
            }

            /// <summary>スケジュール部品の属性 (LoadAttributes コマンド)。</summary>
            public IDictionary<string, string> Attributes()
            {
                // Reads the attributes of the "Component" kind for the schedule component, as a
                // string dictionary.
                return (IDictionary<string, string>)Vsdd.Call("LoadAttributes", new EntityKey(null, SchedulePath), "Component");
            }
        }
    }
}
