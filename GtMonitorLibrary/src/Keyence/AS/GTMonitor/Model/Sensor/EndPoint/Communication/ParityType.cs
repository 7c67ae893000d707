namespace Keyence.AS.GTMonitor.Model.Sensor.EndPoint.Communication
{
    /// <summary>
    /// パリティ種別クラス
    /// </summary>
    public enum ParityType
    {
        /// <summary>
        /// なし
        /// </summary>
        None = 0,

        /// <summary>
        /// 奇数
        /// </summary>
        Odd = 1,

        /// <summary>
        /// 偶数
        /// </summary>
        Even = 2
    }
}
