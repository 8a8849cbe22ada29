/*
 * Runs the built server under mono with a fresh temporary folder as its notification centre and
 * checks from outside the UDP datagrams it sends to loopback port 11000, the deletion of toast
 * files, and how it fails with a missing folder or a second copy.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Tests
{
    // One class, so that these tests never run at the same time: they share ports 11000 and 11001.
    public class ServerTests
    {
        const string Exe = "ConsoleApplication2/bin/Debug/net48/ConsoleApplication2.exe";

        static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void ForwardsToastsAndKeepAliveThenRemovesToasts()
        {
            string dir = NewFolder();
            // Traced: title "Price $5" and body lines "line one" and "line $two" must arrive as
            // "Price ＄5$line one\nline ＄two", each $ in the text turned full-width, a plain $
            // between title and body and the body lines joined by \n.
            File.WriteAllText(Path.Combine(dir, "1.txt"), "Price $5\nline one\nline $two\n");
            File.WriteAllText(Path.Combine(dir, "2.txt"), "\nonly body\n");
            // Bound before the program starts so no datagram is lost; the 5 s timeout makes
            // Receive throw rather than hang when nothing comes.
            using var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 11000));
            udp.Client.ReceiveTimeout = 5000;
            using Process p = Programs.Start(Exe, dir);
            try
            {
                var received = new List<string>();
                var from = new IPEndPoint(IPAddress.Any, 0);
                while (!received.Contains("$"))
                {
                    received.Add(Encoding.UTF8.GetString(udp.Receive(ref from)));
                }
                Assert.Equal(new[] { "Price ＄5$line one\nline ＄two", "$only body", "$" }, received);

                var clock = Stopwatch.StartNew();
                while (Directory.GetFiles(dir).Length > 0 && clock.Elapsed < TimeSpan.FromSeconds(20))
                {
                    Thread.Sleep(200);
                }
                Assert.Empty(Directory.GetFiles(dir));
                // Removal must come between 7 and 15 s after the keep-alive, so deleting at once
                // fails as well as deleting too late.
                Assert.InRange(clock.Elapsed, TimeSpan.FromSeconds(7), TimeSpan.FromSeconds(15));
            }
            finally
            {
                p.Kill();
            }
        }

        [Fact]
        public void MissingNotificationFolderIsDenied()
        {
            using Process p = Programs.Start(Exe, Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            string output = Programs.Output(p);

            Assert.Contains("Access Denied", output);
            Assert.Equal(255, p.ExitCode);
        }

        [Fact]
        public void SecondCopyIsRefused()
        {
            string dir = NewFolder();
            using Process first = Programs.Start(Exe, dir);
            try
            {
                // Waiting for the first line and a further second lets the first copy take its
                // ports before the second starts.
                first.StandardOutput.ReadLine();
                Thread.Sleep(1000);
                using Process second = Programs.Start(Exe, dir);
                string output = Programs.Output(second);

                Assert.Contains("System.Net.Sockets.SocketException", output);
                Assert.Equal(255, second.ExitCode);
                Assert.False(first.HasExited);
            }
            finally
            {
                first.Kill();
            }
        }
    }
}
