using System;

namespace Keyence.AS.GTMonitor.Model.Sensor.Data
{
    /// <summary>
    /// 接続状態の変更のイベントクラス
    /// </summary>
    public class ConnectedChangedEventArgs :EventArgs
    {
         /// <summary>
        /// デバイスのID
        /// </summary>
        public String DeviceId { get; private set; }

        /// <summary>
        /// 接続状態
        /// </summary>
        public Boolean Connected { get; private set; }

        /// <summary>
        /// 新しいイベントオブジェクトを初期化する
        /// </summary>
        /// <param name="deviceId">The device id.</param>
        /// <param name="connected">The connected.</param>
        public ConnectedChangedEventArgs(string deviceId, bool connected)
        {
            // Values are set once here and are read-only afterwards.
            DeviceId = deviceId;
            Connected = connected;
        }
    }
}
