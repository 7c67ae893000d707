namespace Keyence.AS.GTMonitor.Model.Sensor.Types
{
    /// <summary>
    /// Error is 0x000F, the same value as OutputValueStatus.ValueStatusMask, so it includes OK.
    /// HasFlag(Error) is true only when all four bits are set.
    /// </summary>
    [System.Flags]
    public enum ValueStatusType
    {
        /// <summary>
        /// 正常値
        /// </summary>
        OK = 0x0001,
        /// <summary>
        /// 範囲外値-
        /// </summary>
        RangeOver = 0x0002,
        /// <summary>
        /// 範囲外値+
        /// </summary>
        RangeUnder = 0x0004,
        /// <summary>
        /// 値異常
        /// </summary>
        Invalid = 0x0008,
        /// <summary>
        /// エラー
        /// </summary>
        Error = OK | RangeOver | RangeUnder | Invalid
    }
}
