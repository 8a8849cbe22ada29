using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    // Starts a built program with mono, as a user does.
    static class Programs
    {
        public static Process Start(string exe, string notificationDir = null)
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "BackEnd.slnx")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            var info = new ProcessStartInfo("mono", Path.Combine(root, exe))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            if (notificationDir != null)
            {
                info.Environment["NOTIFICATION_DIR"] = notificationDir;
            }
            Process p = Process.Start(info);
            // What mono writes to stderr is drained and dropped; the tests read stdout and the exit code.
            p.BeginErrorReadLine();
            return p;
        }

        // Waits for the program to exit, ending it after 10 s, and gives what it printed.
        public static string Output(Process p)
        {
            bool exited = p.WaitForExit(10000);
            if (!exited)
            {
                p.Kill();
            }
            string output = p.StandardOutput.ReadToEnd();
            Assert.True(exited, "still running after 10 s: " + output);
            return output;
        }
    }
}
