/*
 * Starts the real service under mono-service as a child process and calls it over both HTTP and
 * net.tcp. It then stops the service with SIGTERM and reads the log lines written during this run.
 * Those lines must show all four WCF hosts starting and a final stop message. The log length is
 * noted before the start so that only the new lines are checked.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.ServiceModel;
using System.Threading;
using Fenvilin.VSDD.VsddWcfService;
using Xunit;

namespace Fenvilin.VSDD.Tests
{
    /// <summary>
    /// vSDDService の開始: mono-service で起動し、4つの WCF ホストが 127.0.0.1 で開いて応答する
    /// </summary>
    public class ServiceStartTests
    {
        /// <summary>
        /// Encodes the argument array with BinaryFormatter, the request form ExecuteCommand takes.
        /// </summary>
        private static byte[] Serialize(object[] args)
        {
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, args);
            return stream.ToArray();
        }

        [Fact]
        public void ServiceOpensTheHostsThatAnswer()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            string logFile = Path.Combine(dir, "Log", "vSDDService.log");
            // Remembering the current log size keeps entries from earlier runs from satisfying the
            // asserts.
            long before = File.Exists(logFile) ? new FileInfo(logFile).Length : 0;
            // A fresh lock file per run keeps a lock file left by another service instance from
            // stopping this one from starting.
            string lockFile = Path.Combine(Path.GetTempPath(), "vsdd-test-" + Guid.NewGuid().ToString("N") + ".lock");
            // --no-daemon keeps the service as this child process so its Id can be signalled. -d
            // sets the directory to the test output folder where vSDDService.exe is found.
            var info = new ProcessStartInfo("mono-service", "--no-daemon -l:" + lockFile + " -d:" + dir + " vSDDService.exe") { UseShellExecute = false };
            using (Process service = Process.Start(info))
            {
                try
                {
                    foreach (var ep in new[] {
                        new { Binding = (System.ServiceModel.Channels.Binding)new BasicHttpBinding(), Address = "http://127.0.0.1:8733/vSDD/VsddWcfService" },
                        new { Binding = (System.ServiceModel.Channels.Binding)new NetTcpBinding(SecurityMode.None), Address = "net.tcp://127.0.0.1:8734/vSDD/VsddWcfNamedPipeService" } })
                    {
                        var factory = new ChannelFactory<IVsddWcfService>(ep.Binding, ep.Address);
                        byte[] reply = null;
                        // Retries up to 100 times with 200 ms pauses, about 20 seconds, while the
                        // host is not yet listening. If it never answers, reply stays null and the
                        // Deserialize below fails.
                        for (int i = 0; i < 100 && reply == null; i++)
                        {
                            try { reply = factory.CreateChannel().ExecuteCommand("pc", "user", "test", "GetRootFolders", Serialize(new object[0])); }
                            catch (EndpointNotFoundException) { Thread.Sleep(200); }
                        }
                        // The reply is an object[] whose first element is the command's return
                        // value, a Dictionary<string, string> for GetRootFolders.
                        var result = (object[])new BinaryFormatter().Deserialize(new MemoryStream(reply));
                        Assert.IsType<Dictionary<string, string>>(result[0]);
                        // An unknown command comes back as a fault whose message names the
                        // command.
                        var error = Assert.ThrowsAny<FaultException>(() => factory.CreateChannel().ExecuteCommand("pc", "user", "test", "NoSuchCommand", Serialize(new object[0])));
                        Assert.Contains("NoSuchCommand", error.Message);
                        factory.Abort();
                    }
                }
                finally
                {
                    // SIGTERM lets mono-service stop the service in the normal way so that the
                    // stop line is logged. The test then waits up to 20 seconds for the process to
                    // exit.
                    Process.Start("kill", "-TERM " + service.Id).WaitForExit();
                    service.WaitForExit(20000);
                }
            }
            string log;
            // FileShare.ReadWrite lets the file be read while the logger may still hold it open.
            using (var fs = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                fs.Position = before;
                log = new StreamReader(fs).ReadToEnd();
            }
            foreach (string name in new[] { "VsddWcfService", "VsddWcfNamedPipeService", "VsddWcfStreamingService", "VsddWcfNamedPipeStreamingService" })
            {
                // A start line is needed for every host, including the two streaming hosts that
                // this test never calls.
                Assert.Contains("!! " + name + " START !!", log);
            }
            Assert.Contains("END !!", log);
        }
    }
}
