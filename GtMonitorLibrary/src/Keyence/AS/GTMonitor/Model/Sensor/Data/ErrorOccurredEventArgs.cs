using System;

namespace Keyence.AS.GTMonitor.Model.Sensor.Data
{
    /// <summary>
    /// エラー通知
    /// </summary>
    public class ErrorOccurredEventArgs : EventArgs
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ErrorOccurredEventArgs()
        {
        }
    }
}
