/*
 * Implements IIODeviceModule as a placeholder that does nothing: it never asks for a trigger or
 * preset, reports output value 0 for every judgement, and returns a new empty DataValueStore on
 * each settings request. Its methods ignore every argument, keep no state, and its Dispose
 * releases nothing.
 */
using Keyence.AS.GTMonitor.Common.Extensions;
using Keyence.AS.GTMonitor.Common.Helper;
using Keyence.AS.GTMonitor.Model.Sensor.Data;
using Keyence.AS.GTMonitor.Model.Sensor.EndPoint;
using Keyence.AS.GTMonitor.Model.Sensor.Types;
using System;

namespace Keyence.AS.GTMonitor.Model.Sensor.IODeviceModule
{
    /// <summary>
    /// 外部機器モジュール
    /// </summary>
    /// <remarks>
    /// GTMotror起動から、設定をDBから取得、
    /// モジュール初期化を呼び出すまでは、ダミーの外部機器モジュールを使用する。
    /// </remarks>
    public sealed class IODeviceModuleNone : IIODeviceModule, IDisposable
    {
        public bool IsTriggerRequired(string deviceId, InputStatusType inputStatus)
        {
            return false;
        }

        public bool IsPresetRequired(string deviceId, InputStatusType inputStatus)
        {
            return false;
        }

        public int GetOutputStatusValue(string deviceId, JudgementValues judgementValues)
        {
            return 0;
        }

        /// <summary>
        /// A new store is created on every call, so a caller that changes one result does not
        /// affect later calls.
        /// </summary>
        public DataValueStore GetTestIOSetting()
        {
            return new DataValueStore();
        }

        public DataValueStore GetIOSetting(string deviceId)
        {
            return new DataValueStore();
        }

        public void Dispose()
        {
        }
    }
}
