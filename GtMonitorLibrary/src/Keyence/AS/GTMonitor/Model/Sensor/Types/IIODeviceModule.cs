using System;
using Keyence.AS.GTMonitor.Model.Sensor.Data;

namespace Keyence.AS.GTMonitor.Model.Sensor.Types
{
    /// <summary>
    /// IO デバイスモジュールを実装するインターフェースです。
    /// </summary>
    public interface IIODeviceModule : IDisposable
    {
        /// <summary>
        /// Triggerが実行されるかを返します。
        /// </summary>
        /// <param name="deviceId">デバイスID</param>
        /// <param name="inputStatus">入力状態</param>
        /// <returns>Triggerが実行される場合は、<c>true</c></returns>
        bool IsTriggerRequired(string deviceId, InputStatusType inputStatus);

        /// <summary>
        /// 1回プリセットが実行されるかを返します。
        /// </summary>
        /// <param name="deviceId">デバイスID</param>
        /// <param name="inputStatus">入力状態</param>
        /// <returns>プリセットが実行される場合は、<c>true</c></returns>
        bool IsPresetRequired(string deviceId, InputStatusType inputStatus);

        /// <summary>
        /// 判定が実行されるかを返します。
        /// </summary>
        /// <param name="deviceId">デバイスID</param>
        /// <param name="judgementValues">判定値</param>
        /// <returns>出力値</returns>
        int GetOutputStatusValue(string deviceId, JudgementValues judgementValues);

        /// <summary>
        /// テスト用IO設定を取得します。
        /// </summary>
        /// <returns>デバイスの動作モード</returns>
        DataValueStore GetTestIOSetting();

        /// <summary>
        /// IO設定を取得します。
        /// </summary>
        /// <param name="deviceId">デバイスID</param>
        /// <returns>デバイスの動作モード</returns>
        DataValueStore GetIOSetting(string deviceId);
    }
}
