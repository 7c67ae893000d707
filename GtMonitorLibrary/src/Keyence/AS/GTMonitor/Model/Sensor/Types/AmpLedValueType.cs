namespace Keyence.AS.GTMonitor.Model.Sensor.Types
{
    /// <summary>
    /// AmpLedValueType
    /// </summary>
    [System.Flags]
    public enum AmpLedValueType
    {
        /// <summary>
        /// 消灯
        /// </summary>
        Off = 0x00,

        /// <summary>
        /// 点滅
        /// </summary>
        Flash = 0x01,
    }
}
