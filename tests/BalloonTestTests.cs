/*
 * Starts the built balloon program under mono, polls the X window tree until a window with the
 * message's name appears or the program exits, then requires its two printed lines and exit code
 * 0.
 */
using System.Diagnostics;
using System.Threading;
using Xunit;

namespace Tests
{
    public class BalloonTestTests
    {
        /// <summary>
        /// The quotes belong to the match because xwininfo prints each window name in double
        /// quotes.
        /// </summary>
        const string Balloon = "\"Congratulations! Balloon Notification Test has been Completed! Have a nice day!\"";

        [Fact]
        public void ShowsTheBalloonAndExitsCleanly()
        {
            using Process p = Programs.Start("BalloonTest/bin/Debug/net48/BalloonTest.exe");
            // The balloon's window is looked for on the display while the program waits.
            bool shown = false;
            while (!shown && !p.HasExited)
            {
                Thread.Sleep(250);
                var windows = Process.Start(new ProcessStartInfo("xwininfo", "-root -tree") { RedirectStandardOutput = true });
                shown = windows.StandardOutput.ReadToEnd().Contains(Balloon);
            }
            string output = Programs.Output(p);

            Assert.True(shown);
            Assert.Equal("Balloon Notification Test v0.01 by sample_author\nDone!\n", output);
            Assert.Equal(0, p.ExitCode);
        }
    }
}
