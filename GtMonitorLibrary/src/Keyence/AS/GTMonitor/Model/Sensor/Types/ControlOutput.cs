using System;

namespace Keyence.AS.GTMonitor.Model.Sensor.Types
{
    /// <summary>
    /// Each bit equals the matching OutputValueStatus control-output bit shifted right by 8. For
    /// example, HIGH 0x0100 becomes 0x01 and LL 0x1000 becomes 0x10.
    /// </summary>
    [Flags]
    public enum ControlOutput
    {
        /// <summary>
        /// none
        /// </summary>
        NONE = 0x00,
        /// <summary>
        /// High
        /// </summary>
        HIGH = 0x01,
        /// <summary>
        /// LOW
        /// </summary>
        LOW = 0x02,
        /// <summary>
        /// GO
        /// </summary>
        GO = 0x04,
        /// <summary>
        /// HH
        /// </summary>
        HH = 0x08,
        /// <summary>
        /// LL
        /// </summary>
        LL = 0x10
    }
}
