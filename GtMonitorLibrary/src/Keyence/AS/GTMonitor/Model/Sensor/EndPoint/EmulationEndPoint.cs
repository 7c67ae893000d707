/*
 * Provides a device endpoint for emulation by delegating all traffic to an inner Ethernet
 * endpoint, which is built from the emulation setting's type code and IP end point. Events from
 * the inner endpoint are passed through the base class, so subscribers attach to this object and
 * not to the inner one. Almost every command is forwarded unchanged: InitializeAsync rewrites the
 * returned description, and LedSync decides for itself whether to touch the LED. This object
 * creates the inner endpoint in its constructor and disposes it, after which the forwarding
 * methods find no endpoint and throw.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Keyence.AS.GTMonitor.Common;
using Keyence.AS.GTMonitor.Common.Extensions;
using Keyence.AS.GTMonitor.Model.Sensor.Data;
using Keyence.AS.GTMonitor.Model.Sensor.EndPoint.Communication;
using Keyence.AS.GTMonitor.Model.Sensor.Types;

namespace Keyence.AS.GTMonitor.Model.Sensor.EndPoint
{
    /// <summary>
    /// エミュレーション接続エンドポイント
    /// </summary>
    internal class EmulationEndPoint : DeviceEndPointBase
    {
        /// <summary>
        /// Set once Dispose has run, so that a second call returns at once.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// The inner Ethernet endpoint that carries every command; it is null after Dispose.
        /// </summary>
        private DeviceEndPointEther _connectEndPoint;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="setting">通信設定</param>
        internal EmulationEndPoint(CommunicationSettingEmulation setting)
            : base(setting)
        {
            // The inner endpoint uses the same type code and IP end point as the emulation
            // setting, so this class never opens a connection of its own.
            _connectEndPoint = new DeviceEndPointEther(
                new CommunicationSettingEthernet(
                    setting.TypeCode, setting.IpEndPoint, true));

            // Both inner events are relayed, so listeners of this endpoint see raw data and parsed
            // responses just as the inner endpoint produces them.
            _connectEndPoint.RawDataRecieved += ConnectEndPointOnRawDataRecieved;
            _connectEndPoint.DeviceResponseRecieved += ConnectEndPointOnResponseRecieved;
        }

        #region イベントハンドラ
        private void ConnectEndPointOnRawDataRecieved(object sender, RawDataEventArgs e)
        {
            // Only the payload is passed on; the inner endpoint's sender and event args do not
            // reach subscribers of this class.
            OnRawDataRacieved(e.Data);
        }
        private void ConnectEndPointOnResponseRecieved(object sender, DeviceResponseEventArgs e)
        {
            // Hands only the parsed response to the base class's notifier; the inner sender is
            // dropped.
            OnDeviceResponseRacieved(e.Response);
        }
        #endregion

        #region 開放
        /// <summary>
        /// リソースの開放
        /// </summary>
        /// <param name="disposing">True=マネージドオブジェクトを開放する</param>
        protected override void Dispose(bool disposing)
        {
            // Repeated calls stop here, so the inner endpoint is disposed, and base.Dispose
            // called, at most once.
            if (_disposed) return;

            // Managed cleanup runs only on the Dispose() path, not when disposing is false.
            if (disposing)
            {
                //イベント開放
                _connectEndPoint.DeviceResponseRecieved -= ConnectEndPointOnResponseRecieved;
                // マネージリソースの片付け
                _connectEndPoint.Dispose();
                // With the field cleared, any forwarding call after disposal fails with a
                // NullReferenceException instead of reaching a disposed endpoint.
                _connectEndPoint = null;
            }

            _disposed = true;
            // The base class is cleaned up last, after the inner endpoint whose events it was
            // receiving.
            base.Dispose(disposing);
        }
        #endregion

        /// <summary>
        /// 通信を開始する
        /// </summary>
        /// <returns>成功したらTrue</returns>
        public override Task<bool> OpenAsync()
        {
            // Opening, closing, sending and the open-state query all go straight to the inner
            // endpoint; this class keeps no connection state of its own.
            return _connectEndPoint.OpenAsync();
        }
        /// <summary>
        /// 通信を終了する
        /// </summary>
        public override Task<bool> CloseAsync()
        {
            return _connectEndPoint.CloseAsync();
        }
        /// <summary>
        /// 送信を行う
        /// </summary>
        /// <param name="data">送信するデータ</param>
        public override void Send(string data)
        {
            _connectEndPoint.Send(data);
        }
        /// <summary>
        /// 送信を行う
        /// </summary>
        /// <param name="bytes">送信するデータ</param>
        public override void Send(byte[] bytes)
        {
            _connectEndPoint.Send(bytes);
        }
        /// <summary>
        /// 接続状況を取得する
        /// </summary>
        /// <returns>True=接続中</returns>
        public override bool GetIsOpened()
        {
            return _connectEndPoint.GetIsOpened();
        }
        /// <summary>
        /// 値の読み出しのみが可能かどうか
        /// </summary>
        /// <remarks>
        /// 外部モニタ接続や使用中のデバイスなどの場合はTrue
        /// </remarks>
        public override Task<bool> IsReadOnlyAsync()
        {
            // Whether values may be written is decided entirely by the inner endpoint.
            return _connectEndPoint.IsReadOnlyAsync();
        }

        /// <summary>
        /// 初期化コマンド（RS）
        /// </summary>
        /// <param name="deviceType">デバイスのタイプ</param>
        public override Task<DeviceDescription> InitializeAsync(DeviceTypes deviceType)
        {
            // The description is rebuilt once the inner initialization completes. If that task
            // failed, reading task.Result throws an AggregateException.
            return _connectEndPoint.InitializeAsync(deviceType).ContinueWithSync(task =>
            {
                // For a USB setting, the amplifier type reported by the device is kept. For any
                // other type, the type code from the emulation setting replaces it.
                var ampType = (Setting.Type == CommunicationType.Usb) ? task.Result.AmpType : ((CommunicationSettingEmulation)Setting).TypeCode;
                // Outside USB, each head keeps its head type and error status and gets an id from
                // GetSensorId, built from the setting's id and the head's zero-based position; its
                // third field is emptied. For example, the second head uses index 1. The Select is
                // lazy and is run by the DeviceDescription constructor's ToArray.
                var senserDescriptions = (Setting.Type == CommunicationType.Usb) ? task.Result.SensorDescriptions :
                        task.Result.SensorDescriptions.Select((c, i) => new SensorDescription(c.HeadType,
                                         GetSensorId(Setting.Id, i),
                                         string.Empty,
                                         c.ErrorStatus));

                // Version, serial number and read-only flag always pass through from the inner
                // description.
                return new DeviceDescription(ampType, task.Result.Version, task.Result.SerialNo, task.Result.IsReadOnly, senserDescriptions);
            });

        }
        /// <summary>
        /// 初期化コマンド（RS）
        /// </summary>
        /// <param name="deviceType">デバイスのタイプ</param>
        /// <remarks>
        /// 値の設定状況リセット確認を行う
        /// </remarks>
        public override Task<DeviceDescription> InitializeWithResetCheckAsync(DeviceTypes deviceType)
        {
            // Unlike InitializeAsync, this returns the inner description as it is, so the
            // amplifier type and sensor ids are not rewritten.
            return _connectEndPoint.InitializeWithResetCheckAsync(deviceType);
        }
        /// <summary>
        /// 演算結果パターンの読み出し（DR）
        /// </summary>
        /// <param name="token">キャンセルトークン </param>
        /// <param name="timeoutSecconds">タイムアウトするまでのまでの秒数</param>
        public override Task<DeviceResponse> ReadOutputValueAsyncCommandAsync(CancellationToken token, Int32 timeoutSecconds = 5)
        {
            // The token and timeout reach the inner endpoint untouched; this class adds no retry
            // or timeout of its own.
            return _connectEndPoint.ReadOutputValueAsyncCommandAsync(token, timeoutSecconds);
        }
        /// <summary>
        /// 1パラメータの読み出し（SR）
        /// </summary>
        /// <param name="no">No01～32指定</param>
        /// <param name="dataNo">データ番号001～063の指定</param>
        public override Task<DeviceResponse> SingleReadCommandAsync(int no, int dataNo)
        {
            // Plain and retrying reads map one to one onto the inner endpoint's methods of the
            // same name.
            return _connectEndPoint.SingleReadCommandAsync(no, dataNo);
        }
        /// <summary>
        /// 1パラメータの読み出し（SR）を行う
        /// </summary>
        /// <param name="no">No01～32指定</param>
        /// <param name="dataNo">データ番号001～063の指定</param>
        /// <param name="token">キャンセルトークン </param>
        /// <param name="timeoutSecconds">タイムアウトするまでのまでの秒数</param>
        public override Task<DeviceResponse> SingleReadCommandWithRetryAsync(int no, int dataNo, CancellationToken token, Int32 timeoutSecconds = 5)
        {
            return _connectEndPoint.SingleReadCommandWithRetryAsync(no, dataNo, token, timeoutSecconds);
        }
        /// <summary>
        /// 1パラメータの読み出し（SR）を行う
        /// </summary>
        /// <param name="no">No01～32指定</param>
        /// <param name="dataNo">データ番号001～063の指定</param>
        /// <param name="timeoutSecconds">タイムアウトするまでのまでの秒数</param>
        public override Task<DeviceResponse> SingleReadCommandWithRetryAsync(int no, int dataNo, Int32 timeoutSecconds = 5)
        {
            return _connectEndPoint.SingleReadCommandWithRetryAsync(no, dataNo, timeoutSecconds);
        }
        /// <summary>
        /// 1パラメータの書き込み（SW）を行う
        /// </summary>
        /// <param name="no">No01～32指定</param>
        /// <param name="dataNo">データ番号001～063の指定</param>
        /// <param name="value">値（数値・文字列混合）</param>
        public override Task<DeviceResponse> SingleWriteCommandAsync(int no, int dataNo, string value)
        {
            // Writes likewise map one to one, and the value string is passed on as given, with no
            // formatting in this class.
            return _connectEndPoint.SingleWriteCommandAsync(no, dataNo, value);
        }
        /// <summary>
        /// 1パラメータの書き込み（SW）を行う
        /// </summary>
        /// <param name="no">No01～32指定</param>
        /// <param name="dataNo">データ番号001～063の指定</param>
        /// <param name="value">値（数値・文字列混合）</param>
        /// <param name="token">キャンセルトークン </param>
        /// <param name="timeoutSecconds">タイムアウトするまでのまでの秒数</param>
        public override Task<DeviceResponse> SingleWriteCommandWithRetryAsync(int no, int dataNo, string value, CancellationToken token, Int32 timeoutSecconds = 5)
        {
            return _connectEndPoint.SingleWriteCommandWithRetryAsync(no, dataNo, value, token, timeoutSecconds);
        }
        /// <summary>
        /// 1パラメータの書き込み（SW）を行う
        /// </summary>
        /// <param name="no">No01～32指定</param>
        /// <param name="dataNo">データ番号001～063の指定</param>
        /// <param name="value">値（数値・文字列混合）</param>
        /// <param name="timeoutSecconds">タイムアウトするまでのまでの秒数</param>
        public override Task<DeviceResponse> SingleWriteCommandWithRetryAsync(int no, int dataNo, string value, Int32 timeoutSecconds = 5)
        {
            return _connectEndPoint.SingleWriteCommandWithRetryAsync(no, dataNo, value, timeoutSecconds);
        }

        /// <summary>
        /// 全パラメータに対する書き込み（AW）を行う
        /// </summary>
        /// <param name="dataNo">データ番号001～063の指定</param>
        /// <param name="value">値（数値・文字列混合）</param>
        public override Task<DeviceResponse> AllWriteCommandAsync(int dataNo, string value)
        {
            // Forwarded unchanged, like the single writes.
            return _connectEndPoint.AllWriteCommandAsync(dataNo, value);
        }

        /// <summary>
        /// 初期化設定リセットコマンドを送信する（RE）
        /// </summary>
        /// <param name="sensorNo">指定番号</param>
        public override Task<DeviceResponse> InitialResetCommand(Int32 sensorNo)
        {
            // The four RE variants (initial reset, reset, preset, preset reset) all forward the
            // sensor number unchanged.
            return _connectEndPoint.InitialResetCommand(sensorNo);
        }

        /// <summary>
        /// リセットコマンドを送信する（RE）
        /// </summary>
        /// <param name="sensorNo">指定番号</param>
        public override Task<DeviceResponse> ResetCommand(Int32 sensorNo)
        {
            return _connectEndPoint.ResetCommand(sensorNo);
        }
        /// <summary>
        /// プリセットコマンドを送信する（RE）
        /// </summary>
        /// <param name="sensorNo">指定番号</param>
        public override Task<DeviceResponse> PresetCommand(Int32 sensorNo)
        {
            return _connectEndPoint.PresetCommand(sensorNo);
        }
        /// <summary>
        /// プリセットリセットコマンドを送信する（RE）
        /// </summary>
        /// <param name="sensorNo">指定番号</param>
        public override Task<DeviceResponse> PresetResetCommand(Int32 sensorNo)
        {
            return _connectEndPoint.PresetResetCommand(sensorNo);
        }
        /// <summary>
        /// エラー状態を取得する
        /// </summary>
        /// <param name="sensorNo">指定番号</param>
        /// <param name="token">キャンセルトークン </param>
        /// <param name="timeoutSeconds">タイムアウトするまでのまでの秒数</param>
        public override Task<ErrorStatus> GetErrorStatusAsync(Int32 sensorNo, CancellationToken token, Int32 timeoutSeconds = 5)
        {
            // The error status query forwards its token and timeout to the inner endpoint.
            return _connectEndPoint.GetErrorStatusAsync(sensorNo, token, timeoutSeconds);
        }

        /// <summary>
        /// LEDの状態を変更する
        /// </summary>
        /// <param name="value">状態</param>
        public override Task<DeviceResponse> ChangeLedStateCommand(LedValueType value)
        {
            // LedSync calls this method, so overriding it also changes how LedSync drives the LED.
            return _connectEndPoint.ChangeLedStateCommand(value);
        }

        /// <summary>
        /// LEDの状態を変更する
        /// </summary>
        /// <param name="value">状態</param>
        public override Task<DeviceResponse> ChangeAmpLedStateCommand(AmpLedValueType value)
        {
            return _connectEndPoint.ChangeAmpLedStateCommand(value);
        }

        /// <summary>
        /// LEDの状態を現在の状態に合わせる
        /// </summary>
        /// <param name="result">現在の状態</param>
        /// <returns></returns>
        public override Task<OutputValue[]> LedSync(OutputValue[] result)
        {
            // Only a USB setting drives the LED. For any other connection, the array is returned
            // as the task's result without sending anything.
            if (Setting.Type != CommunicationType.Usb)
            {
                return TaskEx.FromResult(() => result);
            }

            // Only the first element decides the colour: green hold when it is OK, red hold
            // otherwise, so an empty array throws IndexOutOfRangeException. The continuation
            // returns the same array whatever the LED command answered.
            return ChangeLedStateCommand(
                result[0].IsOK ? LedValueType.GreenHold : LedValueType.RedHold).ContinueWithSync(task => result);
        }

        /// <summary>
        /// Entering firmware update mode, uploading and downloading firmware are all passed
        /// straight through, and progress is reported by the inner endpoint.
        /// </summary>
        public override Task<bool> ToFirmwareUpdateMode()
        {
            return _connectEndPoint.ToFirmwareUpdateMode();
        }

        public override Task<bool> SendFirmwareFile(byte[] data, IProgress<int> progress)
        {
            return _connectEndPoint.SendFirmwareFile(data, progress);
        }

        public override Task<byte[]> ReciveFirmwareFile(IProgress<int> progress)
        {
            return _connectEndPoint.ReciveFirmwareFile(progress);
        }
    }
}
