/*
 * Runs the test application server as a child mono process on a free loopback port and keeps each
 * line it prints, so tests can check what it logged. The constructor picks the port and calls
 * Start, which blocks until the server prints its listening line. Kill ends the process, and Start
 * may then run a fresh one on the same port.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace KNmMemgrBD.Tests
{
    /// <summary>
    /// The stand-in application server, run as its own mono process on a free port.
    /// </summary>
    public class AppServerProcess : IDisposable
    {
        public readonly string Port;
        public readonly List<string> Output = new List<string>();
        private Process process;

        public AppServerProcess()
        {
            // Port 0 lets the OS pick a free port; the listener stops at once so the server
            // process can bind that number.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            Start();
        }

        public void Start()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppServer.exe");
            process = new Process { StartInfo = new ProcessStartInfo("mono", "\"" + exe + "\" " + Port) { UseShellExecute = false, RedirectStandardOutput = true } };
            ManualResetEventSlim listening = new ManualResetEventSlim();
            process.OutputDataReceived += (s, e) =>
            {
                if (e.Data == null) return;
                lock (Output) Output.Add(e.Data);
                if (e.Data.StartsWith("listening")) listening.Set();
            };
            process.Start();
            process.BeginOutputReadLine();
            // Thirty seconds without the listening line aborts the fixture with a
            // TimeoutException.
            if (!listening.Wait(30000)) throw new TimeoutException("the stand-in application server did not start");
        }

        public void Kill()
        {
            process.Kill();
            process.WaitForExit();
        }

        public void Dispose()
        {
            Kill();
        }
    }
}
