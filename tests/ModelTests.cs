/*
 * Tests of the sensor model's building blocks: parsing device reply lines, converting between
 * sensor value strings and scaled integers, the measurement module's output check, task chaining,
 * stream writes, serialised sections and the device registry. Each test builds its own objects,
 * except the registry test, which uses the shared SensorManager.Instance and so leaves the
 * registry as it found it.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Keyence.AS.GTMonitor.Common.Extensions;
using Keyence.AS.GTMonitor.Model.Common;
using Keyence.AS.GTMonitor.Model.Sensor;
using Keyence.AS.GTMonitor.Model.Sensor.Data;
using Keyence.AS.GTMonitor.Model.Sensor.EndPoint.Communication;
using Xunit;

namespace Tortavik.Tests {
    /// <summary>The parts of the GT model that every job rests on.</summary>
    public class ModelTests {
        /// <summary>
        /// A reply line is split on commas. The first field is the command and the rest is the
        /// value, so "SR,01,204,..." yields sensor 1, data 204 and the trailing text with its
        /// padding kept. A leading "ER" marks an error and moves the command to the second field.
        /// </summary>
        [Fact]
        public void ResponsesParseAsTheReadersExpect() {
            SingleReadData read = new SingleReadData(new DeviceResponse("SR,01,204,GT2-UB1   "));
            Assert.Equal(1, read.SensorNo);
            Assert.Equal(204, read.DataNo);
            Assert.Equal("GT2-UB1   ", read.ValueText);

            DeviceResponse write = new DeviceResponse("SW,00,054");
            Assert.Equal("SW", write.Command);
            Assert.False(write.IsError);

            DeviceResponse values = new DeviceResponse("M0,+001.2345,-000.5000");
            Assert.Equal("M0", values.Command);
            Assert.Equal(new[] { "+001.2345", "-000.5000" }, values.Value.Split(','));

            DeviceResponse error = new DeviceResponse("ER,SR,20");
            Assert.True(error.IsError);
            Assert.Equal("SR", error.Command);
            Assert.Equal("20", error.Value);
        }

        /// <summary>
        /// With these settings the assertions show four fractional digits read as an integer scaled
        /// by 10,000, so "+001.2345" becomes 12345 and "-000.5000" becomes -5000. The three marker
        /// strings each map to their own integer and back to the same string. Unparsable text maps
        /// to the error marker's integer.
        /// </summary>
        [Fact]
        public void SensorValueCoordinatorConvertsValuesAndMarkers() {
            SensorValueCoordinator coordinator = new SensorValueCoordinator(8, 4, "+EEE.EEEE", "+FFF.FFFF", "-FFF.FFFF", null);
            Assert.Equal(12345, coordinator.FromSensorStoredValue("+001.2345"));
            Assert.Equal(-5000, coordinator.FromSensorStoredValue("-000.5000"));
            Assert.Equal("+001.2345", coordinator.ToSensorSendString(12345));
            Assert.Equal("-000.5000", coordinator.ToSensorStoredString(-5000));

            int error = coordinator.FromSensorStoredValue("+EEE.EEEE");
            int over = coordinator.FromSensorStoredValue("+FFF.FFFF");
            int under = coordinator.FromSensorStoredValue("-FFF.FFFF");
            Assert.Equal(3, new[] { error, over, under }.Distinct().Count());
            Assert.Equal("+EEE.EEEE", coordinator.ToSensorStoredString(error));
            Assert.Equal("+FFF.FFFF", coordinator.ToSensorStoredString(over));
            Assert.Equal("-FFF.FFFF", coordinator.ToSensorStoredString(under));
            Assert.Equal(error, coordinator.FromSensorStoredValue("garbage"));

            // With width 9 and no fraction, 1 is written as a sign and nine digits.
            Assert.Equal("+000000001", new SensorValueCoordinator(9).ToSensorSendString(1));
        }

        /// <summary>
        /// With Span 20000, the reading "+001.0000" is expected to give a fixed value of 20000,
        /// which lies inside HI and LO, so it is OK. The error marker string is not OK.
        /// </summary>
        [Fact]
        public void OutputValuesPassThroughTheMeasurementModule() {
            using(MeasurementLib.MeasurementModule module = new MeasurementLib.MeasurementModule(false) { Span = 20000, HI = 100000, LO = -100000 }) {
                OutputValue value = new OutputValue(true, "id", "+001.0000", module, SensorValueCoordinator.Default);
                Assert.Equal(20000, value.FixedValue);
                Assert.True(value.IsOK);
                Assert.False(new OutputValue(true, "id", "+EEE.EEEE", module, SensorValueCoordinator.Default).IsOK);
            }
        }

        /// <summary>
        /// Both sources must stay incomplete until the task returned by the continuation completes.
        /// This shows that the returned task is awaited rather than counted as the result. The 50
        /// ms sleep gives an unwrapping fault time to show up early.
        /// </summary>
        [Fact]
        public void ContinueWithSyncCompletesWhenTheReturnedTaskDoes() {
            TaskCompletionSource<int> inner = new TaskCompletionSource<int>();
            Task<int> chained = TaskEx.FromResult(() => 1).ContinueWithSync(_ => inner.Task);
            Task<int> fromPlainTask = TaskEx.Delay(TimeSpan.Zero).ContinueWithSync(_ => inner.Task);
            Thread.Sleep(50);
            Assert.False(chained.IsCompleted);
            Assert.False(fromPlainTask.IsCompleted);
            inner.SetResult(7);
            Assert.Equal(7, chained.Result);
            Assert.Equal(7, fromPlainTask.Result);
        }

        /// <summary>
        /// Each pass checks one write method against its own listener. Port 0 lets the system pick
        /// a free port.
        /// </summary>
        [Fact]
        public void StreamWritesFaultWhenTheConnectionWasReset() {
            foreach(Func<NetworkStream, Task> write in new Func<NetworkStream, Task>[] { c => c.WriteStringAsync("M0"), c => c.WriteAsync(new byte[] { 1 }) }) {
                TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                using(TcpClient client = new TcpClient()) {
                    client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
                    // The peer resets the connection.
                    using(TcpClient peer = listener.AcceptTcpClient()) peer.LingerState = new LingerOption(true, 0);
                    // Linger (true, 0) makes the peer's close send a reset instead of a normal
                    // shutdown. The 100 ms sleep lets that reset reach the client before the
                    // write. Wait wraps the write's fault in an AggregateException.
                    listener.Stop();
                    Thread.Sleep(100);
                    Assert.Throws<AggregateException>(() => write(client.GetStream()).Wait());
                }
            }
        }

        /// <summary>
        /// The semaphore has one slot, so the second section cannot enter while the first one's
        /// task is pending. The second runs on a pool thread because its .Result blocks until it
        /// gets the slot.
        /// </summary>
        [Fact]
        public void CriticalSectionRunsOneRequestAtATime() {
            SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);
            TaskCompletionSource<int> first = new TaskCompletionSource<int>();
            Task<int> firstSection = semaphore.CriticalSection(() => first.Task);
            bool secondStarted = false;
            Task<int> secondSection = TaskEx.Run(() => semaphore.CriticalSection(() => {
                secondStarted = true;
                return TaskEx.FromResult(() => 2);
            }).Result);
            Thread.Sleep(100);
            Assert.False(secondStarted);
            // Completing the first task frees the slot, and only then does the second body run and
            // return 2.
            first.SetResult(1);
            Assert.Equal(1, firstSection.Result);
            Assert.Equal(2, secondSection.Result);
            Assert.True(secondStarted);
        }

        /// <summary>
        /// The registry is a process-wide singleton, so the test removes the device it adds.
        /// Destroying an id a second time, when it is already gone, must still complete within the
        /// five-second wait.
        /// </summary>
        [Fact]
        public void SensorManagerCreatesListsAndDestroysDevices() {
            SensorDevice device = SensorManager.Instance.CreateSensorDevice(CommunicationSettingFactory.Create("EMU7"));
            Assert.Equal("EMU7", device.DeviceId);
            Assert.Contains(device, SensorManager.Instance.SensorDevices);
            Assert.True(SensorManager.Instance.DestorySensorDevice("EMU7").Wait(5000));
            Assert.DoesNotContain(SensorManager.Instance.SensorDevices, c => c.DeviceId == "EMU7");
            Assert.True(SensorManager.Instance.DestorySensorDevice("EMU7").Wait(5000));
        }
    }
}
