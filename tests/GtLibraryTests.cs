/*
 * Exercises GtLibrary's static connect and listing calls, and the IDLUnit they return, against
 * GtStandIn device processes. Each test checks the returned values, the ErrorType of any thrown
 * GtLibraryException, and the exact request lines the device logged. USB amplifiers are found
 * through the port names in GT_USB_AMP_PORTS, which UsbPorts sets process-wide before each
 * connect; "EMU1" reaches a device on loopback port 30031, and other names are pty paths that
 * socat creates. The firmware, reconnect, preset and IO tests drive SensorDevice and IODevice
 * directly; they create devices through SensorManager and always destroy them in a finally block.
 * Because the environment variable and port 30031 are shared, these tests depend on xUnit running
 * the tests of one class one after another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using GtMonitorLibrary;
using Keyence.AS.GTMonitor.Model.Data;
using Keyence.AS.GTMonitor.Model.Sensor;
using Keyence.AS.GTMonitor.Model.Sensor.Data;
using Communication = Keyence.AS.GTMonitor.Model.Sensor.EndPoint.Communication;
using CommunicationSettingFactory = Keyence.AS.GTMonitor.Model.Sensor.EndPoint.Communication.CommunicationSettingFactory;
using Keyence.AS.GTMonitor.Model.Sensor.Types;
using Xunit;

namespace Tortavik.Tests {
    /// <summary>
    /// Every job of the library, through GtLibrary and the IDLUnit, and the firmware transfer through a
    /// SensorDevice that the manager joins, against the device stand-in.
    /// </summary>
    public class GtLibraryTests {
        /// <summary>
        /// The port that the EMU1 name reaches; a GtStandIn on it is found through
        /// UsbPorts("EMU1").
        /// </summary>
        private const int Emu1Port = 30031;
        /// <summary>
        /// Settings shared by every amplifier. The set line gives setting 040 of unit 00 the value
        /// 2, which the sampling test reads back as SamplingPeriod_x10.
        /// </summary>
        private static readonly string[] Amp = {
            "amp-type=GT2-UB1", "amp-serial=11112222", "revision=1.00", "head-type=GT2-H12", "head-range=012",
            "set=00,040,2",
        };

        /// <summary>
        /// Adds the sensor line with the head serial and the displayed value; the tests expect
        /// 1.2345 back as raw 12345 and -2.5 as -25000.
        /// </summary>
        private static GtStandIn UsbAmp(int port, bool pty, string headSerial, string value = "1.2345") {
            return new GtStandIn(port, pty, Amp.Concat(new[] { "sensor=" + headSerial + "," + value }).ToArray());
        }

        /// <summary>
        /// Sets the variable for the whole process, so it stays in effect for later connects until
        /// another call replaces it.
        /// </summary>
        private static void UsbPorts(params string[] ports) {
            Environment.SetEnvironmentVariable("GT_USB_AMP_PORTS", string.Join(",", ports));
        }

        /// <summary>
        /// Returns the ErrorType of the GtLibraryException the action must throw; any other outcome
        /// fails the test.
        /// </summary>
        private static ErrorType Error(Action action) {
            return Assert.Throws<GtLibraryException>(() => action()).ErrorType;
        }

        [Fact]
        public void GetUsbAmpIdsListsEmulatedAndSerialAmplifiers() {
            using(GtStandIn emulated = UsbAmp(Emu1Port, false, "87654321"))
            using(GtStandIn serial = UsbAmp(0, true, "55556666")) {
                // EMU9 (port 30039) and the missing serial path have nothing behind them.
                UsbPorts("EMU1", "EMU9", serial.PtyPath, serial.PtyPath + ".missing");
                // Only the two ports with a running device are listed, each as head serial, a
                // three-digit field and the head type.
                Assert.Equal(new[] { "87654321-000-GT2-H12", "55556666-012-GT2-H12" }, GtLibrary.GetUsbAmpIds());
            }
        }

        [Fact]
        public void ConnectUsbAmpOverASerialPortReadsRawValues() {
            using(GtStandIn serial = UsbAmp(0, true, "55556666", "-2.5")) {
                UsbPorts(serial.PtyPath);
                using(IDLUnit unit = GtLibrary.ConnectUsbAmp("55556666-012-GT2-H12")) {
                    Assert.Equal("55556666-012-GT2-H12", unit.GetUsbId());
                    // -2.5 read through the socat pty comes back as -25000.
                    Assert.Equal(new[] { -25000 }, unit.GetRawValues());
                }
                // Saw polls for up to 5 s, so the write only has to appear in the device's log,
                // not be logged at once.
                Assert.True(serial.Saw("SW,00,048,0"));
            }
        }

        [Fact]
        public void RawValuesFollowTheDevice() {
            using(GtStandIn amp = UsbAmp(Emu1Port, false, "87654321"))
            using(IDLUnit unit = ConnectEmu1()) {
                Assert.Equal("87654321-000-GT2-H12", unit.GetUsbId());
                Assert.Equal(new[] { 12345 }, unit.GetRawValues());
            }
        }

        [Fact]
        public void SamplingPeriodIsReadAndWritten() {
            using(GtStandIn amp = UsbAmp(Emu1Port, false, "87654321"))
            using(IDLUnit unit = ConnectEmu1()) {
                // The amplifier starts with 2 in setting 040, read as x10; setting x500 is sent as
                // the value 4 and is then read back as x500.
                Assert.Equal(SamplingPeriod.SamplingPeriod_x10, unit.GetSamplingPeriod(0));
                unit.SetSamplingPeriod(0, SamplingPeriod.SamplingPeriod_x500);
                Assert.Equal(SamplingPeriod.SamplingPeriod_x500, unit.GetSamplingPeriod(0));
                Assert.True(amp.Saw("SW,00,040,4"));
            }
        }

        [Fact]
        public void InitialResetWritesZeroThenOne() {
            using(GtStandIn amp = UsbAmp(Emu1Port, false, "87654321"))
            using(IDLUnit unit = ConnectEmu1()) {
                unit.InitialReset();
                // The two writes to 054 must be adjacent in the request log, zero immediately
                // before one; on failure the whole log is the message.
                Assert.True(amp.Saw(requests => {
                    int zero = Array.IndexOf(requests, "SW,00,054,0");
                    return zero >= 0 && zero + 1 < requests.Length && requests[zero + 1] == "SW,00,054,1";
                }), string.Join("\n", amp.Requests));
            }
        }

        [Fact]
        public void RunTimeReadingCountsTheReadsDone() {
            using(GtStandIn amp = UsbAmp(Emu1Port, false, "87654321"))
            using(IDLUnit unit = ConnectEmu1()) {
                // Connecting already issues M0 reads, so the count is measured from the number
                // logged before RunTimeReading.
                Assert.True(amp.Saw("M0"));
                int before = amp.Requests.Count(c => c == "M0");
                int count = unit.RunTimeReading(300);
                Assert.True(count > 0);
                Assert.True(amp.Saw(requests => requests.Count(c => c == "M0") - before >= count));
                // The device may log one M0 more than the returned count, never fewer.
                Assert.InRange(amp.Requests.Count(c => c == "M0") - before, count, count + 1);
            }
        }

        [Fact]
        public void DynamicReadsGiveTheBufferedValues() {
            using(GtStandIn amp = UsbAmp(Emu1Port, false, "87654321", "0.5"))
            using(IDLUnit unit = ConnectEmu1()) {
                // With 10 as the second argument, the buffering address reaches 10 after the
                // reset. All ten reads, the peak and the bottom then equal the device value 0.5 as
                // 5000.
                unit.SetDynamicReadParameter(true, 10, 2);
                unit.ResetDynamicReads();
                // Gives the device time to fill its buffer before it is read.
                Thread.Sleep(100);
                Assert.Equal(10, unit.GetDynamicReadBufferingAddress());
                Assert.Equal(Enumerable.Repeat(5000, 10).ToArray(), unit.GetDynamicReads(0, 10));
                Assert.Equal(5000, unit.GetDynamicReadPeakValue());
                Assert.Equal(5000, unit.GetDynamicReadBottomValue());
                Assert.True(amp.Saw("SW,00,305,02"));
                Assert.True(amp.Saw("SW,00,303,0010"));
                Assert.True(amp.Saw("SW,00,304,1"));
                Assert.True(amp.Saw("SW,00,301,0005"));
            }
        }

        [Fact]
        public void DynamicReadParametersAreChecked() {
            using(GtStandIn amp = UsbAmp(Emu1Port, false, "87654321"))
            using(IDLUnit unit = ConnectEmu1()) {
                // A second argument of 3601 is refused, and so is a third argument of 11 when the
                // second is 10.
                Assert.Equal(ErrorType.ParameterError, Error(() => unit.SetDynamicReadParameter(true, 3601, 1)));
                Assert.Equal(ErrorType.ParameterError, Error(() => unit.SetDynamicReadParameter(true, 10, 11)));
                // With the second argument at 10, reads of 7 and of 15 from 0 are refused, while
                // the buffered-read test reads exactly 10.
                unit.SetDynamicReadParameter(false, 10, 1);
                Assert.Equal(ErrorType.ParameterError, Error(() => unit.GetDynamicReads(0, 7)));
                Assert.Equal(ErrorType.ParameterError, Error(() => unit.GetDynamicReads(0, 15)));
            }
        }

        [Fact]
        public void RefusedDynamicReadWritesAreParameterErrors() {
            // The refuse lines make the device reject writes to 305 and 053 on unit 00, and the
            // library must report each rejection as ParameterError.
            using(GtStandIn amp = new GtStandIn(Emu1Port, false, Amp.Concat(new[] { "sensor=87654321,1.0", "refuse=00,305", "refuse=00,053" }).ToArray()))
            using(IDLUnit unit = ConnectEmu1()) {
                Assert.Equal(ErrorType.ParameterError, Error(() => unit.SetDynamicReadParameter(true, 10, 1)));
                Assert.Equal(ErrorType.ParameterError, Error(() => unit.ResetDynamicReads()));
            }
        }

        [Fact]
        public void DisconnectEndsTheUnitAndFreesTheConnectionType() {
            using(GtStandIn amp = UsbAmp(Emu1Port, false, "87654321")) {
                // Not in a using block, so Disconnect and Dispose are called explicitly, in that
                // order.
                IDLUnit unit = ConnectEmu1();
                unit.Disconnect();
                // After Disconnect, a read on the unit fails with ConnectionError.
                Assert.Equal(ErrorType.ConnectionError, Error(() => unit.GetRawValues()));
                unit.Dispose();
                // Waits until the release after Dispose has finished; while a unit is open,
                // GetUsbAmpIds fails with ConnectionTypeError instead of listing.
                Thread.Sleep(200);
                Assert.Equal(new[] { "87654321-000-GT2-H12" }, GtLibrary.GetUsbAmpIds());
            }
        }

        [Fact]
        public void ConnectUsbAmpRefusesAnUnknownSerialAndASecondConnectionType() {
            using(GtStandIn amp = UsbAmp(Emu1Port, false, "87654321")) {
                UsbPorts("EMU1");
                // No amplifier on the listed ports has this id, so the connect is refused.
                Assert.Equal(ErrorType.ParameterError, Error(() => GtLibrary.ConnectUsbAmp("00000000-000-GT2-H12")));
                using(IDLUnit unit = ConnectEmu1()) {
                    // While a USB unit is open, listing amplifiers and connecting over Ethernet
                    // are both refused with ConnectionTypeError.
                    Assert.Equal(ErrorType.ConnectionTypeError, Error(() => GtLibrary.GetUsbAmpIds()));
                    Assert.Equal(ErrorType.ConnectionTypeError, Error(() => GtLibrary.ConnectEther("127.0.0.1", 1, 1)));
                }
            }
        }

        [Fact]
        public void ConnectRs232CCountsUnitsAndRefusesDynamicReads() {
            // The device has two sensors, 0.1 and 0.2. Asking for 3 units is a UnitNumberError,
            // and asking for 2 connects and reads 1000 and 2000.
            using(GtStandIn unitDevice = new GtStandIn(0, true, "set=99,050,1", "set=99,060,16920", "set=99,061,16920",
                      "sensor=1,0.1", "sensor=2,0.2")) {
                Assert.Equal(ErrorType.UnitNumberError, Error(() => GtLibrary.ConnectRs232C(unitDevice.PtyPath, 3, BaudRateType.bps9600, ParityType.None, DataBitsType.Eight)));
                using(IDLUnit unit = GtLibrary.ConnectRs232C(unitDevice.PtyPath, 2, BaudRateType.bps9600, ParityType.None, DataBitsType.Eight)) {
                    Assert.Equal(new[] { 1000, 2000 }, unit.GetRawValues());
                    // Dynamic reads are refused on an RS-232C unit with ConnectionTypeError, as
                    // they are on the Ethernet unit below.
                    Assert.Equal(ErrorType.ConnectionTypeError, Error(() => unit.GetDynamicReadBufferingAddress()));
                    Assert.Equal(ErrorType.ConnectionTypeError, Error(() => unit.ResetDynamicReads()));
                }
            }
        }

        [Fact]
        public void ConnectEtherReadsTheControllersSensors() {
            using(GtStandIn controller = new GtStandIn(0, false, "numbering=1", "sensor=1,0.1", "sensor=2,-0.2",
                      "set=01,193,+000004006", "set=02,193,+000004010", "set=01,033,+000000000", "set=02,033,+000000000")) {
                // A unit count of 1 does not match the controller's two sensors and is refused.
                Assert.Equal(ErrorType.UnitNumberError, Error(() => GtLibrary.ConnectEther("127.0.0.1", controller.Port, 1)));
                using(IDLUnit unit = GtLibrary.ConnectEther("127.0.0.1", controller.Port, 2)) {
                    // An Ethernet unit's id is the address, a colon, the port, then -0.
                    Assert.Equal("127.0.0.1:" + controller.Port + "-0", unit.GetUsbId());
                    Assert.Equal(new[] { 1000, -2000 }, unit.GetRawValues());
                    unit.InitialReset();
                    // On the controller, InitialReset is a write of +000000001 to 005 on unit 01,
                    // not the 054 pair sent to the USB amplifier.
                    Assert.True(controller.Saw("SW,01,005,+000000001"));
                    Assert.Equal(ErrorType.ConnectionTypeError, Error(() => unit.GetDynamicReadPeakValue()));
                }
            }
        }

        [Fact]
        public void FirmwareIsSentAndReceivedBackOverASerialPort() {
            using(GtStandIn amp = UsbAmp(0, true, "55556666")) {
                ConnectedDevice(amp.PtyPath, device => {
                    // The device has no image yet, so it sends nothing: the receive times out and
                    // the endpoint is back on the line protocol.
                    Assert.True(device.ToFirmwareUpdateMode().Result);
                    AggregateException timeout = Assert.Throws<AggregateException>(() => device.ReciveFirmwareFile(null).Wait());
                    Assert.IsType<TimeoutException>(timeout.InnerException);
                    // A value read after the timeout shows the endpoint answers line requests
                    // again.
                    Assert.Equal(new[] { 12345 }, RawValues(device));
                    FirmwareRoundTrip(amp, device);
                });
            }
        }

        [Fact]
        public void FirmwareIsSentAndReceivedBackOverTheEmulationPath() {
            using(GtStandIn amp = UsbAmp(Emu1Port, false, "87654321")) {
                ConnectedDevice("EMU1", device => FirmwareRoundTrip(amp, device));
            }
        }

        [Fact]
        public void ReconnectingAfterTheConnectionDroppedRaisesEachResponseOnce() {
            // Kept outside a using block because the action replaces it with a new device on the
            // same port; finally disposes whichever instance is current then.
            GtStandIn amp = UsbAmp(Emu1Port, false, "87654321");
            try {
                ConnectedDevice("EMU1", device => {
                    // Killing the device drops the connection, which the SensorDevice must notice
                    // within 5 s.
                    amp.Dispose();
                    Assert.True(SpinWait.SpinUntil(() => !device.IsConnected, 5000));
                    amp = UsbAmp(Emu1Port, false, "87654321");
                    // Reconnects the same SensorDevice object to the restarted device.
                    Assert.Equal(new[] { ErrorStatus.None }, device.ConnectAsync(false).Result);
                    int responses = 0;
                    // Subscribed only after the reconnect, and counting only M0 responses.
                    device.ResponseRecieved += (s, e) => { if(e.Response.Command == "M0") Interlocked.Increment(ref responses); };
                    Assert.Equal(new[] { 12345 }, RawValues(device));
                    // Waits long enough for any late duplicate event to arrive before the count is
                    // checked.
                    Thread.Sleep(300);
                    // The single read must raise exactly one M0 response, even though this device
                    // object has connected twice.
                    Assert.Equal(1, responses);
                });
            } finally {
                amp.Dispose();
            }
        }

        [Fact]
        public void AFailedPresetWritesNoThresholdsToAController() {
            using(GtStandIn controller = new GtStandIn(0, false, "numbering=1", "sensor=1,0.1", "set=01,193,+000004006", "set=01,033,+000000000")) {
                // An Ethernet device made through the manager and given a UsbSensorLibrary, whose
                // measurement module and value coordinator the preset uses.
                SensorDevice device = SensorManager.Instance.CreateSensorDevice(CommunicationSettingFactory.Create("GT2-DLEther", new IPEndPoint(IPAddress.Loopback, controller.Port)));
                device.SetSensorLibrary(new UsbSensorLibrary());
                try {
                    Assert.Equal(new[] { ErrorStatus.None }, device.ConnectAsync(false).Result);
                    // An error reading, parsed as the device's replies are, leaves nothing to preset from.
                    Assert.False(new OutputValue(true, "id", "+EEE.EEEE", device.SensorLibrary.GetMeasurementModule(0), device.SensorLibrary.SensorValueCoordinator).IsOK);
                    // Earlier requests are skipped so that only writes caused by the preset are
                    // looked for.
                    int before = controller.Requests.Length;
                    device.Preset(0).Wait();
                    // Waits so that any write the preset sent would already be logged before the
                    // check.
                    Thread.Sleep(300);
                    Assert.DoesNotContain(controller.Requests.Skip(before), c => c.StartsWith("SW"));
                } finally {
                    SensorManager.Instance.DestorySensorDevice(device.DeviceId).Wait();
                }
            }
        }

        [Fact]
        public void AnIODeviceConnectsWithTheResetCheckAndReportsARefusedSignalWrite() {
            // The refuse line makes the device reject the write to 049 on unit 00, which the test
            // expects SetOutSignalImidiate to send.
            using(GtStandIn amp = new GtStandIn(0, true, Amp.Concat(new[] { "sensor=55556666,1.0", "refuse=00,049" }).ToArray()))
            using(IODevice device = new IODevice(CommunicationSettingFactory.Create(amp.PtyPath))) {
                // true asks for the reset check during connect, unlike ConnectedDevice's false.
                Assert.Equal(new[] { ErrorStatus.None }, device.ConnectAsync(true).Result);
                int errors = 0;
                // Attached after connecting, so only errors from the signal write are counted.
                device.ErrorOccurred += (s, e) => errors++;
                Assert.True(device.SetOutSignalImidiate(1).Result.IsError);
                Assert.Equal(1, errors);
            }
        }

        [Fact]
        public void AFailedOpenOfASerialPortGivesTheOpensOwnError() {
            // A path inside a new empty folder, so opening it always fails.
            string missing = System.IO.Path.Combine(ProgramRunner.NewTempFolder(), "COM8");
            ICommunicationSetting serial = CommunicationSettingFactory.Create("GT2-DLSerial", missing, Communication.BaudRateType.bps9600, Communication.ParityType.None, Communication.DataBitsType.Eight);
            // Both the plain port-name setting and the explicit serial setting must surface the
            // IOException from the open.
            foreach(ICommunicationSetting setting in new[] { CommunicationSettingFactory.Create(missing), serial }) {
                using(OpeningDevice device = new OpeningDevice(setting)) {
                    AggregateException failure = Assert.Throws<AggregateException>(() => device.Open().Wait());
                    Assert.IsAssignableFrom<System.IO.IOException>(failure.InnerException);
                }
            }
        }

        /// <summary>Opens its endpoint directly, where ConnectAsync would hide the failure.</summary>
        private sealed class OpeningDevice : SensorDevice {
            public OpeningDevice(ICommunicationSetting setting) : base(setting) { }
            public System.Threading.Tasks.Task<bool> Open() { return EndPoint.OpenAsync(); }
        }

        /// <summary>A device created by the manager and connected, as GtLibrary joins a USB amplifier.</summary>
        private static void ConnectedDevice(string port, Action<SensorDevice> action) {
            SensorDevice device = SensorManager.Instance.CreateSensorDevice(CommunicationSettingFactory.Create(port));
            try {
                // Connects without the reset check; a failed connect fails the test before the
                // action runs.
                Assert.Equal(new[] { ErrorStatus.None }, device.ConnectAsync(false).Result);
                action(device);
            } finally {
                // Always destroyed, even when an assertion in the action fails, so later tests
                // start with no device held for the port.
                SensorManager.Instance.DestorySensorDevice(device.DeviceId).Wait();
            }
        }

        /// <summary>Sends 300 bytes (three packets, the last padded), receives them back, then reads a value.</summary>
        private static void FirmwareRoundTrip(GtStandIn amp, SensorDevice device) {
            // 300 bytes of a repeating pattern, so a dropped or shifted byte would change what
            // comes back.
            byte[] image = Enumerable.Range(0, 300).Select(i => (byte)(i * 7)).ToArray();
            Progress sent = new Progress(), received = new Progress();
            Assert.True(device.ToFirmwareUpdateMode().Result);
            Assert.True(device.SendFirmwareFile(image, sent).Result);
            Assert.True(amp.Saw("firmware EOT"));
            Assert.True(device.ToFirmwareUpdateMode().Result);
            // The image comes back padded with 84 bytes of 0x1A to 384 bytes, three 128-byte
            // packets.
            Assert.Equal(image.Concat(Enumerable.Repeat((byte)0x1A, 84)).ToArray(), device.ReciveFirmwareFile(received).Result);
            // Send progress is a percentage after each packet: 128, 256 and all 300 bytes of 300
            // give 33, 66 and 100. Receive progress counts bytes received.
            Assert.Equal(new[] { 33, 66, 100 }, sent.Values);
            Assert.Equal(new[] { 128, 256, 384 }, received.Values);
            // After the transfer the endpoint must answer line reads again.
            Assert.Equal(new[] { 12345 }, RawValues(device));
        }

        private static int[] RawValues(SensorDevice device) {
            // FixedValue is the integer reading, for example 1.2345 as 12345.
            return device.ReadOutputValueAsync(CancellationToken.None).Result.Select(c => c.FixedValue).ToArray();
        }

        /// <summary>
        /// Records each reported value in order, for comparison with the expected progress steps.
        /// </summary>
        private sealed class Progress : Keyence.AS.GTMonitor.Common.IProgress<int> {
            public readonly List<int> Values = new List<int>();
            public void Report(int reportValue) { Values.Add(reportValue); }
        }

        /// <summary>
        /// Limits the port list to EMU1 and connects by id, so an amplifier must already be running
        /// on port 30031.
        /// </summary>
        private static IDLUnit ConnectEmu1() {
            UsbPorts("EMU1");
            return GtLibrary.ConnectUsbAmp("87654321-000-GT2-H12");
        }
    }
}
