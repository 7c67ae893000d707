/*
 * Drives an I/O device over its endpoint and pushes an output-signal value to it from a polling
 * loop. OnJudgementValuesArrived, SetOutSignal and SetOutSignalImidiate record the wanted value
 * under a lock. The background task started by Start or StartTest writes that value only when it
 * has changed. Replies that come in are turned into InputStatusChanged, TriggerRequired and
 * PresetRequired events through the replaceable IIODeviceModule. StartTest saves two settings
 * before writing the module's test setup, and the loop's finally block writes them back when the
 * test stops.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Keyence.AS.GTMonitor.Common;
using Keyence.AS.GTMonitor.Common.Extensions;
using Keyence.AS.GTMonitor.Common.Helper;
using Keyence.AS.GTMonitor.Model.Sensor.Data;
using Keyence.AS.GTMonitor.Model.Sensor.IODeviceModule;
using Keyence.AS.GTMonitor.Model.Sensor.Types;

namespace Keyence.AS.GTMonitor.Model.Sensor
{
    public class IODevice : DeviceBase
    {
        /// <summary>
        /// Data number read in test mode; IsReadIoResponse matches an SR reply by this same number.
        /// </summary>
        private const int READ_IO_COMMAND_INPUT = 7;
        private const int WRITE_IO_COMMAND_OUTSTATUS = 49;

        private bool _disposed;
        /// <summary>
        /// Guards _runningTask and _tokenSource across StartInner, Stop and IsRunning.
        /// </summary>
        private readonly object _lockObj;
        /// <summary>
        /// Guards _outSignals and _signalChanged, so a value is never written while it is half
        /// updated.
        /// </summary>
        private readonly object _signalLockObj;

        /// <summary>
        /// Guards only the _iODeviceModule reference that SetIODeviceModule swaps.
        /// </summary>
        private readonly ReaderWriterLockSlim _lockSlim;
        private CancellationTokenSource _tokenSource;
        private Task _runningTask;
        private bool _isTestRun;

        public bool IsRunning
        {
            get
            {
                lock (_lockObj)
                {
                    return _runningTask != null && _runningTask.IsCompleted == false;
                }
            }
        }

        public InputStatusType InputStatus { get; private set; }

        private IIODeviceModule _iODeviceModule = new IODeviceModuleNone();
        public IIODeviceModule IODeviceModule
        {
            // Reads the reference under the read lock and returns it, so a caller can hold a
            // module that has since been replaced.
            get { return _lockSlim.ReadLockSection(() => _iODeviceModule); }
        }

        private int _outSignals;
        private bool _signalChanged;
        private DataValueStore _ioDeviceSettings;

        public IODevice(ICommunicationSetting setting) : base(setting)
        {
            _lockSlim = new ReaderWriterLockSlim();
            _lockObj = new object();
            _signalLockObj = new object();
            _disposed = false;

            _isTestRun = false;
            _outSignals = 0x0;
            // Starting true makes the first loop pass write 0 even if no signal was ever set.
            _signalChanged = true;
        }

        protected override DeviceTypes GetDeviceType()
        {
            return DeviceTypes.IO;
        }

        public void SetIODeviceModule(IIODeviceModule module)
        {
            _lockSlim.WriteLockSection(() => _iODeviceModule = module);
        }

        public void OnJudgementValuesArrived(JudgementValues judgementValues)
        {
            // The module turns the judgement values into an output bit pattern; the loop writes it
            // on a later pass.
            var status = IODeviceModule.GetOutputStatusValue(Description.SerialNo, judgementValues);
            SetOutSignal(status);
        }

        public Task<WriteDataResponse> WriteIODataAsync(DataValueStore data, IProgress<int> progress = null)
        {
            // Checks the device error status first with a 5 second timeout; on any error nothing
            // is written and the response has an empty array.
            return GetErrorStatusAsync(0, CancellationToken.None, 5).ContinueWithSync(task =>
            {
                if (task.Result != ErrorStatus.None)
                {
                    return new WriteDataResponse(task.Result, new DeviceResponse[0]);
                }

                var values = data.ToArray();
                Func<int, DeviceResponse, DeviceResponse> progressFunc = (i, response) => response;
                if (progress != null)
                {
                    progressFunc = (c, response) =>
                    {
                        // The report uses the index before its own write, so for four values it
                        // reports 0, 25, 50 and 75. An empty store never calls this, so there is
                        // no division by zero.
                        progress.Report(c * 100 / values.Length);
                        return response;
                    };
                }

                // Each write is awaited with .Result inside Select, so the writes run one at a
                // time in store order. The array holds one response per value.
                return new WriteDataResponse(task.Result,
                    values.Select((c, i)
                        => progressFunc(i, this.EndPoint.SingleWriteCommandAsync(0, c.Key, c.Value).Result)).ToArray());
            });
        }

        public Task<DataValueStore> ReadSensorDataAsync(IEnumerable<int> settingNoList, IProgress<int> progress = null)
        {
            // Taken to an array once so that Length for the progress figure and the reads see the
            // same items.
            var values = settingNoList.ToArray();
            Func<int, DeviceResponse, DeviceResponse> progressFunc = (i, response) => response;
            if (progress != null)
            {
                progressFunc = (c, response) =>
                {
                    progress.Report(c * 100 / values.Length);
                    return response;
                };
            }

            return TaskEx.Run(() =>
            {
                // Failed reads are dropped, not reported, so the store can hold fewer entries than
                // were asked for. A data number listed twice makes ToDictionary throw.
                return new DataValueStore(values.Select((dataNo, i) => 
                        progressFunc(i, CriticalSection(() => this.EndPoint.SingleReadCommandAsync(0, dataNo)).Result))
                    .Where(c => c.IsError == false)
                    .Select(c => new SingleReadData(c))
                    .Select(c => new KeyValuePair<int, string>(c.DataNo, c.ValueText)).ToDictionary(c => c.Key, c => c.Value));
            });
        }

        public Task<bool> StartTest(int newSignals)
        {
            // Set before the test flag, so the first pass of the loop writes this value.
            SetOutSignal(newSignals);
            _isTestRun = true;

            return ReadSensorDataAsync(new[]
            {
                136,
                139,
            }).ContinueWithSync(task =>
            {
                // The current values of the two settings, plus an out-status of "0", are kept so
                // the finally block of the loop can write them back.
                _ioDeviceSettings = task.Result;
                _ioDeviceSettings.Add(WRITE_IO_COMMAND_OUTSTATUS, "0");
                return WriteIODataAsync(IODeviceModule.GetTestIOSetting());
            }).ContinueWithSync(task =>
            {
                // The loop starts only if the test setup write succeeded; otherwise the signal
                // stays set and no loop runs.
                if (task.Result.IsValid)
                {
                    StartInner();
                    return true;
                }

                return false;
            });
        }

        public void Start()
        {
            _isTestRun = false;
            StartInner();
        }

        private void StartInner()
        {
            // Starting and stopping share _lockObj, so a Start that races Stop sees either no task
            // or a fully created one.
            lock (_lockObj)
            {
                // The task stays assigned after the loop ends on an error until Stop clears it, so
                // until then another Start does nothing.
                if (_runningTask != null)
                {
                    return;
                }

                _tokenSource = new CancellationTokenSource();
                var token = _tokenSource.Token;

                _runningTask = TaskEx.Run(() =>
                {
                    try
                    {
                        while (token.IsCancellationRequested == false)
                        {
                            if (_isTestRun)
                            {
                                // 信号出力テスト
                                CriticalSection(() => this.EndPoint.SingleReadCommandAsync(0, READ_IO_COMMAND_INPUT))
                                    .ContinueWithSync(task =>
                                    {
                                        if (task.Result.IsError)
                                        {
                                            // Cancelling and clearing the test flag ends the loop,
                                            // and the finally block then skips writing the saved
                                            // settings back.
                                            _tokenSource.Cancel(false);
                                            _isTestRun = false;
                                            OnErrorOccurred(new ErrorOccurredEventArgs());
                                            return task;
                                        }

                                        return OutSignalProcess();

                                    }).Wait(token);
                            }
                            else
                            {
                                // In normal mode each pass first checks the error status, with a
                                // 30 second timeout, before it writes the signal.
                                GetErrorStatusAsync(0, token, 30).ContinueWithSync<ErrorStatus, Task>(task =>
                                {
                                    if (task.Result != ErrorStatus.None)
                                    {
                                        _tokenSource.Cancel(false);
                                        OnErrorOccurred(new ErrorOccurredEventArgs());
                                        return task;
                                    }

                                    return OutSignalProcess(30);

                                }).Wait(token);
                            }
                            // A short pause between passes.
                            Thread.Sleep(1);
                        }
                    }
                    finally
                    {
                        if (_isTestRun)
                        {
                            // Settings are written back only when the first sensor reports no
                            // error; the write is waited on, so Stop stays blocked until it ends.
                            if (Description.SensorDescriptions[0].ErrorStatus == ErrorStatus.None)
                            {
                                WriteIODataAsync(_ioDeviceSettings).Wait();
                            }
                        }
                    }
                }, token, TaskCreationOptions.LongRunning);
            }
        }

        private Task<DeviceResponse> OutSignalProcess(int timeoutSeconds = 5)
        {
            lock (_signalLockObj)
            {
                // With no change, no command is sent; the synthesized reply below, "SW,00,049",
                // stands in for the write response.
                if (_signalChanged)
                {
                    // Cleared before the write, so a SetOutSignal that arrives during the write
                    // sets it again and the next pass sends the new value.
                    _signalChanged = false;
                    
                    return CriticalSection(() =>
                        this.EndPoint.SingleWriteCommandWithRetryAsync(0,
                            WRITE_IO_COMMAND_OUTSTATUS, _outSignals.ToString(CultureInfo.InvariantCulture), timeoutSeconds))
                        .ContinueWithSync(task =>
                        {
                            if (task.Result.IsError)
                            {
                                // There is no loop to cancel when the write came from
                                // SetOutSignalImidiate while none runs.
                                if (_tokenSource != null)
                                {
                                    _tokenSource.Cancel(false);
                                }
                                // Raised on every failed write, whether it came from the loop or
                                // from SetOutSignalImidiate.
                                OnErrorOccurred(new ErrorOccurredEventArgs());
                            }
                            return task.Result;
                        });
                }

                return TaskEx.FromResult(() => new DeviceResponse(string.Format("SW,00,{0:000}", WRITE_IO_COMMAND_OUTSTATUS)));
            }
        }

        public void SetOutSignal(int newSignals)
        {
            lock (_signalLockObj)
            {
                // The flag stays set until OutSignalProcess clears it. With 5 in place, setting 3
                // and then 5 before the next pass still writes 5.
                _signalChanged = _signalChanged || _outSignals != newSignals;
                if (_signalChanged)
                {
                    LoggerManager.Logger.LogDebug("Out signal changed!");
                }
                _outSignals = newSignals;
            }
        }
        
        public Task<DeviceResponse> SetOutSignalImidiate(int newSignals)
        {
            lock (_signalLockObj)
            {
                // Forces a write even when the value is unchanged, and writes at once with the
                // default 5 second timeout, without waiting for the loop.
                _signalChanged = true;
                _outSignals = newSignals;
            }

            return OutSignalProcess();
        }

        public void Stop()
        {
            lock (_lockObj)
            {
                try
                {
                    if (_runningTask == null)
                    {
                        return;
                    }
                    _tokenSource.Cancel(false);
                    // Blocks while holding _lockObj, so IsRunning and Start wait until the loop,
                    // and any settings restore in its finally, has ended.
                    _runningTask.Wait();
                }
                catch (Exception ex)
                {
                    // Wait can throw when the loop ended through cancellation or an error; the
                    // exception is logged and the cleanup below still runs.
                    LoggerManager.Logger.LogError("IO停止中に例外発生 :\r\n{0}", ex);
                }
                finally
                {
                    if (_runningTask != null)
                    {
                        _runningTask.Dispose();
                        _runningTask = null;
                    }
                    if (_tokenSource != null)
                    {
                        _tokenSource.Dispose();
                        _tokenSource = null;
                    }
                }
            }
        }

        public override Task<DeviceResponse[]> InitialResetDevice()
        {
            return TaskEx.WhenAll(base.EndPoint.InitialResetCommand(0));
        }

        public override Task<DeviceResponse[]> ResetDevice()
        {
            return TaskEx.WhenAll(base.EndPoint.ResetCommand(0));
        }

        protected override Task<DeviceDescription> InitializeAsync()
        {
            return base.InitializeAsync();
        }
        
        protected override void OnResponseRecieved(DeviceResponseEventArgs e)
        {
            base.OnResponseRecieved(e);

            // The base handler runs first; one reply can match both checks, and then both handlers
            // run in this order.
            if (IsReadIoResponse(e.Response))
            {
                ArrivedReadIoResponse(e.Response);
            }
            if (IsTriggerInput(e.Response))
            {
                ArrivedTriggerInput(e.Response);
            }
        }

        private bool IsReadIoResponse(DeviceResponse response)
        {
            return response.Command == "SR" && (new SingleReadData(response)).DataNo == READ_IO_COMMAND_INPUT;
        }

        private void ArrivedReadIoResponse(DeviceResponse response)
        {
            // The value text is read as hex, so "1A" becomes 26, and a value that is not hex makes
            // Parse throw.
            InputStatusType rawStatus = (InputStatusType)Int32.Parse((new SingleReadData(response)).ValueText, NumberStyles.HexNumber);
            InputStatusType status = rawStatus & InputStatusType.StatusMask;
            // Only a change in the masked bits raises the event, but the event carries the raw
            // value, including bits outside the mask.
            if (InputStatus != status)
            {
                InputStatus = status;
                InputStatusChanged(this, new InputStatusChangedEventArgs(rawStatus));
            }
        }

        private void ArrivedTriggerInput(DeviceResponse response)
        {
            LoggerManager.Logger.LogInfo("[IODevice]ArrivedTriggerInput()[{0}:{1}]", Description.SerialNo, response.Value);
            var triggerCommand = InputStatusType.None;
            // Only exact matches set a flag, so any other value starting with "IN" reaches the
            // module as None.
            if (response.Value == "IN0")
            {
                triggerCommand = triggerCommand | InputStatusType.EdgeSwitch;
            }
            if (response.Value == "IN1")
            {
                triggerCommand = triggerCommand | InputStatusType.EdgeIn1;
            }
            if (response.Value == "IN2")
            {
                triggerCommand = triggerCommand | InputStatusType.EdgeIn2;
            }

            if (_iODeviceModule.IsTriggerRequired(Description.SerialNo, triggerCommand))
            {
                TriggerRequired(this, EventArgs.Empty);
            }
            if (_iODeviceModule.IsPresetRequired(Description.SerialNo, triggerCommand))
            {
                PresetRequired(this, EventArgs.Empty);
            }
        }

        private bool IsTriggerInput(DeviceResponse response)
        {
            // Any value starting with "IN" counts, whatever command it came with.
            return response.Value.StartsWith("IN");
        }

        protected override void Dispose(bool disposing)
        {
            // Makes repeat calls do nothing, so Stop and the module dispose run at most once.
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                Stop();

                // Stop has already set _tokenSource to null in its finally block, and a using
                // block on null does nothing.
                using (_iODeviceModule)
                using (_tokenSource)
                {
                }
            }

            _disposed = true;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Starting each event with an empty handler lets it be raised without a null check.
        /// </summary>
        public event EventHandler<InputStatusChangedEventArgs> InputStatusChanged = (s, e) => { };
        public event EventHandler<EventArgs> TriggerRequired = (c, e) => { };
        public event EventHandler<EventArgs> PresetRequired = (c, e) => { };
    }
}
