using System;
using System.IO;
using System.Xml;

namespace SchTasksStandIn
{
    /// <summary>
    /// Stands in for the Windows task scheduler's schtasks.exe, as far as vSDD's auto-delete setting drives it:
    ///   schtasks /CREATE /XML file /TN name /F   registers (or replaces) the task defined by the XML file
    ///   schtasks /DELETE /TN name /F             removes the task (exit 1 when there is no such task)
    /// Registered tasks are kept as their XML definitions in the folder "Tasks" beside this program
    /// (Windows keeps them in System32\Tasks); nothing runs them.
    /// </summary>
    internal static class Program
    {
        private const string TaskNamespace = "http://schemas.microsoft.com/windows/2004/02/mit/task";

        private static int Main(string[] args)
        {
            string xml = Option(args, "/XML"), name = Option(args, "/TN");
            string tasks = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tasks");
            if (args.Length == 0 || string.IsNullOrEmpty(name))
            {
                return Fail("ERROR: Invalid syntax.");
            }
            string taskFile = Path.Combine(tasks, name + ".xml");
            switch (args[0].ToUpperInvariant())
            {
                case "/CREATE":
                    if (xml == null || !File.Exists(xml))
                    {
                        return Fail("ERROR: The system cannot find the file specified.");
                    }
                    XmlDocument task = new XmlDocument();
                    task.Load(xml);
                    XmlNamespaceManager ns = new XmlNamespaceManager(task.NameTable);
                    ns.AddNamespace("t", TaskNamespace);
                    if (task.SelectSingleNode("/t:Task/t:Actions/t:Exec/t:Command", ns) == null)
                    {
                        return Fail("ERROR: The task XML is malformed.");
                    }
                    if (File.Exists(taskFile) && Array.IndexOf(args, "/F") < 0)
                    {
                        return Fail("ERROR: Cannot create a file when that file already exists.");
                    }
                    Directory.CreateDirectory(tasks);
                    task.Save(taskFile);
                    Console.WriteLine("SUCCESS: The scheduled task \"{0}\" has successfully been created.", name);
                    return 0;
                case "/DELETE":
                    if (!File.Exists(taskFile))
                    {
                        return Fail("ERROR: The system cannot find the file specified.");
                    }
                    File.Delete(taskFile);
                    Console.WriteLine("SUCCESS: The scheduled task \"{0}\" was successfully deleted.", name);
                    return 0;
                default:
                    return Fail("ERROR: Invalid argument/option - '" + args[0] + "'.");
            }
        }

        /// <summary>Value following an option (case-insensitive), or null.</summary>
        private static string Option(string[] args, string option)
        {
            int i = Array.FindIndex(args, a => string.Equals(a, option, StringComparison.OrdinalIgnoreCase));
            return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
        }

        private static int Fail(string message)
        {
            Console.Error.WriteLine(message);
            return 1;
        }
    }
}
