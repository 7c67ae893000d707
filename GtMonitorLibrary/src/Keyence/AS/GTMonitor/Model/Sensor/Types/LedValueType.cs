namespace Keyence.AS.GTMonitor.Model.Sensor.Types
{
    /// <summary>
    /// LedValueType
    /// </summary>
    [System.Flags]
    public enum LedValueType
    {
        /// <summary>
        /// 消灯
        /// </summary>
        Off = 0x00000000,
        /// <summary>
        /// RedHold
        /// </summary>
        RedHold = 0x00000010,
        /// <summary>
        /// GreenHold
        /// </summary>
        GreenHold = 0x00000020,
        /// <summary>
        /// RedFlash
        /// </summary>
        RedFlash = 0x00000011,
        /// <summary>
        /// GreenFlash
        /// </summary>
        GreenFlash = 0x00000022
    }
}
