namespace Keyence.AS.GTMonitor.Model.Sensor.Types
{
    /// <summary>
    /// パワー状態コード
    /// </summary>
    [System.Flags]
    public enum UsbAmpPowerStatus
    {
        /// <summary>
        /// ヘッド電源投入
        /// </summary>
        PowerOnReset = 0x00000001,
        /// <summary>
        /// サスペンドからの復帰
        /// </summary>
        ResumeFromSuspend = 0x00000002,
        /// <summary>
        /// ヘッド差し込み
        /// </summary>
        HeadConnected = 0x00000004
    }
}
