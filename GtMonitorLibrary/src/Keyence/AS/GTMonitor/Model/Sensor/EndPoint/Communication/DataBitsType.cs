namespace Keyence.AS.GTMonitor.Model.Sensor.EndPoint.Communication
{
    /// <summary>
    /// データビット種別クラス
    /// </summary>
    public enum DataBitsType
    {
        /// <summary>
        /// 7bit
        /// </summary>
        Seven = 7,
        /// <summary>
        /// 8bit
        /// </summary>
        Eight = 8
    }
}
