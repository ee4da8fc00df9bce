// Stands in for Microsoft SQL Server: a TDS listener on 127.0.0.1 that the unchanged
// System.Data.SqlClient connects to, each database held in one SQLite file in the data folder.
//
//   dotnet SqlServer.dll [--port 14330] --data DIR [--load NAME=SCRIPT.sql ...] [--parent PID]
//
// --load runs a T-SQL script (batches split at GO lines) into database NAME when NAME's file does
// not exist yet in DIR; an existing database keeps its data. With --parent the stand-in ends when
// process PID does.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServerStandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            int port = 14330;
            string dataDir = null;
            var loads = new List<string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--data": dataDir = args[i + 1]; break;
                    case "--load": loads.Add(args[i + 1]); break;
                    case "--parent": WatchParent(int.Parse(args[i + 1])); break;
                    default: return Usage();
                }
            }
            if (dataDir == null || args.Length % 2 != 0) return Usage();
            Directory.CreateDirectory(dataDir);

            foreach (string load in loads)
            {
                int eq = load.IndexOf('=');
                if (eq < 1) return Usage();
                string database = load.Substring(0, eq), script = load.Substring(eq + 1);
                if (File.Exists(Path.Combine(dataDir, database + ".db")))
                {
                    Console.WriteLine("Database " + database + " exists in " + dataDir + "; " + script + " not run.");
                    continue;
                }
                try
                {
                    using (var session = new Session(dataDir, database, true))
                        foreach (string batch in Regex.Split(File.ReadAllText(script), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                            if (batch.Trim().Length > 0) session.Execute(batch, null, r => { });
                    Console.WriteLine("Loaded " + script + " into " + database + ".");
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("Loading " + script + " into " + database + " failed: " + ex.Message);
                    File.Delete(Path.Combine(dataDir, database + ".db"));
                    return 1;
                }
            }

            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port + ", data in " + Path.GetFullPath(dataDir));
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                client.NoDelay = true;
                var connection = new TdsConnection(client, dataDir);
                new Thread(connection.Run) { IsBackground = true }.Start();
            }
        }

        static void WatchParent(int pid)
        {
            Process parent = Process.GetProcessById(pid);
            new Thread(() => { parent.WaitForExit(); Environment.Exit(0); }) { IsBackground = true }.Start();
        }

        static int Usage()
        {
            Console.Error.WriteLine("usage: SqlServer [--port 14330] --data DIR [--load NAME=SCRIPT.sql ...] [--parent PID]");
            return 2;
        }
    }
}
