using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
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
        private const int DATA_NO_ERROR_STATUS = 6;

        private readonly List<KeyValuePair<Func<DeviceResponse, bool>, TaskCompletionSource<DeviceResponse>>> _requests =
            new List<KeyValuePair<Func<DeviceResponse, bool>, TaskCompletionSource<DeviceResponse>>>();

        public ICommunicationSetting Setting { get; private set; }

        public bool IsOpened { get { return GetIsOpened(); } }

        /// <summary>While set, received bytes go to RawDataRecieved instead of being read as lines.</summary>
        public bool IsBinaryMode { get; protected set; }

        public event EventHandler<RawDataEventArgs> RawDataRecieved = delegate { };

        public event EventHandler<DeviceResponseEventArgs> DeviceResponseRecieved = delegate { };

        protected virtual TimeSpan CommandTimeOutSpan { get { return TimeSpan.FromSeconds(1); } }

        protected DeviceEndPointBase(ICommunicationSetting setting)
        {
            Setting = setting;
        }

        public static string GetSensorId(string id, int index)
        {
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
                var index = _requests.FindIndex(c => c.Key(response));
                if (index >= 0)
                {
                    source = _requests[index].Value;
                    _requests.RemoveAt(index);
                }
            }
            if (source != null)
            {
                ThreadPool.QueueUserWorkItem(_ => source.TrySetResult(response));
            }
            DeviceResponseRecieved(this, new DeviceResponseEventArgs(response));
        }

        #endregion

        #region send and response

        /// <summary>Sends the line and waits for the first response the condition accepts.</summary>
        protected Task<DeviceResponse> SendAndResponseAsync(string data, Func<DeviceResponse, bool> conditionFunc)
        {
            var source = new TaskCompletionSource<DeviceResponse>();
            var request = new KeyValuePair<Func<DeviceResponse, bool>, TaskCompletionSource<DeviceResponse>>(conditionFunc, source);
            lock (_requests) _requests.Add(request);
            try
            {
                Send(data);
            }
            catch (Exception exception)
            {
                lock (_requests) _requests.Remove(request);
                source.TrySetException(exception);
                return source.Task;
            }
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
            return TaskEx.Run(() =>
            {
                var watch = Stopwatch.StartNew();
                while (true)
                {
                    token.ThrowIfCancellationRequested();
                    try
                    {
                        return SendAndResponseAsync(data, conditionFunc).Result;
                    }
                    catch (AggregateException)
                    {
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
            return SendAndResponseWithRetryAsync("M0", IsValueResponse, TimeSpan.FromSeconds(timeoutSecconds), token);
        }

        public virtual Task<DeviceResponse> SingleReadCommandAsync(int no, int dataNo)
        {
            return SendAndResponseAsync(string.Format("SR,{0:00},{1:000}", no, dataNo), response => response.Command == "SR");
        }

        /// <summary>Reads a data number of the amplifier itself (number 00).</summary>
        public Task<DeviceResponse> SingleReadCommandAsync(int dataNo)
        {
            return SingleReadCommandAsync(0, dataNo);
        }

        public virtual Task<DeviceResponse> SingleWriteCommandAsync(int sensorNo, int dataNo, string value)
        {
            return SendAndResponseAsync(string.Format("SW,{0:00},{1:000},{2}", sensorNo, dataNo, value), response => response.Command == "SW");
        }

        public Task<DeviceResponse> SingleWriteCommandAsync(int dataNo, string value)
        {
            return SingleWriteCommandAsync(0, dataNo, value);
        }

        public virtual Task<DeviceResponse> SingleReadCommandWithRetryAsync(int no, int dataNo, int timeoutSecconds = 5)
        {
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
            return SingleReadCommandWithRetryAsync(sensorNo, DATA_NO_ERROR_STATUS, token, timeoutSeconds).ContinueWithSync(task => ToErrorStatus(task.Result));
        }

        /// <summary>Up to <paramref name="retry"/> single tries of the error status read.</summary>
        public Task<ErrorStatus> GetErrorStatusAsync(int sensorNo = 0, int retry = 1)
        {
            return TaskEx.Run(() =>
            {
                var status = ErrorStatus.Offline;
                for (var i = 0; i < retry && status == ErrorStatus.Offline; i++)
                {
                    var task = SingleReadCommandAsync(sensorNo, DATA_NO_ERROR_STATUS);
                    try
                    {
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
            if (response.IsError) return ErrorStatus.Offline;
            var text = new SingleReadData(response).ValueText ?? string.Empty;
            return text.Length >= 5 && int.TryParse(text.Substring(text.Length - 5), out value) ? (ErrorStatus)value : ErrorStatus.Offline;
        }

        private static bool IsValueResponse(DeviceResponse response)
        {
            return response.Command == "M0" || response.Command == "MS" || response.Command == "DR";
        }

        public virtual Task<OutputValue[]> LedSync(OutputValue[] result)
        {
            return TaskEx.FromResult(() => result);
        }

        #endregion

        #region firmware

        // The firmware update mode and transfer of the devices are not known here, and no job
        // uses them: the three calls end in NotSupportedException.

        public virtual Task<bool> ToFirmwareUpdateMode()
        {
            return TaskEx.FromResult<bool>(() => { throw new NotSupportedException("Firmware update is not supported."); });
        }

        public virtual Task<bool> SendFirmwareFile(byte[] data, IProgress<int> progress)
        {
            return ToFirmwareUpdateMode();
        }

        public virtual Task<byte[]> ReciveFirmwareFile(IProgress<int> progress)
        {
            return TaskEx.FromResult<byte[]>(() => { throw new NotSupportedException("Firmware update is not supported."); });
        }

        #endregion

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
