/*
 * Drives a sensor amplifier over a serial port at 9600 baud, 8 data bits and no parity, sending
 * text commands and turning replies into events. Incoming bytes arrive through DataReceived and
 * are raised either as raw chunks in binary mode or as one DeviceResponse per "\r\n"-terminated
 * line. Send writes only while the port is open. OpenAsync has to succeed before InitializeAsync
 * or InitializeWithResetCheckAsync, which otherwise return the offline description. Both
 * initializers chain stages with ContinueWithSync: confirm the head, write the amplifier status,
 * clear special modes, then read amplifier and head identity into a DeviceDescription. Most
 * commands are built on the base class's SingleReadCommandAsync and SingleWriteCommandAsync.
 */
using Keyence.AS.GTMonitor.Common.Extensions;
using Keyence.AS.GTMonitor.Common.Helper;
using Keyence.AS.GTMonitor.Model.Sensor.EndPoint.Communication;
using Keyence.AS.GTMonitor.Model.Sensor.Data;
using Keyence.AS.GTMonitor.Model.Sensor.Types;
using System;
using System.IO.Ports;
using System.Threading.Tasks;

namespace Keyence.AS.GTMonitor.Model.Sensor.EndPoint
{
    /// <summary>
    /// USBデバイス操作クラス
    /// </summary>
    internal class DeviceEndPointUsb : DeviceEndPointBase
    {
        /// <summary>センサアンプ状態取得要求</summary>
        private const int COMMAND_AMP_STATUS = 48;

        /// <summary>照度情報取得要求</summary>
        private const int COMMAND_LED_STATUS = 58;

        /// <summary>表示器LED状態設定要求</summary>
        private const int COMMAND_AMP_LED_STATUS = 59;

        /// <summary>特殊モード時設定取得要求</summary>
        private const int COMMAND_SPECIAL_MODE = 144;

        /// <summary>センサアンプリビジョン取得要求</summary>
        private const int COMMAND_AMP_REVISION = 194;

        /// <summary>ヘッド形式取得要求</summary>
        private const int COMMAND_HEAD_TYPE = 195;

        /// <summary>ヘッドレンジ取得要求</summary>
        private const int COMMAND_HEAD_RANGE = 196;

        /// <summary>ヘッドシリアル番号取得要求</summary>
        private const int COMMAND_HEAD_SERIAL = 197;

        /// <summary>センサアンプ形式取得要求</summary>
        private const int COMMAND_AMP_TYPE = 204;

        /// <summary>センサアンプ取得要求</summary>
        private const int COMMAND_AMP_SERIAL = 205;

        /// <summary>特殊ユニット使用中時設定取得要求</summary>
        private const int COMMAND_SPECIAL_UNIT = 218;

        /// <summary>
        /// 破棄状態
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// シリアルポート
        /// </summary>
        private readonly SerialPort _serialPort;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="setting">USB 通信設定</param>
        internal DeviceEndPointUsb(CommunicationSettingUsb setting) : base(setting)
        {
            // Stop bits and handshake keep SerialPort defaults. The handlers are attached here,
            // once per instance, and removed only in Dispose, so reopening the port does not add
            // them twice.
            _serialPort = new SerialPort(setting.PortName, 9600, Parity.None, 8);
            _serialPort.DataReceived += _serialPort_DataReceived;
            _serialPort.ErrorReceived += _serialPort_ErrorReceived;
        }

        /// <summary>
        /// Serial line errors are logged only; no event is raised and the port stays as it is.
        /// </summary>
        private void _serialPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            LoggerManager.Logger.LogError(e.ToString());
        }

        private void _serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Eof notifications are ignored, so a read happens only for ordinary character
            // notifications.
            if (e.EventType == SerialData.Eof) { return; }
            try
            {
                // In binary mode the handler takes whatever is buffered at that moment, so one
                // device message may come up in several chunks, and a chunk can be empty when
                // BytesToRead is 0. In text mode ReadLine blocks until the "\r\n" set in OpenAsync
                // arrives or the 500 ms ReadTimeout expires.
                if (IsBinaryMode)
                {
                    byte[] response = new byte[_serialPort.BytesToRead];
                    _serialPort.Read(response, 0, response.Length);
                    OnRawDataRacieved(response);
                }
                else
                {
                    OnDeviceResponseRacieved(new DeviceResponse(_serialPort.ReadLine()));
                }
            }
            catch (Exception ex)
            {
                // A ReadLine timeout or parse failure ends up here; it is logged with the
                // endpoint's Setting.Id and not rethrown, so the handler always returns normally.
                LoggerManager.Logger.LogError("[{0}] : 受信データ取得中に例外発生 :\r\n{1}", Setting.Id, ex);
            }
        }

        public override Task<bool> OpenAsync()
        {
            // The line terminator and timeouts are set before Open so that both WriteLine in Send
            // and ReadLine in the receive handler use "\r\n" and give up after 500 ms.
            return TaskEx.FromResult(() =>
             {
                 _serialPort.NewLine = "\r\n";
                 _serialPort.ReadTimeout = 500;
                 _serialPort.WriteTimeout = 500;
                 try
                 {
                     _serialPort.Open();
                     // Stale bytes are dropped before DTR and RTS are raised and before
                     // SerialPortReceivePump is started, so the first data handled comes after the
                     // handshake lines are up.
                     _serialPort.DiscardInBuffer();
                     _serialPort.DiscardOutBuffer();
                     _serialPort.DtrEnable = true;
                     _serialPort.RtsEnable = true;
                     SerialPortReceivePump.Start(_serialPort);
                 }
                 catch (Exception)
                 {
                     // On a failed open the buffers are cleared (if the port did open) and the
                     // port closed, so a later OpenAsync starts from a closed port. The original
                     // exception is then rethrown to the caller.
                     if (_serialPort.IsOpen)
                     {
                         _serialPort.DiscardInBuffer();
                         _serialPort.DiscardOutBuffer();
                     }
                     _serialPort.Close();
                     throw;
                 }
                 // The result is the port's real IsOpen state rather than a fixed true.
                 return GetIsOpened();
             });
        }

        /// <summary>
        /// Both buffers are discarded before Close so that no leftover reply is read after a later
        /// reopen. The returned value is IsOpen after closing, so a successful close yields false.
        /// </summary>
        public override Task<bool> CloseAsync()
        {
            return TaskEx.FromResult(() =>
            {
                _serialPort.DiscardInBuffer();
                _serialPort.DiscardOutBuffer();
                _serialPort.Close();
                return GetIsOpened();
            });
        }

        /// <summary>
        /// While the port is closed the command is dropped without any error. WriteLine appends
        /// "\r\n", and a write that takes longer than the 500 ms WriteTimeout throws to the caller.
        /// </summary>
        public override void Send(string data)
        {
            if (IsOpened)
            {
                _serialPort.WriteLine(data);
            }
        }

        /// <summary>
        /// Raw bytes are written as given, with no terminator, and are dropped while the port is
        /// closed.
        /// </summary>
        public override void Send(byte[] bytes)
        {
            if (IsOpened)
            {
                _serialPort.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// When the port is closed, the offline description is returned without any communication.
        /// Otherwise errorStatus and headRange are captured by the stage closures: stage one fills
        /// errorStatus and, for sensors, headRange, and the last stage places both into the
        /// description. For a non-sensor device headRange stays "000".
        /// </summary>
        public override Task<DeviceDescription> InitializeAsync(DeviceTypes deviceType)
        {
            if (!IsOpened)
            {
                return TaskEx.FromResult(() => DeviceDescription.OfflineDescription);
            }

            ErrorStatus errorStatus = ErrorStatus.Offline;
            string headRange = "000";

            return
                GetErrorStatusAsync(retry: 5)
                .ContinueWithSync(errorStatusTask =>
                {
                    errorStatus = errorStatusTask.Result;
                    // The lambda goes to TaskEx.RunWithRetry with 2 seconds and 50 milliseconds.
                    // Every InvalidOperationException thrown inside it marks an attempt as failed,
                    // and so does a FormatException from int.Parse.
                    return TaskEx.RunWithRetry(() =>
                        {
                            if (deviceType == DeviceTypes.Sensor)
                            {
                                var ampStatusRet = SingleReadCommandAsync(dataNo: COMMAND_AMP_STATUS).Result;
                                if (ampStatusRet.IsError)
                                {
                                    throw new InvalidOperationException();
                                }
                                // The numeric reply is parsed as a decimal int and cast to the
                                // UsbAmpPowerStatus flags, so several states can be tested on one
                                // value.
                                var status = (UsbAmpPowerStatus)(int.Parse(new SingleReadData(ampStatusRet).ValueText));

                                var headRangeRet = SingleReadCommandAsync(dataNo: COMMAND_HEAD_RANGE).Result;
                                if (headRangeRet.IsError)
                                {
                                    throw new InvalidOperationException();
                                }
                                headRange = new SingleReadData(headRangeRet).ValueText;
                                // An attempt fails only when both checks fail. With HeadConnected
                                // clear but range "030" it passes, and with HeadConnected set but
                                // range "000" it also passes.
                                if (!status.HasFlag(UsbAmpPowerStatus.HeadConnected) && headRange == "000")
                                {
                                    throw new InvalidOperationException();
                                }
                            }
                            // For every device type, "0" is written to the amplifier status item.
                            // Unwrap flattens the nested task, and the response of this write is
                            // not checked.
                            return this.SingleWriteCommandAsync(dataNo: COMMAND_AMP_STATUS, value: "0");
                        }, TimeSpan.FromSeconds(2), TimeSpan.FromMilliseconds(50)).Unwrap();
                })
                .ContinueWithSync(_ =>
                {
                    // Only sensors run this stage. Special mode and special unit are each set back
                    // to "0" if they read "1"; a read error leaves them untouched. After that the
                    // LED is set to GreenHold.
                    if (deviceType != DeviceTypes.Sensor)
                    {
                        return;
                    }
                    var status = SingleReadCommandAsync(dataNo: COMMAND_SPECIAL_MODE).Result;
                    if (!status.IsError && (new SingleReadData(status).ValueText == "1"))
                    {
                        SingleWriteCommandAsync(dataNo: COMMAND_SPECIAL_MODE, value: "0").Wait();
                    }
                    status = SingleReadCommandAsync(dataNo: COMMAND_SPECIAL_UNIT).Result;
                    if (!status.IsError && (new SingleReadData(status).ValueText == "1"))
                    {
                        SingleWriteCommandAsync(dataNo: COMMAND_SPECIAL_UNIT, value: "0").Wait();
                    }

                    ChangeLedStateCommand(value: LedValueType.GreenHold).Wait();
                })
                .ContinueWithSync(_ =>
                {
                    // Each identity read is optional: an error reply leaves that field as an empty
                    // string instead of failing. Only the amplifier type is trimmed of trailing
                    // whitespace. An exception from any read, including one wrapped by .Result,
                    // turns the whole result into the offline description.
                    string amplifierRevision = string.Empty;
                    string amplifierType = string.Empty;
                    string amplifierSerialNo = string.Empty;
                    string headType = string.Empty;
                    string headSerialNo = string.Empty;
                    try
                    {
                        var ret = SingleReadCommandAsync(dataNo: COMMAND_AMP_TYPE).Result;
                        if (!ret.IsError)
                        {
                            amplifierType = new SingleReadData(ret).ValueText.TrimEnd();
                        }
                        ret = SingleReadCommandAsync(dataNo: COMMAND_AMP_REVISION).Result;
                        if (!ret.IsError)
                        {
                            amplifierRevision = new SingleReadData(ret).ValueText;
                        }
                        ret = SingleReadCommandAsync(dataNo: COMMAND_AMP_SERIAL).Result;
                        if (!ret.IsError)
                        {
                            amplifierSerialNo = new SingleReadData(ret).ValueText;
                        }

                        if (deviceType == DeviceTypes.Sensor)
                        {
                            ret = SingleReadCommandAsync(dataNo: COMMAND_HEAD_TYPE).Result;
                            if (!ret.IsError)
                            {
                                headType = new SingleReadData(ret).ValueText;
                            }
                            ret = SingleReadCommandAsync(dataNo: COMMAND_HEAD_SERIAL).Result;
                            if (!ret.IsError)
                            {
                                headSerialNo = new SingleReadData(ret).ValueText;
                            }
                        }

                        return new DeviceDescription(ampType: amplifierType,
                                                     version: amplifierRevision,
                                                     serialNo: amplifierSerialNo,
                                                     isReadOnly: false,
                                                     sensorDescriptionList: new[] { new SensorDescription(headType: headType,
                                                                                               serialNo: headSerialNo,
                                                                                               range: headRange,
                                                                                               error: errorStatus) });
                    }
                    catch (Exception)
                    {
                        return DeviceDescription.OfflineDescription;
                    }
                });
        }

        /// <summary>
        /// Like InitializeAsync, but for sensors it detects a head that is not recognised, restarts
        /// the amplifier and reopens the port before continuing. Unlike InitializeAsync, it does
        /// not set the LED, and it treats a range of "000" at the end as a failure.
        /// </summary>
        public override Task<DeviceDescription> InitializeWithResetCheckAsync(DeviceTypes deviceType)
        {
            if (!IsOpened)
            {
                return TaskEx.FromResult(() => DeviceDescription.OfflineDescription);
            }

            ErrorStatus errorStatus = ErrorStatus.Offline;
            var headRange = "000";
            // These are captured so the continuation can inspect the values left by the last retry
            // attempt after RunWithRetry gives up.
            string headSerialNo = string.Empty;

            return
                TaskEx.RunWithRetry(() =>
                {
                    if (deviceType == DeviceTypes.Sensor)
                    {
                        var headRangeRet = SingleReadCommandAsync(dataNo: COMMAND_HEAD_RANGE).Result;
                        if (headRangeRet.IsError)
                        {
                            throw new InvalidOperationException();
                        }
                        headRange = new SingleReadData(headRangeRet).ValueText;
                        var headSerialRet = SingleReadCommandAsync(dataNo: COMMAND_HEAD_SERIAL).Result;
                        if (headSerialRet.IsError)
                        {
                            throw new InvalidOperationException();
                        }
                        if (!headSerialRet.IsError)
                        {
                            headSerialNo = new SingleReadData(headSerialRet).ValueText;
                        }
                        // For sensors the error status is read only after both head reads have
                        // succeeded. Non-sensor devices skip the head reads and read only the
                        // error status.
                        errorStatus = GetErrorStatusAsync(retry: 5).Result;
                        // 正常状態でヘッドレンジが000かつヘッドシリアル番号が00000000の場合にエラー
                        if (errorStatus == ErrorStatus.None && headRange == "000" && headSerialNo == "00000000")
                        {
                            throw new InvalidOperationException();
                        }
                    }
                    else
                    {
                        errorStatus = GetErrorStatusAsync(retry: 5).Result;
                    }
                    // Here RunWithRetry receives only a 3 second span.
                    return true;
                }, TimeSpan.FromSeconds(3))
                .ContinueWithSync(task =>
                {
                    // The restart runs only when retrying ended with an exception and the last
                    // captured values still match the unrecognised-head pattern, for example
                    // errorStatus None, range "000" and serial "00000000". A failure caused by an
                    // error reply leaves the captured values unchanged and does not trigger a
                    // restart.
                    if (deviceType == DeviceTypes.Sensor && task.Exception != null &&
                        errorStatus == ErrorStatus.None && headRange == "000" && headSerialNo == "00000000")
                    {
                        LoggerManager.Logger.LogInfo("センサアンプヘッド認識エラーのためアンプを再起動します");
                        // If the amplifier rejects the restart write, this continuation throws and
                        // the later stages are skipped.
                        var ampResetRET = SingleWriteCommandAsync(99, 923, "1").Result;
                        if (ampResetRET.IsError)
                        {
                            throw new InvalidOperationException();
                        }
                        // CloseAsync is called at once. The chain then waits through TaskEx.Delay
                        // with 5 seconds and calls OpenAsync, and this thread blocks on that chain
                        // before the amplifier status write is sent.
                        TaskEx
                            .Delay(CloseAsync(), TimeSpan.FromSeconds(5))
                            .ContinueWithSync(_ => OpenAsync())
                            .Wait();
                    }
                    // After any restart the flow is the same as the middle stage of
                    // InitializeAsync: the status write, then special mode and special unit set to
                    // "0" when they read "1".
                    return SingleWriteCommandAsync(dataNo: COMMAND_AMP_STATUS, value: "0")
                        .ContinueWithSync(_ =>
                        {
                            if (deviceType != DeviceTypes.Sensor)
                            {
                                return;
                            }
                            var status = SingleReadCommandAsync(dataNo: COMMAND_SPECIAL_MODE).Result;
                            if (!status.IsError && (new SingleReadData(status).ValueText == "1"))
                            {
                                SingleWriteCommandAsync(dataNo: COMMAND_SPECIAL_MODE, value: "0").Wait();
                            }
                            status = SingleReadCommandAsync(dataNo: COMMAND_SPECIAL_UNIT).Result;
                            if (!status.IsError && (new SingleReadData(status).ValueText == "1"))
                            {
                                SingleWriteCommandAsync(dataNo: COMMAND_SPECIAL_UNIT, value: "0").Wait();
                            }
                        })
                        .ContinueWithSync(_ =>
                        {
                            string amplifierRevision = string.Empty;
                            string amplifierType = string.Empty;
                            string amplifierSerialNo = string.Empty;
                            string headType = string.Empty;
                            try
                            {
                                var ret = SingleReadCommandAsync(dataNo: COMMAND_AMP_TYPE).Result;
                                if (!ret.IsError)
                                {
                                    amplifierType = new SingleReadData(ret).ValueText.TrimEnd();
                                }
                                ret = SingleReadCommandAsync(dataNo: COMMAND_AMP_REVISION).Result;
                                if (!ret.IsError)
                                {
                                    amplifierRevision = new SingleReadData(ret).ValueText;
                                }
                                ret = SingleReadCommandAsync(dataNo: COMMAND_AMP_SERIAL).Result;
                                if (!ret.IsError)
                                {
                                    amplifierSerialNo = new SingleReadData(ret).ValueText;
                                }

                                if (deviceType == DeviceTypes.Sensor)
                                {
                                    // Head range is read again here because a restart may have
                                    // changed it. An error reply or "000" at this stage throws
                                    // into the catch below and gives the offline description.
                                    ret = SingleReadCommandAsync(dataNo: COMMAND_HEAD_RANGE).Result;
                                    if (ret.IsError)
                                    {
                                        throw new InvalidOperationException();
                                    }
                                    headRange = new SingleReadData(ret).ValueText;
                                    // ヘッドレンジが000の場合に最終エラー
                                    if (headRange == "000")
                                    {
                                        throw new InvalidOperationException();
                                    }
                                    ret = SingleReadCommandAsync(dataNo: COMMAND_HEAD_TYPE).Result;
                                    if (!ret.IsError)
                                    {
                                        headType = new SingleReadData(ret).ValueText;
                                    }
                                    ret = SingleReadCommandAsync(dataNo: COMMAND_HEAD_SERIAL).Result;
                                    if (!ret.IsError)
                                    {
                                        // headSerialNo keeps the value from the retry stage if
                                        // this read returns an error.
                                        headSerialNo = new SingleReadData(ret).ValueText;
                                    }
                                }

                                return new DeviceDescription(ampType: amplifierType,
                                                                version: amplifierRevision,
                                                                serialNo: amplifierSerialNo,
                                                                isReadOnly: false,
                                                                sensorDescriptionList: new[] { new SensorDescription(headType: headType,
                                                                                                          serialNo: headSerialNo,
                                                                                                          range: headRange,
                                                                                                          error: errorStatus) });
                            }
                            catch (Exception)
                            {
                                return DeviceDescription.OfflineDescription;
                            }
                        });
                });
        }

        /// <summary>
        /// Reads SerialPort.IsOpen directly, so a port that closed by itself is reported as closed.
        /// </summary>
        public override bool GetIsOpened()
        {
            return _serialPort.IsOpen;
        }

        /// <summary>
        /// The _disposed flag makes repeated calls harmless. The handlers are detached before the
        /// port is disposed, so no receive or error callback runs on a disposed object. The port is
        /// touched only when disposing is true, and the base class is disposed last.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed) { return; }

            if (disposing)
            {
                _serialPort.DataReceived -= _serialPort_DataReceived;
                _serialPort.ErrorReceived -= _serialPort_ErrorReceived;
                _serialPort.Dispose();
            }
            _disposed = true;
            base.Dispose(disposing);
        }

        /// <summary>
        /// デバイスが読み取り専用か判定する
        /// </summary>
        /// <returns>読み取り専用の場合は true を返す。</returns>
        public override Task<bool> IsReadOnlyAsync()
        {
            // A USB amplifier is never treated as read-only, so the task always yields false.
            return TaskEx.FromResult(() => false);
        }

        /// <summary>
        /// 全プリセット
        /// </summary>
        /// <param name="dataNo">ユニットNo</param>
        /// <param name="value">設定値</param>
        /// <returns>センサアンプ応答</returns>
        public override Task<DeviceResponse> AllWriteCommandAsync(int dataNo, string value)
        {
            // There is one amplifier per port, so a write to all units is sent as a single write
            // with the same item and value.
            return SingleWriteCommandAsync(dataNo: dataNo, value: value);
        }

        /// <summary>
        /// 初期リセット要求
        /// </summary>
        /// <param name="sensorNo">センサヘッドNo</param>
        /// <returns>センサアンプ応答</returns>
        public override Task<DeviceResponse> InitialResetCommand(int sensorNo)
        {
            // The item is written with "0" and then "1". The second write starts only after the
            // first has completed, whatever the first reply was, and the returned response is that
            // of the second write.
            return
                SingleWriteCommandAsync(sensorNo: sensorNo, dataNo: 54, value: "0")
                    .ContinueWithSync(_ =>
                        SingleWriteCommandAsync(sensorNo: sensorNo, dataNo: 54, value: "1"));
        }

        /// <summary>
        /// リセット要求
        /// </summary>
        /// <param name="sensorNo">センサヘッドNo</param>
        /// <returns>センサアンプ応答</returns>
        public override Task<DeviceResponse> ResetCommand(int sensorNo)
        {
            // Same "0"-then-"1" sequence as InitialResetCommand, on item 53.
            return
                SingleWriteCommandAsync(sensorNo: sensorNo, dataNo: 53, value: "0")
                    .ContinueWithSync(_ =>
                        SingleWriteCommandAsync(sensorNo: sensorNo, dataNo: 53, value: "1"));
        }

        /// <summary>
        /// プリセット要求
        /// </summary>
        /// <param name="sensorNo">センサヘッドNo</param>
        /// <returns>センサアンプ応答</returns>
        public override Task<DeviceResponse> PresetCommand(int sensorNo)
        {
            // Nothing is sent to the device; a success reply is built locally. For example,
            // sensorNo 3 gives "SW,03,000,OK".
            return TaskEx.FromResult(() => new DeviceResponse($"SW,{sensorNo:00},000,OK"));
        }

        /// <summary>
        /// プリセットリセット要求
        /// </summary>
        /// <param name="sensorNo">センサヘッドNo</param>
        /// <returns>センサアンプ応答</returns>
        public override Task<DeviceResponse> PresetResetCommand(int sensorNo)
        {
            // Also local only, with the same reply format as PresetCommand.
            return TaskEx.FromResult(() => new DeviceResponse($"SW,{sensorNo:00},000,OK"));
        }

        /// <summary>
        /// 照度情報設定要求
        /// </summary>
        /// <param name="value">設定値</param>
        /// <returns>センサアンプ応答</returns>
        public override Task<DeviceResponse> ChangeLedStateCommand(LedValueType value)
        {
            // The enum value is sent as at least two uppercase hex digits; for example, 10 becomes
            // "0A".
            return SingleWriteCommandAsync(dataNo: COMMAND_LED_STATUS, value: ((int)value).ToString("X2"));
        }

        /// <summary>
        /// 表示器照度情報設定要求
        /// </summary>
        /// <param name="value">設定値</param>
        /// <returns>センサアンプ応答</returns>
        public override Task<DeviceResponse> ChangeAmpLedStateCommand(AmpLedValueType value)
        {
            // The enum value is sent as at least one uppercase hex digit; for example, 10 becomes
            // "A" and 17 becomes "11".
            return SingleWriteCommandAsync(dataNo: COMMAND_AMP_LED_STATUS, value: ((int)value).ToString("X1"));
        }

        /// <summary>
        /// Only the first element decides the LED colour, and an empty array throws before any
        /// write. The same array is returned unchanged after the LED write completes.
        /// </summary>
        public override Task<OutputValue[]> LedSync(OutputValue[] result)
        {
            return ChangeLedStateCommand(result[0].IsOK ? LedValueType.GreenHold : LedValueType.RedHold)
                        .ContinueWithSync(task => result);
        }
    }
}
