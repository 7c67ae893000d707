/*
 * Wraps a device connection as a sensor amplifier with one or more attached sensors. After the
 * base initialization has filled `Description`, it builds per-sensor ID and type lists and hands
 * `Description` to a pluggable sensor library. Most public operations send device commands through
 * `CriticalSection` and `EndPoint`, parsing or post-processing the responses in synchronous
 * continuations. Reads, writes, presets and resets combine values computed by the library with
 * values read from or written to the device. A reentrant reader-writer lock guards replacing the
 * library against the library work done while building write data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Keyence.AS.GTMonitor.Common;
using Keyence.AS.GTMonitor.Common.Extensions;
using Keyence.AS.GTMonitor.Model.Sensor.Data;
using Keyence.AS.GTMonitor.Model.Sensor.Types;

namespace Keyence.AS.GTMonitor.Model.Sensor
{
    public class SensorDevice : DeviceBase
    {
        /// <summary>
        /// Recursion is allowed so a thread already holding a read or write section can re-enter
        /// one. `SetSensorLibrary` takes the write side, and `GetSensorCount` and the write-data
        /// build in `WriteSensorDataAsync` take the read side.
        /// </summary>
        readonly ReaderWriterLockSlim _lockSlim = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        
        /// <summary>
        /// Starts as `SensorLibraryNone` so calls made before `SetSensorLibrary` reach a library
        /// object rather than null.
        /// </summary>
        ISensorLibrary _sensorLibrary = new SensorLibraryNone();

        /// <summary>
        /// Both lists start empty and are rebuilt after each initialization, one entry per sensor
        /// description.
        /// </summary>
        string[] _sensorIdList = Enumerable.Empty<string>().ToArray();
        string[] _sensorTypeList = Enumerable.Empty<string>().ToArray();

        /// <summary>
        /// Set by `SetLedSync`; when true, `ReadOutputValueAsync` passes its parsed values through
        /// `EndPoint.LedSync`.
        /// </summary>
        bool _ledSyncEnabled;

        public int SensorCount
        {
            get { return Description.SensorDescriptions.Length; }
        }

        public string[] SensorIds
        {
            get { return _sensorIdList; }
        }

        public string[] SensorTypes
        {
            get { return _sensorTypeList; }
        }

        public ISensorLibrary SensorLibrary
        {
            get { return _sensorLibrary; }
        }

        /// <summary>
        /// Initialized with an empty handler so `ArrivedRawOutputValues` can raise it without a
        /// null check.
        /// </summary>
        public event EventHandler<RawOutputValuesArrivedEventArgs> RawOutputValuesArrived = (s, e) => { };

        public SensorDevice(ICommunicationSetting setting) : base(setting) { }

        protected override DeviceTypes GetDeviceType()
        {
            return DeviceTypes.Sensor;
        }
        /// <summary>
        /// Runs after the base reset-check initialization. Every entry of `_sensorTypeList` is the
        /// same `AmpType`, one per sensor description. USB sensors get composite IDs from
        /// `CreateSensorId`, while RS-232C, Ethernet and None use the serial number. The library is
        /// initialized last, so it sees the updated `Description`. Any other communication type
        /// leaves `_sensorIdList` unchanged.
        /// </summary>
        protected override Task<DeviceDescription> InitializeWithResetCheckAsync()
        {
            return base.InitializeWithResetCheckAsync()
                .ContinueWithSync(task =>
                {
                    _sensorTypeList = Description.SensorDescriptions.Select(_ => Description.AmpType).ToArray();

                    switch (Setting.Type)
                    {
                        case CommunicationType.Rs232C:
                            _sensorIdList = Description.SensorDescriptions.Select(c => c.SerialNo).ToArray();
                            break;
                        case CommunicationType.Ethernet:
                            _sensorIdList = Description.SensorDescriptions.Select(c => c.SerialNo).ToArray();
                            break;
                        case CommunicationType.Usb:
                            _sensorIdList = Description.SensorDescriptions.Select(CreateSensorId).ToArray();
                            break;
                        case CommunicationType.None:
                            _sensorIdList = Description.SensorDescriptions.Select(c => c.SerialNo).ToArray();
                            break;
                    }

                    _sensorLibrary.Initialize(Description);

                    return task;
                });
        }

        /// <summary>
        /// Same post-processing as `InitializeWithResetCheckAsync`, applied after the plain base
        /// initialization.
        /// </summary>
        protected override Task<DeviceDescription> InitializeAsync()
        {
            return base.InitializeAsync()
                .ContinueWithSync(task =>
                {
                    _sensorTypeList = Description.SensorDescriptions.Select(_ => Description.AmpType).ToArray();

                    switch (Setting.Type)
                    {
                        case CommunicationType.Rs232C:
                            _sensorIdList = Description.SensorDescriptions.Select(c => c.SerialNo).ToArray();
                            break;
                        case CommunicationType.Ethernet:
                            _sensorIdList = Description.SensorDescriptions.Select(c => c.SerialNo).ToArray();
                            break;
                        case CommunicationType.Usb:
                            _sensorIdList = Description.SensorDescriptions.Select(CreateSensorId).ToArray();
                            break;
                        case CommunicationType.None:
                            _sensorIdList = Description.SensorDescriptions.Select(c => c.SerialNo).ToArray();
                            break;
                    }

                    _sensorLibrary.Initialize(Description);

                    return task;
                });
        }

        public void SetLedSync(bool enabled)
        {
            _ledSyncEnabled = enabled;
        }

        public int GetSensorCount()
        {
            return _lockSlim.ReadLockSection(() => Description.SensorDescriptions.Length);
        }

        /// <summary>
        /// The read command's response is parsed by `ParseOutputValues`, so it must be an M0, MS or
        /// DR reply or an error. The LED sync step runs only if `_ledSyncEnabled` is true when the
        /// continuation executes.
        /// </summary>
        public Task<OutputValue[]> ReadOutputValueAsync(CancellationToken token)
        {
            return CriticalSection(() => EndPoint.ReadOutputValueAsyncCommandAsync(token, 30))
                .ContinueWithSync(c => ParseOutputValues(c.Result))
                .ContinueWithSync(c =>
                {
                    return _ledSyncEnabled ? EndPoint.LedSync(c.Result) : c; 
                });
        }

        public Task<DeviceResponse> SingleReadCommandAsync(int sensorNo, int dataNo)
        {
            return CriticalSection(() => EndPoint.SingleReadCommandAsync(sensorNo, dataNo));
        }

        public Task<DeviceResponse> SingleWriteCommandAsync(int sensorNo, int dataNo, string value)
        {
            return CriticalSection(() => EndPoint.SingleWriteCommandAsync(sensorNo, dataNo, value));
        }

        /// <summary>
        /// Runs on a worker thread and blocks on each device read in turn. The result merges values
        /// the library supplies with device reads for setting numbers where `IsNeedSensorSend` is
        /// true. Error replies are dropped. A data number produced by both sources, or twice by
        /// either, makes `ToDictionary` throw. Progress uses the index within the filtered reads
        /// over the full input count: with 4 setting numbers, the third device read reports 2*100/4
        /// = 50.
        /// </summary>
        public Task<DataValueStore> ReadSensorDataAsync(int sensorNo, IEnumerable<int> settingNoList, IProgress<int> progress = null)
        {
            // Materialized once, so the input sequence is enumerated a single time and
            // `values.Length` is stable for progress.
            var values = settingNoList.ToArray();
            Func<int, DeviceResponse, DeviceResponse> progressFunc = (_, response) => response;
            if (progress != null)
                progressFunc = (c, response) =>
                {
                    progress.Report(c * 100 / values.Length);
                    return response;
                };

            return TaskEx.Run(() => 
                new DataValueStore(
                    _sensorLibrary.ReadSensorDataAll(values, sensorNo).ToArray()
                        .Concat(
                            values
                                .Where(c => _sensorLibrary.IsNeedSensorSend(c))
                                .Select((dataNo, i) => progressFunc(i, CriticalSection(() => EndPoint.SingleReadCommandAsync(sensorNo, dataNo)).Result))
                                .Where(c => !c.IsError)
                                .Select(c => new SingleReadData(c))
                                .Select(c => new KeyValuePair<int, string>(c.DataNo, c.ValueText)))
                        .ToDictionary(c => c.Key, c => c.Value)));
        }

        /// <summary>
        /// Reads every setting number from the device for each sensor index `i`, one sensor after
        /// another, yielding one store per sensor. Failed reads are omitted. Progress reports after
        /// each sensor is built: with 4 sensors, the last report is 3*100/4 = 75.
        /// </summary>
        public Task<DataValueStore[]> ReadSensorDataAllAsync(IEnumerable<int> settingNoList, IProgress<int> progress = null)
        {
            Func<int, DataValueStore, DataValueStore> progressFunc = (_, response) => response;
            if (progress != null)
                progressFunc = (c, response) =>
                {
                    progress.Report(c * 100 / Description.SensorDescriptions.Length);
                    return response;
                };

            var values = settingNoList.ToArray();

            return TaskEx.Run(() => Description.SensorDescriptions.Select((_, i) => progressFunc(i,
                                new DataValueStore(values
                                    .Select(c => CriticalSection(() => EndPoint.SingleReadCommandAsync(i, c)).Result)
                                    .Where(c => !c.IsError)
                                    .Select(c => new SingleReadData(c))
                                    .ToDictionary(c => c.DataNo, c => c.ValueText))))
                            .ToArray());
        }


        /// <summary>
        /// Checks the sensor's error status first. If it is not `None`, nothing is written and the
        /// response carries an empty array. Otherwise the write list is built under a read lock so
        /// the library cannot be swapped mid-computation, then written outside the lock.
        /// </summary>
        public Task<WriteDataResponse> WriteSensorDataAsync(DataValueStore sensorData, int sensorNo, IProgress<int> progress = null)
        {
            return GetErrorStatusAsync(sensorNo, CancellationToken.None)
                .ContinueWithSync(task =>
                {
                    if (task.Result != ErrorStatus.None)
                        return new WriteDataResponse(task.Result, new DeviceResponse[0]);

                    var concatSensorData = _lockSlim.ReadLockSection(() =>
                    {
                        var dataNoValue = _sensorLibrary.WriteSensorDataAll(sensorData, sensorNo);

                        // Only RS-232C and Ethernet connections get the library's computed
                        // threshold values, which are prepended to the data and so written first.
                        if (Setting.Type != CommunicationType.Rs232C &&
                            Setting.Type != CommunicationType.Ethernet)
                            return dataNoValue;

                        return _sensorLibrary.CalcThresholdValues(sensorNo).Concat(dataNoValue);
                    });

                    return new WriteDataResponse(task.Result, WriteSensorDataInner(sensorNo, concatSensorData, progress));
                });
        }


        /// <summary>
        /// Writes pairs in order, blocking on each command's result, and returns every response
        /// including errors. With progress attached, `sensorData.Count()` is evaluated on each
        /// report, re-enumerating the sequence, so the sequence must yield the same items each
        /// time.
        /// </summary>
        DeviceResponse[] WriteSensorDataInner(int sensorNo, IEnumerable<KeyValuePair<int, string>> sensorData, IProgress<int> progress = null)
        {
            Func<int, DeviceResponse, DeviceResponse> progressFunc = (_, response) => response;
            if (progress != null)
                progressFunc = (c, response) =>
                {
                    progress.Report(c * 100 / sensorData.Count());
                    return response;
                };

            return sensorData
                .Select((pair, i) => progressFunc(i, CriticalSection(() => EndPoint.SingleWriteCommandAsync(sensorNo, pair.Key, pair.Value)).Result)).ToArray();
        }

        public void SetSensorLibrary(ISensorLibrary library)
        {
            _lockSlim.WriteLockSection(() => _sensorLibrary = library);
        }

        /// <summary>
        /// M0, MS and DR are the command codes whose replies carry output values; any other
        /// response is not raised as `RawOutputValuesArrived`.
        /// </summary>
        static bool IsValueArrived(DeviceResponse sensorResponse)
        {
            return sensorResponse.Command == "M0" || sensorResponse.Command == "MS" || sensorResponse.Command == "DR";
        }

        /// <summary>
        /// The base handler runs before the raw-value event is raised.
        /// </summary>
        protected override void OnResponseRecieved(DeviceResponseEventArgs e)
        {
            base.OnResponseRecieved(e);
            if (IsValueArrived(e.Response))
                ArrivedRawOutputValues(e.Response);
        }

        void ArrivedRawOutputValues(DeviceResponse response)
        {
            RawOutputValuesArrived(this, new RawOutputValuesArrivedEventArgs(ParseOutputValues(response)));
        }

        /// <summary>
        /// For error responses, returns one output per sensor ID, each flagged and carrying the
        /// response value text. Otherwise the comma-separated value is split into tokens.
        /// </summary>
        OutputValue[] ParseOutputValues(DeviceResponse response)
        {
            if (response.IsError)
                return SensorIds
                    .Select((c, i) => new OutputValue(true, c, response.Value, SensorLibrary.GetMeasurementModule(i), SensorLibrary.SensorValueCoordinator))
                    .ToArray();

            var tokens = response.Value.Split(',');

            // MSコマンド
            if (response.Command == "MS" || response.Command == "DR")
                return Enumerable.Range(0, tokens.Length / 2)
                     .Select(i => new OutputValue(
                          IsConnected,
                          SensorCount != 0 ? SensorIds[i] : string.Empty,
                          (ControlOutput)int.Parse(tokens[i * 2]),
                          tokens[i * 2 + 1],
                          SensorLibrary.GetMeasurementModule(i),
                          SensorLibrary.SensorValueCoordinator
                      ))
                      .ToArray();

            // M0 replies hold one value token per sensor, indexed the same way as `SensorIds`.
            if (response.Command == "M0")
                return Enumerable.Range(0, tokens.Length)
                    .Select(i => new OutputValue(
                         IsConnected,
                         SensorCount != 0 ? SensorIds[i] : string.Empty,
                         tokens[i],
                         SensorLibrary.GetMeasurementModule(i),
                         SensorLibrary.SensorValueCoordinator
                     ))
                     .ToArray();

            throw new InvalidOperationException("M0またはMSまたはDRのレスポンスではありません");
        }

        /// <summary>
        /// Starts one command per sensor index from 0 to `SensorCount`-1 and completes when all of
        /// them have; the same pattern applies to the reset and preset variants below.
        /// </summary>
        public override Task<DeviceResponse[]> InitialResetDevice()
        {
            return Enumerable.Range(0, SensorCount).Select(InitialReset).WhenAll();
        }

        public override Task<DeviceResponse[]> ResetDevice()
        {
            return Enumerable.Range(0, SensorCount).Select(Reset).WhenAll();
        }

        public Task<DeviceResponse[]> PresetDevice()
        {
            return Enumerable.Range(0, SensorCount).Select(Preset).WhenAll();
        }

        public Task<DeviceResponse[]> PresetResetDevice()
        {
            return Enumerable.Range(0, SensorCount).Select(PresetReset).WhenAll();
        }

        /// <summary>
        /// Resets the library's state for the sensor unconditionally before sending the command.
        /// `Reset` does this only when the measurement library is in use.
        /// </summary>
        public Task<DeviceResponse> InitialReset(int sensorNo)
        {
            _sensorLibrary.Reset(sensorNo);

            return CriticalSection(() => EndPoint.InitialResetCommand(sensorNo));
        }

        public Task<DeviceResponse> Reset(int sensorNo)
        {
            if(_sensorLibrary.UseMeasurementLibrary())
                _sensorLibrary.Reset(sensorNo);

            return CriticalSection(() => EndPoint.ResetCommand(sensorNo));
        }

        /// <summary>
        /// The library preset runs before the device command. Only if it reports success on an
        /// RS-232C or Ethernet link are the recomputed thresholds written back, excluding the
        /// hysteresis data number. Those writes run inside the continuation, and their responses
        /// are discarded; the preset command's response is returned.
        /// </summary>
        public Task<DeviceResponse> Preset(int sensorNo)
        {
            bool bSuccess = false;
            if (_sensorLibrary.UseMeasurementLibrary())
                bSuccess = _sensorLibrary.Preset(sensorNo);

            return CriticalSection(() => EndPoint.PresetCommand(sensorNo))
                .ContinueWithSync(task =>
                {
                    if (bSuccess && (Setting.Type == CommunicationType.Rs232C || Setting.Type == CommunicationType.Ethernet))
                    {
                        var dataList =  _sensorLibrary.CalcThresholdValues(sensorNo)
                            .Where(c => _sensorLibrary.ValueCoordinator.DataNoHysteresis != c.Key);

                        WriteSensorDataInner(sensorNo, dataList);
                    }

                    return task.Result;
                });
        }

        /// <summary>
        /// Unlike `Preset`, thresholds are rewritten on RS-232C and Ethernet whether or not the
        /// library was used. The hysteresis entry is again skipped, and the write responses are
        /// discarded.
        /// </summary>
        public Task<DeviceResponse> PresetReset(int sensorNo)
        {
            if (_sensorLibrary.UseMeasurementLibrary())
                _sensorLibrary.PresetReset(sensorNo);

            return CriticalSection(() => EndPoint.PresetResetCommand(sensorNo))
                .ContinueWithSync(task =>
                {
                    if (Setting.Type == CommunicationType.Rs232C || Setting.Type == CommunicationType.Ethernet)
                    {
                        var dataList = _sensorLibrary.CalcThresholdValues(sensorNo)
                            .Where(c => _sensorLibrary.ValueCoordinator.DataNoHysteresis != c.Key);

                        WriteSensorDataInner(sensorNo, dataList);
                    }

                    return task.Result;
                });
        }

        /// <summary>
        /// Joins the serial number, range and head type with hyphens; serial "A1", range "R" and
        /// head "H" give "A1-R-H". Used only for USB connections.
        /// </summary>
        static string CreateSensorId(SensorDescription sensorDescription)
        {
            return string.Format("{0}-{1}-{2}", sensorDescription.SerialNo, sensorDescription.Range,
                                 sensorDescription.HeadType);
        }
    }
}
