namespace Keyence.AS.GTMonitor.Model.Sensor.EndPoint.Communication
{
    /// <summary>
    /// ボーレート種別クラス
    /// </summary>
    public enum BaudRateType
    {
        /// <summary>
        /// 2400bps
        /// </summary>
        bps2400 = 2400,
        /// <summary>
        /// 4800bps
        /// </summary>
        bps4800 = 4800,
        /// <summary>
        /// 9600bps
        /// </summary>
        bps9600 = 9600,
        /// <summary>
        /// 19200bps
        /// </summary>
        bps19200 = 19200,
        /// <summary>
        /// 38400bps
        /// </summary>
        bps38400 = 38400
    }
}
