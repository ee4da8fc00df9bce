// Stand-in for lame.exe, the Windows build of the LAME MP3 encoder that the player starts from
// its own folder: Mono runs a .NET program named lame.exe itself, and this one hands its
// arguments unchanged to the system's lame (Debian package lame) and returns its exit code.
using System;
using System.Diagnostics;
using System.Linq;

namespace Lame
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = "lame";
            // Mono splits the argument string as a shell would: single quotes keep each argument
            // whole and literal.
            startInfo.Arguments = string.Join(" ", args.Select(a => "'" + a.Replace("'", "'\\''") + "'"));
            startInfo.UseShellExecute = false;
            try
            {
                using (Process lame = Process.Start(startInfo))
                {
                    lame.WaitForExit();
                    return lame.ExitCode;
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("lame: " + e.Message);
                return 127;
            }
        }
    }
}
