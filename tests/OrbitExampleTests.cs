/*
 * Drives the example form's buttons and checks the text each one appends to the output box,
 * against a per-test copy of the settings file that the connection reads. Every test gets its own
 * copy through the ORBIT_SETTINGS variable and its own form, created and closed on the FormHost
 * thread. Tests change the file between clicks to add, remove or alter modules and readings. Steps
 * such as connect, ping or reconnect then show whether the form picks up the change.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using OrbitDotNETCSharpExample;
using Xunit;

namespace Tortavik.Tests {
    /// <summary>Each button of the Orbit example, through Form1, against the Orbit3 stand-in's settings.</summary>
    public sealed class OrbitExampleTests : IDisposable {
        /// <summary>
        /// A fresh temp folder per test instance keeps edits from one test out of the others.
        /// </summary>
        private readonly string _settings = Path.Combine(ProgramRunner.NewTempFolder(), "orbit.conf");
        private readonly Form1 _form;

        public OrbitExampleTests() {
            // The variable must be set before the form is built, because the form is created right
            // after it.
            File.Copy(Path.Combine(ProcessRunner.Root, "OrbitDotNETCSharpExample", "orbit.conf"), _settings);
            Environment.SetEnvironmentVariable("ORBIT_SETTINGS", _settings);
            _form = FormHost.Invoke(() => {
                Form1 form = new Form1();
                form.Show();
                return form;
            });
        }

        public void Dispose() {
            FormHost.Invoke(() => { if(!_form.IsDisposed) _form.Close(); });
        }

        /// <summary>Clicks the button and returns what it wrote to the output.</summary>
        private string Press(string button) {
            // Only the text appended after this length is returned, so earlier clicks cannot
            // satisfy a later assertion.
            int before = FormHost.Invoke(() => Output().Length);
            FormHost.Click(_form, button);
            return FormHost.Invoke(() => Output().Substring(before));
        }

        private string Output() {
            return FormHost.Field<TextBox>(_form, "tbOutput").Text;
        }

        /// <summary>Writes the edit beside the settings and then moves it over them, so a reading
        /// taken meanwhile neither sees a half-written file nor keeps the write out.</summary>
        private void Edit(string from, string to) {
            // If the text is not found, Replace leaves the file unchanged and the edit does
            // nothing.
            File.WriteAllText(_settings + ".new", File.ReadAllText(_settings).Replace(from, to));
            // A null backup name means the old settings are not kept.
            File.Replace(_settings + ".new", _settings, null);
        }

        [Fact]
        public void ConnectListsTheNetworks() {
            string output = Press("bConnect");
            Assert.Contains("Connected to Orbit", output);
            Assert.Contains("Found 1 Networks:", output);
            Assert.Contains("\t\tOrbit USB Network 0\r\n", output);
            // A second connect on an open connection only reports that it is already connected.
            Assert.Contains("Already connected to Orbit", Press("bConnect"));
        }

        [Fact]
        public void ConnectFailsWithoutTheServer() {
            // Without the settings file, connecting fails, and later buttons report that there is
            // no connection.
            File.Delete(_settings);
            Assert.Contains("ERROR:", Press("bConnect"));
            Assert.Contains("Not connected to Orbit", Press("bListModules"));
        }

        [Fact]
        public void DisconnectEndsTheConnection() {
            Press("bConnect");
            Assert.Contains("Disconnected from Orbit", Press("bDisconnect"));
            Assert.Contains("Not connected to Orbit", Press("bReadInUnits"));
        }

        [Fact]
        public void FindHotSwappableAddsTheWaitingModules() {
            Press("bConnect");
            Assert.Contains("Found 4 modules", Press("bFindHotSwappable"));
            Assert.Contains("\tLT3\r\n", Press("bListModules"));
        }

        [Fact]
        public void NotifyAddWaitsForAModule() {
            // Removing LT3's waiting line first means the only module that can notify is the LT9
            // line added later.
            Edit("module LT3 | probe | 30000 | 3.0 | waiting\n", "");
            Press("bConnect");
            int before = FormHost.Invoke(() => Output().Length);
            // BeginClick is used because the handler stays in its wait. The 500 ms sleep lets it
            // start waiting before LT9 appears.
            FormHost.BeginClick(_form, "bNotifyAdd");
            Thread.Sleep(500);
            Edit("module LT2 | probe | 20000 | 2.0 | burst\n", "module LT2 | probe | 20000 | 2.0 | burst\nmodule LT9 | probe | 9 | 0.9 | waiting\n");
            string output = FormHost.Invoke(() => Output().Substring(before));
            Assert.Contains("Waiting for module to notify", output);
            Assert.Contains("Module added.", output);
            Assert.Contains("\tLT9\r\n", Press("bListModules"));
        }

        [Fact]
        public void PingReReadsTheModuleList() {
            Press("bConnect");
            Edit("module LT2 | probe | 20000 | 2.0 | burst\n", "");
            Assert.Contains("Ping complete.", Press("bPing"));
            Assert.DoesNotContain("LT2", Press("bListModules"));
        }

        [Fact]
        public void ReadingsInUnitsAndCountsFollowZeroAndResetZero() {
            // Straight after connecting, before any find, ping or add.
            Press("bConnect");
            Assert.Contains("\tLT1\t1.050000\r\n", Press("bReadInUnits"));
            Assert.Contains("\tLT2\t20000\r\n", Press("bReadInCounts"));
            // Zeroing sets the current readings as the offset, so LT1 reads 0 in units.
            Press("bZeroReadings");
            Assert.Contains("\tLT1\t0.000000\r\n", Press("bReadInUnits"));
            // Raising LT2 from 20000 to 20500 counts then reads 20500 − 20000 = 500 against the
            // zero. After reset, the raw 20500 counts and 2.05 units come back.
            Edit("20000 | 2.0", "20500 | 2.05");
            Assert.Contains("\tLT2\t500\r\n", Press("bReadInCounts"));
            Press("bResetZero");
            Assert.Contains("\tLT2\t20500\r\n", Press("bReadInCounts"));
            Assert.Contains("\tLT2\t2.050000\r\n", Press("bReadInUnits"));
        }

        [Fact]
        public void ListModulesNamesEveryModule() {
            Press("bConnect");
            string output = Press("bListModules");
            Assert.Contains("3 modules connected to Orbit USB Network 0", output);
            // The modules are listed in the order WCM1, LT1, LT2.
            Assert.Contains("\tWCM1\r\n\tLT1\r\n\tLT2\r\n", output);
        }

        [Fact]
        public void DynamicReadsCollectOneHundredReadings() {
            Press("bConnect");
            string output = Press("bDynamicRead");
            Assert.Contains("Dynamic collection complete.", output);
            Assert.Contains("Dynamic Error Value :No error", output);
            Assert.Contains("\tRead#\tWCM1\tLT1\tLT2\t", output);
            // Read 99 is the last of one hundred reads numbered from 0.
            Assert.Contains("\t99\t0.000000\t\t1.050000\t\t2.000000\t\t\r\n", output);
            Assert.Contains("network speed changed: eNormal", output);
        }

        [Fact]
        public void Dynamic2ReadsCollectOneHundredReadings() {
            Press("bConnect");
            string output = Press("bDynamic2");
            Assert.Contains("Dynamic 2 collection complete.", output);
            Assert.Contains("\t99\t0.000000\t\t1.050000\t\t2.000000\t\t\r\n", output);
            // Removing the capability words only takes effect after reconnecting, which is why the
            // test disconnects and connects again.
            Edit(" | dynamic | dynamic2", "");
            Press("bDisconnect");
            Press("bConnect");
            Assert.Contains("not Dynamic 2 capable", Press("bDynamic2"));
        }

        [Fact]
        public void ReadBurstReadsTheCapableModules() {
            Press("bConnect");
            string output = Press("bReadBurst");
            Assert.Contains("Read Burst of 3 contiguously capable modules", output);
            Assert.Contains("ReadBurst Error Status: No error", output);
            Assert.Contains("\tLT2\t2.000000\t\tNo error\r\n", output);
        }

        [Fact]
        public void WcmReadNormalReadsTheChannel() {
            Press("bConnect");
            string output = Press("bWCM_ReadNormal");
            Assert.Contains("Channel 0. ID: CH-A, Stroke: 10. ", output);
            Assert.Contains("Reading (From ReadAllChannels): 1.2345. ", output);
            Assert.Contains("Reading (From Single Channel): 1.2345. ", output);
            // Changing WCM1's type needs a ping to re-read the module list. Index 0 is WCM1's
            // place in that list.
            Edit("module WCM1 | wcm", "module WCM1 | probe");
            Press("bPing");
            Assert.Contains("Module at index 0 is NOT a WCM module.", Press("bWCM_ReadNormal"));
        }

        [Fact]
        public void WcmReadTaggedReportsTheNewTag() {
            Press("bConnect");
            Assert.Contains("Waiting until device is connected...", Press("bWCM_ReadTagged"));
            FormHost.WaitUntil(() => FormHost.Invoke(() => Output()).Contains("Waiting for tag."), TimeSpan.FromSeconds(10), "the tag wait");
            // The tagged reading changes from 1.2345 with tag 1 to 1.3 with tag 2, which the
            // waiting task should report.
            Edit("1.2345 | ok | 1", "1.3 | ok | 2");
            FormHost.WaitUntil(() => FormHost.Invoke(() => Output()).Contains("New tagged reading: 1.3. Status: 0. Tag number: 2"), TimeSpan.FromSeconds(10), "the new tag");
            // The task re-enables the button in a later Invoke than the one that writes the reading.
            FormHost.WaitUntil(() => FormHost.Invoke(() => FormHost.Field<Button>(_form, "bWCM_ReadTagged").Enabled), TimeSpan.FromSeconds(10), "the button");
        }

        [Fact]
        public void CloseDisconnects() {
            Press("bConnect");
            // The private connection object is taken before Close, because the form is gone
            // afterwards. Its Connected property is then read by reflection.
            object orbit = FormHost.Field<object>(_form, "Orbit");
            FormHost.Click(_form, "bClose");
            Assert.False((bool)orbit.GetType().GetProperty("Connected").GetValue(orbit, null));
        }
    }
}
