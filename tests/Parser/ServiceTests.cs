/*
 * Runs VRParser.exe as a separate process, under mono directly or under mono-service, from a fresh
 * temporary copy, and watches its daily log and the folders it makes; one test calls the logger in
 * process instead. CopyService builds the copy, Start launches it with that copy as its working
 * directory, and LogOf reads the log the copy writes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using VRParserICall;
using Xunit;

namespace Tests.Parser
{
    /// <summary>
    /// Starts VRParser.exe as a user would, each run in a folder of its own, and reads its daily log.
    /// </summary>
    public class ServiceTests
    {
        static string CopyService()
        {
            // mono-service hands the service a base folder without its trailing separator, so the
            // service's own folders land beside "bin", inside this run's folder.
            string dir = Path.Combine(Path.GetTempPath(), "vrparser-" + Guid.NewGuid().ToString("N"), "bin");
            Directory.CreateDirectory(dir);
            // The files are copied from the test's own base folder.
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string name in new[] { "VRParser.exe", "VRParser.exe.config", "DotNetZip.dll" })
                File.Copy(Path.Combine(bin, name), Path.Combine(dir, name));
            return dir;
        }

        static string LogOf(string dir)
        {
            // Today's log under the given folder; an absent file reads as empty, so the polling
            // loop can keep waiting.
            string file = Path.Combine(dir, @"Logs\" + myAppLogs.GetFilenameYYYMMDD("_LOG", ".log"));
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        static Process Start(string dir, string program, string arguments)
        {
            // Redirecting output and error requires UseShellExecute to be off.
            var info = new ProcessStartInfo(program, arguments)
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            return Process.Start(info);
        }

        [Theory]
        [InlineData("mono", "VRParser.exe -run")]
        [InlineData("mono-service", "--no-daemon -l:service.lock VRParser.exe")]
        public void Start_RunsOnStart_AndStaysUp(string program, string arguments)
        {
            string dir = CopyService();
            using (Process p = Start(dir, program, arguments))
            {
                try
                {
                    // OnStart logs its start before Helper.Initialize makes the folders.
                    string imports = Path.Combine(dir, @"C:\Belreren\SQLImports");
                    // Polls up to 100 times at 200 ms, about 20 seconds, until both the start line
                    // and the import folder are there.
                    for (int i = 0; i < 100 && !(LogOf(dir).Contains("ParserVR Service Start..") && Directory.Exists(imports)); i++)
                        Thread.Sleep(200);
                    Assert.Contains("ParserVR Service Start..", LogOf(dir));
                    Assert.True(Directory.Exists(imports));
                    // WaitForExit(1000) returning false means the process was still running a
                    // second later.
                    Assert.False(p.WaitForExit(1000));
                }
                finally
                {
                    // Killing it in finally leaves no process behind when an assertion fails.
                    if (!p.HasExited) p.Kill();
                }
            }
        }

        [Fact]
        public void Uninstall_Quiet_TreatsUnknownServiceAsNotInstalled()
        {
            string dir = CopyService();
            using (Process p = Start(dir, "mono", "VRParser.exe -uninstall -quiet"))
            {
                // Uninstall with -quiet must end within 30 seconds and exit with code 0.
                Assert.True(p.WaitForExit(30000));
                Assert.Equal(0, p.ExitCode);
            }
            // The NotImplementedException is still written to the log even though the exit code is
            // 0.
            Assert.Contains("NotImplementedException", LogOf(dir));
        }

        [Fact]
        public void WriteLog_AppendsMessagesAndExceptionsToTheDailyFile()
        {
            string marker = Guid.NewGuid().ToString("N");
            myAppLogs.WriteLog("message " + marker);
            myAppLogs.WriteLog(new InvalidOperationException("failure " + marker));
            // In process, the logger writes under the test's own base folder.
            string log = LogOf(AppDomain.CurrentDomain.BaseDirectory);
            Assert.Contains(" -message " + marker, log);
            // A plain message follows " -", and an exception is written with its message inside a
            // Message element.
            Assert.Contains("<Message>failure " + marker + "</Message>", log);
        }
    }
}
