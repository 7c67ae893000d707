/*
 * Matches outgoing text commands with incoming responses and runs XModem firmware transfers over a
 * connection that derived classes supply through Send and the two receive hooks.
 * SendAndResponseAsync lists a condition and a completion source in _requests before sending,
 * OnDeviceResponseRacieved completes the oldest matching entry, and a timer removes and faults it
 * after CommandTimeOutSpan. The retry variants repeat that on a pool thread. Bytes passed to
 * OnRawDataRacieved are queued in _rawData, and ReadRawByte waits for them on the same lock with
 * Monitor; this is how the firmware loops read each reply.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Keyence.AS.GTMonitor.Common;
using Keyence.AS.GTMonitor.Common.Extensions;
using Keyence.AS.GTMonitor.Model.Sensor.Data;
using Keyence.AS.GTMonitor.Model.Sensor.Types;

namespace Keyence.AS.GTMonitor.Model.Sensor.EndPoint
{
    /// <summary>
    /// The request/response engine under every endpoint. A request is sent as one line and
    /// completed by the first received line that its condition accepts, within
    /// CommandTimeOutSpan; every received line is also raised as DeviceResponseRecieved.
    /// Commands: SR,nn,ddd (read), SW,nn,ddd,value (write), M0 (value read).
    /// </summary>
    public abstract class DeviceEndPointBase : IDisposable
    {
        /// <summary>
        /// Data number read for the error status by both GetErrorStatusAsync overloads.
        /// </summary>
        private const int DATA_NO_ERROR_STATUS = 6;
        private const byte SOH = 0x01;
        private const byte EOT = 0x04;
        private const byte ACK = 0x06;
        private const byte NAK = 0x15;
        /// <summary>
        /// Fills the unused tail of the last 128-byte packet.
        /// </summary>
        private const byte XMODEM_PAD = 0x1A;
        private const int XMODEM_DATA_SIZE = 128;
        /// <summary>
        /// Sends per packet, the first included, before SendUntilAcknowledged gives up.
        /// </summary>
        private const int XMODEM_RETRY = 10;

        /// <summary>
        /// Pending requests in send order; FindIndex scans from the start, so when two conditions
        /// accept one response the earlier request gets it. Every access takes the list's own lock
        /// because sending, receiving and timeouts run on different threads.
        /// </summary>
        private readonly List<KeyValuePair<Func<DeviceResponse, bool>, TaskCompletionSource<DeviceResponse>>> _requests =
            new List<KeyValuePair<Func<DeviceResponse, bool>, TaskCompletionSource<DeviceResponse>>>();

        /// <summary>The bytes received in binary mode that a firmware transfer has not read yet.</summary>
        private readonly Queue<byte> _rawData = new Queue<byte>();

        public ICommunicationSetting Setting { get; private set; }

        public bool IsOpened { get { return GetIsOpened(); } }

        /// <summary>While set, received bytes go to RawDataRecieved instead of being read as lines.</summary>
        public bool IsBinaryMode { get; protected set; }

        /// <summary>
        /// The empty delegate lets both events be raised without a null check.
        /// </summary>
        public event EventHandler<RawDataEventArgs> RawDataRecieved = delegate { };

        public event EventHandler<DeviceResponseEventArgs> DeviceResponseRecieved = delegate { };

        /// <summary>
        /// Bounds both a single response wait and each raw byte wait of a firmware transfer.
        /// </summary>
        protected virtual TimeSpan CommandTimeOutSpan { get { return TimeSpan.FromSeconds(1); } }

        protected DeviceEndPointBase(ICommunicationSetting setting)
        {
            Setting = setting;
        }

        public static string GetSensorId(string id, int index)
        {
            // Example: id "A" and index 2 give "A-2".
            return string.Format("{0}-{1}", id, index);
        }

        #region abstract

        public abstract bool GetIsOpened();
        public abstract Task<bool> OpenAsync();
        public abstract Task<bool> CloseAsync();
        public abstract void Send(string data);
        public abstract void Send(byte[] bytes);
        public abstract Task<bool> IsReadOnlyAsync();
        public abstract Task<DeviceDescription> InitializeAsync(DeviceTypes deviceType);
        public abstract Task<DeviceResponse> AllWriteCommandAsync(int dataNo, string value);
        public abstract Task<DeviceResponse> InitialResetCommand(int sensorNo);
        public abstract Task<DeviceResponse> ResetCommand(int sensorNo);
        public abstract Task<DeviceResponse> PresetCommand(int sensorNo);
        public abstract Task<DeviceResponse> PresetResetCommand(int sensorNo);
        public abstract Task<DeviceResponse> ChangeLedStateCommand(LedValueType value);
        public abstract Task<DeviceResponse> ChangeAmpLedStateCommand(AmpLedValueType value);

        #endregion

        #region receive

        protected void OnRawDataRacieved(byte[] data)
        {
            lock (_rawData)
            {
                foreach (var b in data) _rawData.Enqueue(b);
                // Bytes are queued and waiters woken under one lock, so a reader sees the whole
                // batch; every waiter wakes and re-checks the count.
                Monitor.PulseAll(_rawData);
            }
            // Raised outside the lock, after the bytes are queued, so handlers do not hold up
            // ReadRawByte.
            RawDataRecieved(this, new RawDataEventArgs(data));
        }

        /// <summary>
        /// Completes the oldest request that accepts the response. The request's task completes on
        /// a pool thread, never on the receiving one: its continuations may wait for further
        /// responses.
        /// </summary>
        protected void OnDeviceResponseRacieved(DeviceResponse response)
        {
            TaskCompletionSource<DeviceResponse> source = null;
            lock (_requests)
            {
                // Only the first accepting request is removed; a response no request accepts is
                // still raised as the event.
                var index = _requests.FindIndex(c => c.Key(response));
                if (index >= 0)
                {
                    source = _requests[index].Value;
                    _requests.RemoveAt(index);
                }
            }
            if (source != null)
            {
                // TrySetResult because the timeout may fault the same source before this queued
                // work item runs.
                ThreadPool.QueueUserWorkItem(_ => source.TrySetResult(response));
            }
            // Raised for every response, matched or not, after the matched request has been handed
            // off.
            DeviceResponseRecieved(this, new DeviceResponseEventArgs(response));
        }

        #endregion

        #region send and response

        /// <summary>Sends the line and waits for the first response the condition accepts.</summary>
        protected Task<DeviceResponse> SendAndResponseAsync(string data, Func<DeviceResponse, bool> conditionFunc)
        {
            var source = new TaskCompletionSource<DeviceResponse>();
            var request = new KeyValuePair<Func<DeviceResponse, bool>, TaskCompletionSource<DeviceResponse>>(conditionFunc, source);
            // Listed before sending so a fast reply cannot arrive before its request is
            // registered.
            lock (_requests) _requests.Add(request);
            try
            {
                Send(data);
            }
            catch (Exception exception)
            {
                // A synchronous send failure unregisters the request and faults the task at once;
                // no timer is started.
                lock (_requests) _requests.Remove(request);
                source.TrySetException(exception);
                return source.Task;
            }
            // The timer always runs out, even after a reply; by then the request is gone and
            // TrySetException does nothing. Example: with the 1 s default, an unanswered
            // "SR,01,006" faults with a TimeoutException naming the setting's Id and the command.
            TaskEx.Delay(CommandTimeOutSpan).ContinueWith(_ =>
            {
                lock (_requests) _requests.Remove(request);
                source.TrySetException(new TimeoutException(string.Format("[{0}] no response to {1}", Setting.Id, data)));
            });
            return source.Task;
        }

        /// <summary>Sends again after each failed try until a response comes, the timeout passes or the token is cancelled.</summary>
        protected virtual Task<DeviceResponse> SendAndResponseWithRetryAsync(string data, Func<DeviceResponse, bool> conditionFunc, TimeSpan timeout, CancellationToken token)
        {
            // Blocks a pool thread on each try's Result; an unanswered try ends after
            // CommandTimeOutSpan, while a send that throws fails the try at once and the next send
            // follows without waiting.
            return TaskEx.Run(() =>
            {
                var watch = Stopwatch.StartNew();
                while (true)
                {
                    // Cancellation is only checked before each try, not during the wait for a
                    // response.
                    token.ThrowIfCancellationRequested();
                    try
                    {
                        return SendAndResponseAsync(data, conditionFunc).Result;
                    }
                    catch (AggregateException)
                    {
                        // Example: a 5 s timeout with the 1 s CommandTimeOutSpan allows about five
                        // tries; then the last try's AggregateException is rethrown and faults the
                        // task.
                        if (watch.Elapsed >= timeout) throw;
                    }
                }
            });
        }

        #endregion

        #region commands

        public virtual Task<DeviceDescription> InitializeWithResetCheckAsync(DeviceTypes deviceType)
        {
            return InitializeAsync(deviceType);
        }

        /// <summary>Reads every sensor's value: "M0" answered "M0,v1[,v2…]".</summary>
        public virtual Task<DeviceResponse> ReadOutputValueAsyncCommandAsync(CancellationToken token, int timeoutSecconds = 5)
        {
            // M0, MS and DR replies are all accepted as the value answer; retries last 5 s by
            // default.
            return SendAndResponseWithRetryAsync("M0", IsValueResponse, TimeSpan.FromSeconds(timeoutSecconds), token);
        }

        public virtual Task<DeviceResponse> SingleReadCommandAsync(int no, int dataNo)
        {
            // Example: no 1 and dataNo 6 send "SR,01,006"; only the reply's command field is
            // checked.
            return SendAndResponseAsync(string.Format("SR,{0:00},{1:000}", no, dataNo), response => response.Command == "SR");
        }

        /// <summary>Reads a data number of the amplifier itself (number 00).</summary>
        public Task<DeviceResponse> SingleReadCommandAsync(int dataNo)
        {
            return SingleReadCommandAsync(0, dataNo);
        }

        public virtual Task<DeviceResponse> SingleWriteCommandAsync(int sensorNo, int dataNo, string value)
        {
            // Example: sensor 2, data 30 and value "100" send "SW,02,030,100".
            return SendAndResponseAsync(string.Format("SW,{0:00},{1:000},{2}", sensorNo, dataNo, value), response => response.Command == "SW");
        }

        public Task<DeviceResponse> SingleWriteCommandAsync(int dataNo, string value)
        {
            return SingleWriteCommandAsync(0, dataNo, value);
        }

        public virtual Task<DeviceResponse> SingleReadCommandWithRetryAsync(int no, int dataNo, int timeoutSecconds = 5)
        {
            // With no token, this ends only on a reply or when the timeout passes.
            return SingleReadCommandWithRetryAsync(no, dataNo, CancellationToken.None, timeoutSecconds);
        }

        public virtual Task<DeviceResponse> SingleReadCommandWithRetryAsync(int no, int dataNo, CancellationToken token, int timeoutSecconds = 5)
        {
            return SendAndResponseWithRetryAsync(string.Format("SR,{0:00},{1:000}", no, dataNo), response => response.Command == "SR", TimeSpan.FromSeconds(timeoutSecconds), token);
        }

        public virtual Task<DeviceResponse> SingleWriteCommandWithRetryAsync(int no, int dataNo, string value, int timeoutSecconds = 5)
        {
            return SingleWriteCommandWithRetryAsync(no, dataNo, value, CancellationToken.None, timeoutSecconds);
        }

        public virtual Task<DeviceResponse> SingleWriteCommandWithRetryAsync(int no, int dataNo, string value, CancellationToken token, int timeoutSecconds = 5)
        {
            return SendAndResponseWithRetryAsync(string.Format("SW,{0:00},{1:000},{2}", no, dataNo, value), response => response.Command == "SW", TimeSpan.FromSeconds(timeoutSecconds), token);
        }

        /// <summary>The error status: the last five characters of data number 6, Offline when unreadable.</summary>
        public virtual Task<ErrorStatus> GetErrorStatusAsync(int sensorNo, CancellationToken token, int timeoutSeconds = 5)
        {
            // task.Result rethrows the retry's failure, so a read that never succeeds faults this
            // task; ToErrorStatus gives Offline only for an error reply or an unreadable value.
            return SingleReadCommandWithRetryAsync(sensorNo, DATA_NO_ERROR_STATUS, token, timeoutSeconds).ContinueWithSync(task => ToErrorStatus(task.Result));
        }

        /// <summary>Up to <paramref name="retry"/> single tries of the error status read.</summary>
        public Task<ErrorStatus> GetErrorStatusAsync(int sensorNo = 0, int retry = 1)
        {
            return TaskEx.Run(() =>
            {
                var status = ErrorStatus.Offline;
                // Stops at the first status other than Offline; a retry of 0 makes no read and
                // returns Offline.
                for (var i = 0; i < retry && status == ErrorStatus.Offline; i++)
                {
                    var task = SingleReadCommandAsync(sensorNo, DATA_NO_ERROR_STATUS);
                    try
                    {
                        // A timeout or send failure surfaces from Result as AggregateException and
                        // is swallowed, leaving Offline for the next try.
                        status = ToErrorStatus(task.Result);
                    }
                    catch (AggregateException)
                    {
                    }
                }
                return status;
            });
        }

        private static ErrorStatus ToErrorStatus(DeviceResponse response)
        {
            int value;
            // An error reply counts as Offline without reading the value.
            if (response.IsError) return ErrorStatus.Offline;
            var text = new SingleReadData(response).ValueText ?? string.Empty;
            // Example: value text "0000012" ends in "00012", which gives 12; "0012" is too short
            // and gives Offline. Any five-digit number is cast as it is, whether or not
            // ErrorStatus names it.
            return text.Length >= 5 && int.TryParse(text.Substring(text.Length - 5), out value) ? (ErrorStatus)value : ErrorStatus.Offline;
        }

        private static bool IsValueResponse(DeviceResponse response)
        {
            return response.Command == "M0" || response.Command == "MS" || response.Command == "DR";
        }

        public virtual Task<OutputValue[]> LedSync(OutputValue[] result)
        {
            // Returns the values unchanged as a completed task.
            return TaskEx.FromResult(() => result);
        }

        #endregion

        #region firmware (XModem: SOH, packet number, its complement, 128 data bytes, checksum; ACK, NAK, EOT)

        /// <summary>Switches the endpoint to binary mode: the bytes received from now on are collected for a transfer.</summary>
        public virtual Task<bool> ToFirmwareUpdateMode()
        {
            return TaskEx.FromResult(() =>
            {
                // Leftover bytes are dropped before binary mode starts, so a transfer only reads
                // what arrives after the switch; the result is whether the connection was open at
                // the call.
                lock (_rawData) _rawData.Clear();
                IsBinaryMode = true;
                return IsOpened;
            });
        }

        /// <summary>
        /// Sends the data as XModem packets, the last one padded, each one again on NAK, then EOT.
        /// Reports the percentage sent, leaves binary mode and returns whether the device
        /// acknowledged everything.
        /// </summary>
        public virtual Task<bool> SendFirmwareFile(byte[] data, IProgress<int> progress)
        {
            return TaskEx.Run(() =>
            {
                try
                {
                    // Ceiling division: 300 bytes give (300 + 127) / 128 = 3 packets, the last
                    // holding 44 data bytes and 84 pad bytes; empty data gives no packets and only
                    // EOT is sent.
                    var count = (data.Length + XMODEM_DATA_SIZE - 1) / XMODEM_DATA_SIZE;
                    for (var i = 0; i < count; i++)
                    {
                        // Packet numbers start at 1 and wrap through the byte cast after 255.
                        if (!SendUntilAcknowledged(ToBytes(CreatePacket(data, i)))) return false;
                        // Example: packet 2 of 3 reports 2 * 100 / 3 = 66.
                        if (progress != null) progress.Report((i + 1) * 100 / count);
                    }
                    // EOT is also resent on NAK.
                    return SendUntilAcknowledged(new[] { EOT });
                }
                finally
                {
                    // Binary mode ends whether the transfer succeeded, was refused or threw.
                    IsBinaryMode = false;
                }
            });
        }

        /// <summary>
        /// Starts the transfer with NAK, acknowledges good packets and NAKs bad ones until EOT.
        /// Reports the bytes received, leaves binary mode and returns the data.
        /// </summary>
        public virtual Task<byte[]> ReciveFirmwareFile(IProgress<int> progress)
        {
            return TaskEx.Run(() =>
            {
                try
                {
                    var data = new List<byte>();
                    // Drops bytes queued before the start so the first reply to the NAK is read
                    // from its beginning.
                    lock (_rawData) _rawData.Clear();
                    // The opening NAK asks the sender to begin a checksum transfer.
                    Send(new[] { NAK });
                    int head;
                    // A -1 from ReadRawByte is not EOT, so it enters the loop as the first byte
                    // and triggers the TimeoutException below.
                    while ((head = ReadRawByte()) != EOT)
                    {
                        // Packet size comes from XModemPacket's marshalling layout.
                        var bytes = new byte[Marshal.SizeOf(typeof(XModemPacket))];
                        for (var i = 0; i < bytes.Length; i++)
                        {
                            var value = i == 0 ? head : ReadRawByte();
                            // Any byte missing for CommandTimeOutSpan ends the transfer; the
                            // finally still leaves binary mode.
                            if (value < 0) throw new TimeoutException(string.Format("[{0}] no firmware data", Setting.Id));
                            bytes[i] = (byte)value;
                        }
                        var packet = ToPacket(bytes);
                        // Good means the packet starts with SOH, its number's complement matches,
                        // and the byte sum of the data matches its checksum. The expected number
                        // is the count of kept packets plus one: after 256 bytes, packet 3 is
                        // wanted.
                        var good = packet.SOH == SOH && packet.NegateBulkNo == (byte)~packet.BulkNo && packet.CheckSum == CheckSum(packet.Data);
                        // A good packet with the previous number is a repeat: acknowledged, not kept.
                        if (good && packet.BulkNo == (byte)(data.Count / XMODEM_DATA_SIZE + 1))
                        {
                            // Whole 128-byte blocks are kept, pad bytes included; progress reports
                            // the bytes kept, e.g. 256 after two packets.
                            data.AddRange(packet.Data);
                            if (progress != null) progress.Report(data.Count);
                        }
                        // What is left of a bad packet is dropped, so the repeat is read from its start.
                        if (!good) lock (_rawData) _rawData.Clear();
                        // A good packet is acknowledged even when it is a repeat, so the sender
                        // moves on.
                        Send(new[] { good ? ACK : NAK });
                    }
                    // Acknowledges EOT, which ends the transfer.
                    Send(new[] { ACK });
                    return data.ToArray();
                }
                finally
                {
                    IsBinaryMode = false;
                }
            });
        }

        /// <summary>Sends the bytes again on each NAK, up to XMODEM_RETRY times; false on any other reply or none.</summary>
        private bool SendUntilAcknowledged(byte[] bytes)
        {
            for (var i = 0; i < XMODEM_RETRY; i++)
            {
                Send(bytes);
                var reply = ReadRawByte();
                // Only NAK causes a resend; ACK gives true, and any other byte or a timeout (-1)
                // gives false at once.
                if (reply != NAK) return reply == ACK;
            }
            // Every try was answered with NAK.
            return false;
        }

        /// <summary>The next received byte, or -1 when none comes within CommandTimeOutSpan.</summary>
        private int ReadRawByte()
        {
            lock (_rawData)
            {
                // Loops because another reader may take the byte between the pulse and this thread
                // reacquiring the lock.
                while (_rawData.Count == 0)
                {
                    // Wait releases the lock while waiting so OnRawDataRacieved can enqueue; false
                    // means the span passed without a pulse.
                    if (!Monitor.Wait(_rawData, CommandTimeOutSpan)) return -1;
                }
                return _rawData.Dequeue();
            }
        }

        private static XModemPacket CreatePacket(byte[] data, int index)
        {
            var packet = new XModemPacket { SOH = SOH, BulkNo = (byte)(index + 1), Data = new byte[XMODEM_DATA_SIZE] };
            packet.NegateBulkNo = (byte)~packet.BulkNo;
            // Bytes left for this packet: 300 bytes at index 2 give min(128, 44) = 44.
            var count = Math.Min(XMODEM_DATA_SIZE, data.Length - index * XMODEM_DATA_SIZE);
            Array.Copy(data, index * XMODEM_DATA_SIZE, packet.Data, 0, count);
            for (var i = count; i < XMODEM_DATA_SIZE; i++) packet.Data[i] = XMODEM_PAD;
            packet.CheckSum = CheckSum(packet.Data);
            return packet;
        }

        private static byte CheckSum(byte[] data)
        {
            // Byte sum modulo 256: the bytes are summed as int and the cast keeps the low eight
            // bits, e.g. 200 + 100 = 300 gives 44.
            return (byte)data.Sum(c => c);
        }

        private static byte[] ToBytes(XModemPacket packet)
        {
            var bytes = new byte[Marshal.SizeOf(typeof(XModemPacket))];
            // Pinned so the array's address stays fixed while the structure is written into it.
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                // false because the fresh buffer holds no old structure to free.
                Marshal.StructureToPtr(packet, handle.AddrOfPinnedObject(), false);
            }
            finally
            {
                handle.Free();
            }
            return bytes;
        }

        private static XModemPacket ToPacket(byte[] bytes)
        {
            // Pinned so the address stays fixed while the structure is read from the array.
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return (XModemPacket)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(XModemPacket));
            }
            finally
            {
                handle.Free();
            }
        }

        #endregion

        public void Dispose()
        {
            // Standard dispose pattern; the finalizer is suppressed once Dispose has run.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Does nothing in this class; Dispose calls it with true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
