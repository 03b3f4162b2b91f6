/*
 * Starts two processes named VSDDCOMGatewayService and then invokes the KillDcomProcess entry
 * point through reflection. It checks that both processes exit within five seconds and that the
 * log gained START and END lines with no ERROR.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Fenvilin.VSDD.Tests
{
    /// <summary>
    /// KillDcomProcess: VSDDCOMGatewayService という名前のプロセスを全て終了し、ログを残す
    /// </summary>
    public class KillDcomProcessTests
    {
        [Fact]
        public void KillsEveryGatewayProcessAndLogsStartAndEnd()
        {
            string dir = Path.Combine(Path.GetTempPath(), "vsdd-kill-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string exe = Path.Combine(dir, "VSDDCOMGatewayService");
            // The dummy processes are copies of /bin/sleep saved under the gateway's name and made
            // executable, so their process name matches while "300" keeps them alive long enough
            // to be killed.
            File.Copy("/bin/sleep", exe);
            Process.Start("chmod", "+x \"" + exe + "\"").WaitForExit();
            Process p1 = Process.Start(exe, "300");
            Process p2 = Process.Start(exe, "300");
            string logPath = Path.Combine(Path.GetTempPath(), @"FENVILIN3i\KillProcess\KillProcess.log");
            // Only the log text appended after this length is checked, so entries from earlier
            // runs do not affect the assertions.
            long before = File.Exists(logPath) ? new FileInfo(logPath).Length : 0;

            // Main is invoked statically with a null argument list, which works only for a
            // parameterless Main.
            System.Reflection.Assembly.Load("KillDcomProcess").GetType("KillDcomProcess.project").GetMethod("Main").Invoke(null, null);

            Assert.True(p1.WaitForExit(5000));
            Assert.True(p2.WaitForExit(5000));
            string added = File.ReadAllText(logPath).Substring((int)before);
            Assert.Contains("KillDcomProcess START", added);
            Assert.Contains("KillDcomProcess END", added);
            Assert.DoesNotContain("ERROR", added);
            Directory.Delete(dir, true);
        }
    }
}
