/*
 * Tests the where-used searches. These find schedules whose file lists a sheet's ID, parts with
 * bend schedule data either directly or through an assembly's child, and robot bend parts by their
 * program line. They also find parts placed on a sheet, which needs the service running under
 * mono-service. Each test works in its own folder from SearchData.Folder and compares only results
 * under it, so data from other tests is ignored. Bend schedule rows are inserted directly through
 * DBManager rather than through a command.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.ServiceModel;
using System.Threading;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.VsddWcfService;
using Xunit;

namespace Fenvilin.VSDD.Tests
{
    /// <summary>
    /// J23 使用先の検索: シートを参照するスケジュール、曲げスケジュールに割り付けられた部品、ロボット曲げの部品 (サービスのコマンド操作経由)
    /// </summary>
    public class WhereUsedTests
    {
        /// <summary>スケジュール (SCH) を作り、シートの ID を並べたスケジュールファイルを図書として登録する。</summary>
        private static string Schedule(string folder, string title, string fileType, params string[] sheetIds)
        {
            // Creates an SCH part and registers a document whose XML ScheduleTable holds one Sheet
            // element for each ID given.
            string path = Vsdd.CreateComponent(folder, title, "SCH");
            // Two IDs, for example, produce two Sheet elements joined with no separator.
            string sheets = string.Concat(sheetIds.Select(id => "<Sheet><ID>" + id + "</ID><Name>s</Name><Status>0</Status></Sheet>"));
            SearchData.Document(path, title, fileType, "<ScheduleTable>" + sheets + "</ScheduleTable>");
            return path;
        }

        /// <summary>曲げスケジュールデータの行を、スケジュールデータのハンドラ (IDbScheduleData.Insert) で登録する。</summary>
        private static void BendScheduleData(string componentId)
        {
            // Opens its own database connection, commits only after a successful insert, and
            // always disconnects in finally.
            var db = new DBManager(1, typeof(DBManager).Assembly);
            db.Connection();
            try
            {
                var keys = new Hashtable();
                foreach (string key in new[] { "@ScheduleOrder", "@ProductionQuantity", "@ScheduledTime", "@OperatingConditions",
                    "@NonDefectiveQuantity", "@DefectiveQuantity", "@SddScheduleOrder", "@ProgramID", "@MachineName", "@LayoutName",
                    "@ProductionNumber", "@LotGroupNumber", "@LotNumber", "@DataName" })
                {
                    // Every other field is set to "0" because the search only needs a row linked
                    // to the component.
                    keys[key] = "0";
                }
                // A new GUID for each call keeps the schedule data and schedule IDs unique across
                // rows.
                keys["@ScheduleDataID"] = System.Guid.NewGuid().ToString("N") + "b";
                keys["@ScheduleID"] = System.Guid.NewGuid().ToString("N") + "s";
                keys["@ComponentID"] = componentId;
                keys["@DeliveryDate"] = keys["@CreationTime"] = keys["@LastWriteTime"] = "2020/01/01 00:00:00";
                // Insert returns the number of rows written, which must be exactly one.
                Assert.Equal(1, db.GetServerHandlingScheduleData().Insert(keys));
                db.Commit();
            }
            finally
            {
                db.DisConnection();
            }
        }

        [Fact]
        public void SchedulesReferringToASheetAreFound()
        {
            string folder = SearchData.Folder();
            string sheet = Vsdd.CreateComponent(folder, "sheet", "SHEET"), other = Vsdd.CreateComponent(folder, "other", "SHEET");
            // The schedule files list only the first 32 characters of the sheet's ID.
            string sheetId = SearchData.Id(sheet).Substring(0, 32);
            // The punch schedule lists the ID in upper case and is still found, so the match
            // ignores case.
            string punch = Schedule(folder, "punch", "22100", sheetId.ToUpper());
            // The laser schedule lists another sheet first and is still found through its second
            // entry.
            string laser = Schedule(folder, "laser", "21100", SearchData.Id(other).Substring(0, 32), sheetId);
            // This schedule refers only to the other sheet, so it is not in the expected result.
            Schedule(folder, "unrelated", "23100", SearchData.Id(other).Substring(0, 32));

            var found = (IList<string>)Vsdd.Call("GetRefarenceSchedulePaths", new List<string> { sheet });
            // Results are filtered to this test's folder and sorted, so neither other data nor the
            // return order affects the comparison.
            Assert.Equal(new[] { laser, punch }, found.Where(path => path.StartsWith(folder + @"\")).OrderBy(path => path));
        }

        [Fact]
        public void ScheduleFilesThatAreNotSchedulesOrNotReadableAreSkipped()
        {
            string folder = SearchData.Folder();
            string sheet = Vsdd.CreateComponent(folder, "sheet", "SHEET");
            string sheetId = SearchData.Id(sheet).Substring(0, 32);
            // This schedule lists the sheet ID but has a file type unlike those of the found
            // schedules, and it is skipped.
            Schedule(folder, "wrongtype", "30000", sheetId);
            string broken = Vsdd.CreateComponent(folder, "broken", "SCH");
            // The document contains the sheet ID in plain text but is not XML, and it is skipped
            // instead of making the search fail.
            SearchData.Document(broken, "broken", "21100", "not xml " + sheetId);

            Assert.DoesNotContain((IList<string>)Vsdd.Call("GetRefarenceSchedulePaths", new List<string> { sheet }), path => path.StartsWith(folder + @"\"));
        }

        [Fact]
        public void PartsAssignedToABendScheduleAreFoundAlsoThroughTheirAssembly()
        {
            string folder = SearchData.Folder();
            string assigned = Vsdd.CreateComponent(folder, "assigned", "SEM"), free = Vsdd.CreateComponent(folder, "free", "SEM");
            string assy = Vsdd.CreateComponent(folder, "assy", "ASSY");
            // An EntityKey with an ID and a null path creates the child under the assembly, and
            // its path is built from the assembly's path.
            Vsdd.Call("CreateComponent", new EntityKey(SearchData.Id(assy), null), "child", "SEM", "", "comment");
            string child = assy + @"\child.SEM";
            BendScheduleData(SearchData.Id(assigned));
            BendScheduleData(SearchData.Id(child));

            // Only the part with bend schedule data is returned, not the free one.
            Assert.Equal(new[] { assigned }, Vsdd.Call("SearchPartAssignedBendSchedule", new List<string> { assigned, free }));
            // アセンブリは子部品の割付けで見つかる (返るのは子部品のパス)
            Assert.Equal(new[] { child }, Vsdd.Call("SearchPartAssignedBendSchedule", new List<string> { assy }));
            // An empty input list gives an empty result.
            Assert.Empty((IList<string>)Vsdd.Call("SearchPartAssignedBendSchedule", new List<string>()));
        }

        [Fact]
        public void RobotBendPartsAreThoseWithALineOneOrTwoProgram()
        {
            string folder = SearchData.Folder();
            string line1 = folder + @"\line1.SEM", line2 = folder + @"\line2.SEM", press = folder + @"\press.SEM";
            // line1 and line2 are given "1" and "2" as the last argument while press has none, and
            // only the first two are returned.
            SearchData.Part(folder, "line1", "SEM", "", "Bending", "HG-R", "R1", "1");
            SearchData.Part(folder, "line2", "SEM", "", "Bending", "HG-R", "R2", "2");
            SearchData.Part(folder, "press", "SEM", "B1", "Bending", "HG1003", "P1");

            Assert.Equal(new[] { line1, line2 }, ((IList<string>)Vsdd.Call("SearchRobotBendSem", new List<string> { line1, press, line2 })).OrderBy(path => path));
            // A path with no part behind it returns nothing.
            Assert.Empty((IList<string>)Vsdd.Call("SearchRobotBendSem", new List<string> { folder + @"\none.SEM" }));
        }

        [Fact]
        public void PartsPlacedOnASheetAreFoundByTheRunningService()
        {
            string folder = SearchData.Folder();
            string placed = Vsdd.CreateComponent(folder, "placed", "SEM"), free = Vsdd.CreateComponent(folder, "free", "SEM");
            string sheet = Vsdd.CreateComponent(folder, "sheet", "SHEET");
            SearchData.Document(sheet, "sheet.VCAM", "21000", "<Cam><Part><DataName>placed</DataName><Path>" + placed + "</Path></Part></Cam>");

            // CamHandler2.exe (VCAM 解析) はサービスのプログラムの隣から起動されるため、mono-service で動くサービスに問い合わせる
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            string lockFile = Path.Combine(Path.GetTempPath(), "vsdd-test-" + Guid.NewGuid().ToString("N") + ".lock");
            // Starts the service the same way as the service start test, with a fresh lock file
            // and the test output folder as its directory.
            using (Process service = Process.Start(new ProcessStartInfo("mono-service", "--no-daemon -l:" + lockFile + " -d:" + dir + " vSDDService.exe") { UseShellExecute = false }))
            {
                try
                {
                    var factory = new ChannelFactory<IVsddWcfService>(new BasicHttpBinding(), "http://127.0.0.1:8733/vSDD/VsddWcfService");
                    var request = new MemoryStream();
                    new BinaryFormatter().Serialize(request, new object[] { new List<string> { placed, free } });
                    byte[] reply = null;
                    // Retries for about 20 seconds while the HTTP host is not yet listening.
                    for (int i = 0; i < 100 && reply == null; i++)
                    {
                        try { reply = factory.CreateChannel().ExecuteCommand("test-pc", "tester", "Tests", "SearchPartAssignedSheet", request.ToArray()); }
                        catch (EndpointNotFoundException) { Thread.Sleep(200); }
                    }
                    factory.Abort();
                    // Checked before deserializing so that a failed start reports this message
                    // instead of failing on a null reply.
                    Assert.False(service.HasExited, "the service could not start (is another one on port 8733?)");
                    var result = (object[])new BinaryFormatter().Deserialize(new MemoryStream(reply));
                    // Only the part listed in the sheet's VCAM document is returned, not the free
                    // one.
                    Assert.Equal(new[] { placed }, (IList<string>)result[0]);
                }
                finally
                {
                    // SIGTERM stops the service in the normal way, and the test waits up to 20
                    // seconds for it to exit.
                    Process.Start("kill", "-TERM " + service.Id).WaitForExit();
                    service.WaitForExit(20000);
                }
            }
        }
    }
}
