/*
 * Shared helpers for the integration tests: polling until a condition holds, starting and stopping
 * child processes, opening loopback listeners and making temporary directories. The assembly
 * attribute turns off parallel runs, so tests that share fixed server ports, the log file and the
 * message store never overlap.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Communication.Tests
{
    static class Helpers
    {
        /// <summary>
        /// Checks the condition before the deadline, so a condition already true returns at once
        /// even with seconds at 0; otherwise it polls every 20 ms and fails the test with "timed
        /// out" once the clock passes the deadline.
        /// </summary>
        public static void WaitFor(Func<bool> condition, int seconds = 10)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(20);
            }
        }

        public static Process Start(string file, string arguments)
        {
            var info = new ProcessStartInfo(file, arguments) { UseShellExecute = false };
            return Process.Start(info);
        }

        // the message-service and Evritra stand-in (stubs/MessageServer) on the ports tests/App.config names
        public static Process StartMessageServer(string dataFile, List<string> output)
        {
            var server = new Process();
            // Passes the two port numbers and the data file as arguments, and sets the working
            // directory to the test binaries so the relative exe name resolves.
            server.StartInfo = new ProcessStartInfo("mono", "MessageServer.exe 28481 28482 " + dataFile)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            };
            // The lock is needed because output lines arrive on another thread while tests read
            // the same list; a null may be added when the stream ends.
            server.OutputDataReceived += (s, e) => { lock (output) output.Add(e.Data); };
            server.Start();
            server.BeginOutputReadLine();
            // Blocks until the server prints exactly "listening", so callers can connect at once.
            WaitFor(() => { lock (output) return output.Contains("listening"); });
            return server;
        }

        public static void Stop(Process process)
        {
            // Kills only a running process, but always waits so the process has ended before
            // returning.
            if (!process.HasExited)
                process.Kill();
            process.WaitForExit();
        }

        // a listener on a port that fits the short that ConnectionManager takes
        public static TcpListener Listen()
        {
            // Next's upper bound is exclusive, so ports run from 20000 to 31999 and stay below
            // 32767; a port already taken throws SocketException and another is tried.
            var random = new Random();
            while (true)
            {
                var listener = new TcpListener(IPAddress.Loopback, random.Next(20000, 32000));
                try
                {
                    listener.Start();
                    return listener;
                }
                catch (SocketException)
                {
                }
            }
        }

        public static int FreePort()
        {
            // Port 0 lets the OS choose; the listener is stopped again, so the port is free but
            // not held.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = listener.Port();
            listener.Stop();
            return port;
        }

        public static int Port(this TcpListener listener)
        {
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public static string TempDir()
        {
            // The "N" format gives 32 hex digits without hyphens; the directory is not removed
            // here.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
