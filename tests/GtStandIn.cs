/*
 * Starts the built GtDevice program under mono with a config file of a port line followed by the
 * given settings. When asked, it also starts a socat process that links a pty path to that
 * loopback port so serial tests can open it. Every line the device prints is collected by an
 * asynchronous output reader. Requests keeps only the part before " -> ", and Saw polls that log
 * for up to five seconds because requests are logged after the test's call returns. Dispose kills
 * socat before the device.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tortavik.Tests {
    /// <summary>
    /// Starts the GT device stand-in (stubs/GtDevice) on a loopback port with the given settings,
    /// optionally behind a socat pty linked under a port name; collects the requests it answers.
    /// </summary>
    internal sealed class GtStandIn : IDisposable {
        private readonly Process _device;
        private readonly Process _socat;
        /// <summary>
        /// Filled from the output-reader callback, so every access locks it.
        /// </summary>
        private readonly List<string> _requests = new List<string>();

        public int Port { get; private set; }
        public string PtyPath { get; private set; }

        public GtStandIn(int port, bool pty, params string[] settings) {
            // Port 0 picks an unused loopback port; any other value is used as given, as with the
            // fixed EMU1 port.
            Port = port == 0 ? FreePort() : port;
            string folder = ProgramRunner.NewTempFolder();
            string conf = Path.Combine(folder, "device.conf");
            // The port line comes first, followed by the caller's settings in order.
            File.WriteAllLines(conf, new[] { "port=" + Port }.Concat(settings).ToArray());
            _device = Start("mono", "\"" + ProcessRunner.Built(Path.Combine("stubs", "GtDevice"), "GtDevice.exe") + "\" \"" + conf + "\"");
            _device.OutputDataReceived += (s, e) => { if(e.Data != null) lock(_requests) _requests.Add(e.Data); };
            _device.BeginOutputReadLine();
            // Blocks until the device accepts TCP connections, or throws after 20 s.
            WaitFor(() => Connectable(Port), "the device stand-in on port " + Port);
            if(pty) {
                // Named COM9 in this instance's own folder; socat creates the link once the pty
                // exists, which the wait checks.
                PtyPath = Path.Combine(folder, "COM9");
                _socat = Start("socat", "pty,raw,echo=0,link=" + PtyPath + " tcp:127.0.0.1:" + Port);
                WaitFor(() => File.Exists(PtyPath), "the socat pty");
            }
        }

        /// <summary>The requests answered so far, e.g. "SW,00,054,1".</summary>
        public string[] Requests {
            // Each output line is a request, optionally followed by " -> " and the reply; only the
            // request is kept, in arrival order.
            get { lock(_requests) return _requests.Select(c => c.Split(new[] { " -> " }, StringSplitOptions.None)[0]).ToArray(); }
        }

        /// <summary>Whether the requests answered so far, read within 5 s, satisfy the condition.</summary>
        public bool Saw(Func<string[], bool> condition) {
            Stopwatch watch = Stopwatch.StartNew();
            // Takes a new snapshot of the log on each pass, every 20 ms.
            while(!condition(Requests)) {
                if(watch.Elapsed > TimeSpan.FromSeconds(5)) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        public bool Saw(string request) {
            return Saw(requests => requests.Contains(request));
        }

        public void Dispose() {
            // Kills socat first, then the device; a process that has already exited throws
            // InvalidOperationException, which is ignored.
            foreach(Process process in new[] { _socat, _device }.Where(c => c != null)) {
                try { process.Kill(); process.WaitForExit(); } catch(InvalidOperationException) { }
            }
        }

        private static Process Start(string file, string arguments) {
            // Standard output is redirected for both processes without a shell; only the device's
            // output is read.
            return Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true });
        }

        private static void WaitFor(Func<bool> condition, string what) {
            Stopwatch watch = Stopwatch.StartNew();
            while(!condition()) {
                if(watch.Elapsed > TimeSpan.FromSeconds(20)) throw new TimeoutException(what + " did not start");
                Thread.Sleep(50);
            }
        }

        private static bool Connectable(int port) {
            try {
                using(TcpClient client = new TcpClient()) {
                    // A successful connect shows the listener is up; the client is closed straight
                    // away.
                    client.Connect(IPAddress.Loopback, port);
                    return true;
                }
            } catch(SocketException) {
                return false;
            }
        }

        private static int FreePort() {
            // Port 0 lets the system choose an unused port, which is read back before the listener
            // stops.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
