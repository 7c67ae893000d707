namespace Keyence.AS.GTMonitor.Model.Sensor.Types
{
    /// <summary>
    /// 通信種別
    /// </summary>
    public enum CommunicationType
    {
        /// <summary>
        /// 未定義
        /// </summary>
        None = 0,

        /// <summary>
        /// RS232-C
        /// </summary>
        Rs232C = 1,

        /// <summary>
        /// Ethrnet
        /// </summary>
        Ethernet = 2,

        /// <summary>
        /// USB
        /// </summary>
        Usb = 3
    }
}
