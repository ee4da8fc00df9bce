using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in (stubs/SqlServer) once per test process on a fresh data folder,
    /// with db/belreren.sql loaded into "belreren" and stubs/SqlServer/ucserver.sql into "UCserver".
    /// It ends with the test process.
    /// </summary>
    public static class SqlServerStandIn
    {
        /// <summary>
        /// A fixed port, the same for every test run on the machine, which is why EnsureStarted
        /// waits for a busy port instead of picking another.
        /// </summary>
        public const int Port = 14330;
        static readonly object gate = new object();
        static Process server;
        /// <summary>
        /// Set only when the three-minute wait runs out, so every later EnsureStarted throws the
        /// same message at once instead of waiting again.
        /// </summary>
        static string failed;

        public static void EnsureStarted()
        {
            lock (gate)
            {
                // A server that has exited since it was started is started again, on a new data
                // folder.
                if (server != null && !server.HasExited) return;
                if (failed != null) throw new InvalidOperationException(failed);
                string root = Path.GetDirectoryName(typeof(SqlServerStandIn).Assembly.Location);
                while (root != null && !File.Exists(Path.Combine(root, "CallRecording.slnx"))) root = Path.GetDirectoryName(root);
                if (root == null) throw new InvalidOperationException("CallRecording.slnx not found above the test assembly.");
                string stub = Path.Combine(root, "stubs", "SqlServer");
                // Another test run on this machine may hold the port for a while: wait for it.
                DateTime deadline = DateTime.Now.AddMinutes(3);
                string failure;
                while ((failure = Start(root, stub)) != null)
                {
                    if (DateTime.Now > deadline) throw new InvalidOperationException(failed = "The SQL Server stand-in did not start on port " + Port + ":\n" + failure);
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>Starts the stand-in and waits until it listens; returns its output if it ends first.</summary>
        static string Start(string root, string stub)
        {
            // A new GUID-named folder for each attempt, so a retry never reuses the data a failed
            // attempt left behind.
            string data = Path.Combine(Path.GetTempPath(), "sqlserver-standin-" + Guid.NewGuid().ToString("N"));
            var start = new ProcessStartInfo("dotnet", string.Format(
                "\"{0}\" --port {1} --data \"{2}\" --load belreren=\"{3}\" --load UCserver=\"{4}\" --parent {5}",
                Path.Combine(stub, "bin", "Debug", "net10.0", "SqlServer.dll"), Port, data,
                Path.Combine(root, "db", "belreren.sql"), Path.Combine(stub, "ucserver.sql"), Process.GetCurrentProcess().Id));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            var output = new System.Text.StringBuilder();
            var listening = new ManualResetEvent(false);
            server = new Process { StartInfo = start };
            // The handlers run on other threads, so each append is locked on the builder. Only a
            // stdout line containing "listening" opens the wait.
            server.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); if (e.Data != null && e.Data.Contains("listening")) listening.Set(); };
            server.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            server.Start();
            server.BeginOutputReadLine();
            server.BeginErrorReadLine();
            // A copy for the exit handler: a later attempt replaces server, and each handler must
            // still kill the process it was registered for.
            Process started = server;
            AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { started.Kill(); } catch (Exception) { } };
            DateTime deadline = DateTime.Now.AddSeconds(60);
            // Both are required: the printed line alone does not prove the port accepts
            // connections. Once the event is set, WaitOne returns at once, and the loop keeps
            // polling Accepts.
            while (!(listening.WaitOne(100) && Accepts()))
            {
                // After an exit or 60 seconds, the process is killed and awaited so its output is
                // complete, and that output becomes the failure text EnsureStarted reports.
                if (server.HasExited || DateTime.Now > deadline)
                {
                    try { server.Kill(); } catch (Exception) { }
                    server.WaitForExit();
                    lock (output) return output.ToString();
                }
            }
            return null;
        }

        static bool Accepts()
        {
            try
            {
                // Connects and closes at once. A refused or unreachable port shows up as
                // SocketException, which means "not yet".
                using (var client = new TcpClient()) { client.Connect("127.0.0.1", Port); return true; }
            }
            catch (SocketException) { return false; }
        }

        public static string ConnectionString(string database = "belreren")
        {
            EnsureStarted();
            return "Data Source=127.0.0.1," + Port + ";Initial Catalog=" + database + ";User ID=sa;Password=belreren;";
        }
    }
}
