/*
 * Carries one InputStatusType value to event handlers; Status is assigned only in the constructor
 * and its setter is private, so handlers can read it but not change it.
 */
using System;
using Keyence.AS.GTMonitor.Model.Sensor.Types;

namespace Keyence.AS.GTMonitor.Model.Sensor.Data
{
    /// <summary>
    /// 入力状態通知
    /// </summary>
    public class InputStatusChangedEventArgs : EventArgs
    {
        /// <summary>入力状態</summary>
        public InputStatusType Status { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="status">入力状態</param>
        public InputStatusChangedEventArgs(InputStatusType status)
        {
            Status = status;
        }
    }
}
