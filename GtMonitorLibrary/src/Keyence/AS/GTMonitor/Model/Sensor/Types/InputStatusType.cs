namespace Keyence.AS.GTMonitor.Model.Sensor.Types
{
    /// <summary>
    /// InputStatus
    /// </summary>
    [System.Flags]
    public enum InputStatusType
    {
        /// <summary>
        /// なし
        /// </summary>
        None = 0x00000000,
        /// <summary>
        /// 未応用
        /// </summary>
        EdgeSwitch = 0x00000010,
        /// <summary>
        /// IN-1の信号の反転
        /// </summary>
        EdgeIn1 = 0x00000020,
        /// <summary>
        /// IN-2の信号の反転
        /// </summary>
        EdgeIn2 = 0x00000040,
        /// <summary>
        /// SWITCH Rising(信号のOff→On)
        /// </summary>
        SwitchRising = 0x00000011,
        /// <summary>
        /// IN-1 Rising
        /// </summary>
        In1Rising = 0x00000022,
        /// <summary>
        /// IN-2 Rising
        /// </summary>
        In2Rising = 0x00000044,
        /// <summary>
        /// エッジマスク値
        /// </summary>
        EdgeMask = EdgeSwitch | EdgeIn1 | EdgeIn2,
        /// <summary>
        /// 未応用
        /// </summary>
        SwitchHigh = 0x00000001,
        /// <summary>
        /// IN-1に出力されているパルス レベルがHighのままであること
        /// </summary>
        In1High = 0x00000002,
        /// <summary>
        /// IN-2に出力されているパルス レベルがHighのままであること
        /// </summary>
        In2High = 0x00000004,
        /// <summary>
        /// ステータスマスク値
        /// </summary>
        StatusMask = SwitchHigh | In1High | In2High
    }
}
