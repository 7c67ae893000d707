namespace Keyence.AS.GTMonitor.Model.Sensor.Types
{
    /// <summary>
    /// デバイス種別
    /// </summary>
    public enum DeviceTypes
    {
        /// <summary>
        /// Sensor
        /// </summary>
        Sensor = 0,
        /// <summary>
        /// IO
        /// </summary>
        IO = 1,
    }
}
