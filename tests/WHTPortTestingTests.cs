/*
 * Runs the port open/close tester through its own form controls. Serial ports are socat
 * pseudo-terminal pairs linked as COMn in a temp working folder, and Bluetooth devices are
 * loopback TCP listeners listed in a file named by BLUETOOTH_DEVICES. The constructor sets short
 * timings so open/close cycles repeat within the waits. Tests then start, pause or stop the run
 * and poll the per-port counters on the form. Dispose must stop the test threads before closing
 * the form, and only then kill socat and the listeners.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using WHTPortTesting;
using Xunit;

namespace Tortavik.Tests {
    /// <summary>The port open/close test of 006, driven through Form1's own controls.</summary>
    public sealed class WHTPortTestingTests : IDisposable {
        /// <summary>
        /// The current directory is moved here because socat, started without the shell, inherits
        /// it and creates its COMn and peern links there.
        /// </summary>
        private readonly string _folder = ProgramRunner.NewTempFolder();
        private readonly string _previousFolder = Environment.CurrentDirectory;
        private readonly List<Process> _socats = new List<Process>();
        private readonly List<TcpListener> _devices = new List<TcpListener>();
        private readonly Form1 _form;

        public WHTPortTestingTests() {
            Environment.CurrentDirectory = _folder;
            _form = FormHost.Invoke(() => {
                Form1 form = new Form1();
                form.Show();
                Set("numericUpDown_mSToHoldPort", 100, form);
                Set("numericUpDownClose_mS", 50, form);
                Set("numericUpDownDelayAfterError", 50, form);
                Set("numericUpDownOpenTriesAllowed", 1, form);
                return form;
            });
        }

        public void Dispose() {
            Stop();
            FormHost.Invoke(() => _form.Close());
            // WaitForExit makes sure each socat process has ended before the folder is left.
            foreach(Process socat in _socats) { socat.Kill(); socat.WaitForExit(); }
            foreach(TcpListener device in _devices) device.Stop();
            Environment.CurrentDirectory = _previousFolder;
        }

        private static void Set(string numericUpDown, int value, Form1 form) {
            FormHost.Field<NumericUpDown>(form, numericUpDown).Value = value;
        }

        private void Ports(string text, bool bluetooth = false) {
            FormHost.Invoke(() => {
                FormHost.Field<TextBox>(_form, "textBoxPortNumbers").Text = text;
                FormHost.Field<CheckBox>(_form, "checkBoxUse32FeetLib").Checked = bluetooth;
            });
        }

        private void ComPort(int number) {
            // Each socat pairs two raw pseudo-terminals without echo. The form opens one end as
            // COMn, and the other end, peern, is left unused.
            _socats.Add(Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=COM" + number + " pty,raw,echo=0,link=peer" + number) { UseShellExecute = false }));
            FormHost.WaitUntil(() => File.Exists(Path.Combine(_folder, "COM" + number)), TimeSpan.FromSeconds(10), "socat COM" + number);
        }

        private int[] OpenOks() {
            return FormHost.Invoke(() => _form.PortsUnderTest.Select(c => c.OpenOks).ToArray());
        }

        private string ButtonText(string button) {
            return FormHost.Invoke(() => FormHost.Field<Button>(_form, button).Text);
        }

        private void Stop() {
            // Clicking only when the caption reads Stop keeps a stopped run from being started
            // again. The wait on the private ThreadCount then holds until every test thread has
            // ended.
            if(ButtonText("buttonStartStop") == "Stop") FormHost.Click(_form, "buttonStartStop");
            FormHost.WaitUntil(() => FormHost.Field<int>(_form, "ThreadCount") == 0, TimeSpan.FromSeconds(15), "the test threads to end");
        }

        private void WaitForOpens(int atLeast) {
            // Every port must reach the count, so one busy port cannot satisfy the wait alone.
            FormHost.WaitUntil(() => OpenOks().All(c => c >= atLeast), TimeSpan.FromSeconds(15), "opens on every port");
        }

        [Fact]
        public void StartOpensAndClosesEveryPortUntilStop() {
            ComPort(1);
            ComPort(2);
            Ports("1, 2");
            FormHost.Click(_form, "buttonStartStop");
            Assert.Equal("Stop", ButtonText("buttonStartStop"));
            WaitForOpens(2);
            Stop();
            Assert.Equal("Start", ButtonText("buttonStartStop"));
            // Both ports had socat ends, so no open should have failed.
            Assert.Equal(0, FormHost.Invoke(() => _form.PortsUnderTest.Sum(c => c.OpenFails)));
            Assert.StartsWith("Total OpenOks = ", FormHost.Invoke(() => FormHost.Field<TextBox>(_form, "textBoxTestTotals").Text));
        }

        [Fact]
        public void NonNumericPortListDoesNotStart() {
            Ports("1, two");
            // The error appears in a modal message box, so the click is begun without waiting and
            // the box is closed to read its text.
            FormHost.BeginClick(_form, "buttonStartStop");
            Assert.StartsWith("Error Initialising: ", FormHost.CloseMessageBox(TimeSpan.FromSeconds(10)));
            Assert.Equal("Start", ButtonText("buttonStartStop"));
            Assert.Equal(0, FormHost.Field<int>(_form, "ThreadCount"));
        }

        [Fact]
        public void PauseHoldsThePortsClosedUntilResume() {
            ComPort(1);
            ComPort(2);
            Ports("1,2");
            FormHost.Click(_form, "buttonStartStop");
            WaitForOpens(1);
            FormHost.Click(_form, "buttonPauseResume");
            Assert.Equal("Resume", ButtonText("buttonPauseResume"));
            FormHost.WaitUntil(() => FormHost.Invoke(() => _form.PortsUnderTest.All(c => c.Status.Contains("Paused (port closed)"))), TimeSpan.FromSeconds(10), "both ports paused");
            // While paused, the counters taken here must not change over 500 ms. After Resume,
            // every port's count must pass its paused value.
            int[] paused = OpenOks();
            Thread.Sleep(500);
            Assert.Equal(paused, OpenOks());
            FormHost.Click(_form, "buttonPauseResume");
            FormHost.WaitUntil(() => OpenOks().Zip(paused, (now, before) => now > before).All(c => c), TimeSpan.FromSeconds(10), "opens after Resume");
        }

        [Fact]
        public void FailedOpensAreListedAndCopiedToTheClipboard() {
            // No socat link exists for COM7, so every open fails and fills the error list.
            Ports("7");
            FormHost.Click(_form, "buttonStartStop");
            FormHost.WaitUntil(() => FormHost.Invoke(() => FormHost.Field<ListBox>(_form, "listBoxErrors").Items.Count) > 0, TimeSpan.FromSeconds(10), "an error");
            Stop();
            FormHost.Click(_form, "buttonErrorListToClipboard");
            string copied = FormHost.Invoke(() => Clipboard.GetText());
            Assert.StartsWith("Error list...\r\n7 : ", copied);
        }

        [Fact]
        public void BluetoothModeOpensTheListedDevices() {
            BluetoothDevices("WHT 114AH42P01", "WHT 255AG41307");
            Ports("114AH42P01, 255AG41307", bluetooth: true);
            FormHost.Click(_form, "buttonStartStop");
            WaitForOpens(2);
            Stop();
        }

        [Fact]
        public void BluetoothModeNeedsOneDevicePerId() {
            // Only one device is listed for two ids, so starting is refused and the button stays
            // on Start.
            BluetoothDevices("WHT 114AH42P01");
            Ports("114AH42P01, 999XX00000", bluetooth: true);
            FormHost.BeginClick(_form, "buttonStartStop");
            string message = FormHost.CloseMessageBox(TimeSpan.FromSeconds(10));
            Assert.Contains("Incorrect number of devices", message);
            Assert.Equal("Start", ButtonText("buttonStartStop"));
        }

        [Fact]
        public void AboutAndHelpShowTheProgramsTexts() {
            // The About box is modal, so the click is begun without waiting, and the test waits
            // for the box to appear in OpenForms. All of its control texts are joined to search
            // them.
            FormHost.BeginClick(_form, "buttonAbout");
            FormHost.WaitUntil(() => FormHost.Invoke(() => Application.OpenForms.OfType<_bririro_CSharpGenLib.Intro_Component.AboutBox>().Any()), TimeSpan.FromSeconds(10), "the About box");
            string about = FormHost.Invoke(() => {
                Form box = Application.OpenForms.OfType<_bririro_CSharpGenLib.Intro_Component.AboutBox>().Single();
                string text = string.Join("\n", box.Controls.Cast<Control>().Select(c => c.Text).ToArray());
                box.Close();
                return text;
            });
            Assert.Contains("WHT (Bluetooth) Port testing program.", about);
            Assert.Contains("Version ", about);

            // The help window is not modal, so a plain click returns with it open, and its first
            // control holds the text.
            FormHost.Click(_form, "buttonInfoHelp");
            string help = FormHost.Invoke(() => {
                Form window = Application.OpenForms.OfType<_bririro_CSharpGenLib.Intro_Component.FormInfoHelp>().Single();
                string text = window.Controls[0].Text;
                window.Close();
                return text;
            });
            Assert.Contains("Ports to open at a time", help);
        }

        /// <summary>Lists devices for the 32feet stand-in, each streaming from a loopback listener.</summary>
        private void BluetoothDevices(params string[] names) {
            List<string> lines = new List<string>();
            foreach(string name in names) {
                TcpListener device = new TcpListener(IPAddress.Loopback, 0);
                device.Start();
                Accept(device);
                _devices.Add(device);
                // Each line gives the name, an address with a suffix counting up from 10, and the
                // loopback endpoint. The second device gets suffix 11.
                lines.Add(name + ",00:11:22:33:44:" + (10 + lines.Count) + ",127.0.0.1:" + ((IPEndPoint)device.LocalEndpoint).Port);
            }
            string file = Path.Combine(_folder, "bluetooth.txt");
            File.WriteAllLines(file, lines.ToArray());
            Environment.SetEnvironmentVariable("BLUETOOTH_DEVICES", file);
        }

        private static void Accept(TcpListener device) {
            // Each accepted client is sent three bytes, and then the accept is re-armed for the
            // next connection. Stopping the listener in Dispose ends the loop with
            // ObjectDisposedException, which is swallowed.
            device.BeginAcceptTcpClient(result => {
                try {
                    TcpClient client = device.EndAcceptTcpClient(result);
                    client.GetStream().Write(new byte[] { 1, 2, 3 }, 0, 3);
                    Accept(device);
                } catch(ObjectDisposedException) {
                }
            }, null);
        }
    }
}
