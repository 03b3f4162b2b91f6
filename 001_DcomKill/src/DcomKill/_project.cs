/*
 * Kills every running process with one fixed name and appends START, END or the exception message
 * to a log file under the user's temp folder.
 */
using System;

namespace KillDcomProcess
{
    internal class project
    {
        public static void Main()
        {
            try
            {
                Log("KillDcomProcess START");

                var processName = "VSDDCOMGatewayService";    //kill対象プロセス「名前」

                // Returns an empty array when none is running, so nothing is killed and END is
                // still logged.
                var killProcesses = System.Diagnostics.Process.GetProcessesByName(processName);
                foreach(var p in killProcesses){
                    // One failed kill leaves the loop early, so later matches keep running and
                    // ERROR replaces END.
                    p.Kill();
                }

                Log("KillDcomProcess END");

            }
            catch (Exception ex)
            {
                Log("KillDcomProcess ERROR " + ex.Message);
            }
        }

        private static void Log(string msg)
        {
            var logPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), @"FENVILIN3i\KillProcess\KillProcess.log");
            var dir = System.IO.Path.GetDirectoryName(logPath);
            if (!System.IO.Directory.Exists(dir))
            {
                // Also creates any missing parent folders in the path.
                System.IO.Directory.CreateDirectory(dir);
            }

            string log =
                  System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + " "
                  + msg
                  + System.Environment.NewLine;
            System.IO.File.AppendAllText(logPath, log);
        }
    }
}
