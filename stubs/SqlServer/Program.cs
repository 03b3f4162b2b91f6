// Stands in for SQL Server: a TDS 7.4 server on 127.0.0.1 that runs each statement on SQLite (one file per database).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using log4net;
using log4net.Config;
using log4net.Core;
using log4net.Repository.Hierarchy;

namespace SqlServerStandIn
{
    /// <summary>
    /// Entry point: SqlServerStandIn --port N --data DIR [--schema DB=FILE ...]
    /// </summary>
    internal static class Program
    {
        #region Fields
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region Main
        /// <summary>
        /// Creates the databases named by --schema that do not exist yet (running their script), then serves clients.
        /// </summary>
        private static int Main(string[] args)
        {
            BasicConfigurator.Configure();
            ((Hierarchy)LogManager.GetRepository()).Root.Level = Level.Info;

            int port = -1;
            string dataDir = null;
            var schemas = new List<KeyValuePair<string, string>>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--data") dataDir = Path.GetFullPath(args[i + 1]);
                else if (args[i] == "--schema" && args[i + 1].Contains("="))
                {
                    int eq = args[i + 1].IndexOf('=');
                    schemas.Add(new KeyValuePair<string, string>(args[i + 1].Substring(0, eq), args[i + 1].Substring(eq + 1)));
                }
                else port = -1;
            }
            if (port < 0 || dataDir == null || args.Length % 2 != 0)
            {
                Console.Error.WriteLine("usage: SqlServerStandIn --port N --data DIR [--schema DB=FILE ...]");
                return 2;
            }
            Directory.CreateDirectory(dataDir);
            SqliteFunctions.Register();

            foreach (var s in schemas)
            {
                string path = SqliteSession.PathOf(dataDir, s.Key);
                if (File.Exists(path)) continue;
                try
                {
                    using (var session = new SqliteSession(dataDir, s.Key)) session.RunScript(File.ReadAllText(s.Value));
                    log.Info("created database " + s.Key + " from " + s.Value);
                }
                catch (Exception e)
                {
                    foreach (var f in new[] { path, path + "-wal", path + "-shm" }) File.Delete(f);
                    Console.Error.WriteLine("schema " + s.Value + " for " + s.Key + " failed: " + e.Message);
                    return 1;
                }
            }

            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                client.NoDelay = true;
                new Thread(new TdsSession(client, dataDir).Run) { IsBackground = true }.Start();
            }
        }
        #endregion
    }
}
