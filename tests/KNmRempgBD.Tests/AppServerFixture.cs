using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace KNmRempgBD.Tests
{
    /// <summary>
    /// Runs the stand-in application server (stubs/AppServer) under mono on a free loopback port and keeps what it prints.
    /// </summary>
    public sealed class AppServerFixture : IDisposable
    {
        public readonly string Port = FreePort();
        readonly List<string> output = new List<string>();
        Process server;

        public AppServerFixture()
        {
            Start();
        }

        public static string FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port.ToString();
        }

        /// <summary>Waits up to ten seconds for a line of the server's output that contains the text.</summary>
        public bool Printed(string text)
        {
            for (Stopwatch watch = Stopwatch.StartNew(); watch.Elapsed < TimeSpan.FromSeconds(10); Thread.Sleep(50))
            {
                lock (output)
                {
                    if (output.Exists(line => line.Contains(text)))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>Ends the server process and starts a new one on the same port, dropping every session.</summary>
        public void Restart()
        {
            Dispose();
            Start();
        }

        void Start()
        {
            lock (output)
            {
                output.Clear();
            }
            // bin/{configuration}/net10.0 of this project, five levels below the repository's root.
            string bin = AppContext.BaseDirectory;
            string exe = Path.Combine(bin, "..", "..", "..", "..", "..", "stubs", "AppServer", "bin", new DirectoryInfo(bin).Parent.Name, "net48", "AppServer.exe");
            server = new Process { StartInfo = new ProcessStartInfo("mono", "\"" + exe + "\" " + Port) { RedirectStandardOutput = true } };
            server.OutputDataReceived += (sender, e) =>
            {
                if (e.Data != null)
                {
                    lock (output)
                    {
                        output.Add(e.Data);
                    }
                }
            };
            server.Start();
            server.BeginOutputReadLine();
            if (!Printed("Listening"))
            {
                throw new TimeoutException("The stand-in server did not start: " + exe);
            }
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
        }
    }
}
