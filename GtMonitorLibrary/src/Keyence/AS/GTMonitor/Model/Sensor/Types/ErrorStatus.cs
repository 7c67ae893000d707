using System;

namespace Keyence.AS.GTMonitor.Model.Sensor.Types
{
    /// <summary>
    /// Offline is 0x00ff, which sets all eight error bits. So a test like (status &amp; ErC) != 0
    /// is also true when offline, and HasFlag(Offline) is true only when every bit is set.
    /// HasFlag(None) is always true.
    /// </summary>
    [Flags]
    public enum ErrorStatus
    {
        /// <summary>
        /// ErC
        /// </summary>
        ErC = 0x0001,
        /// <summary>
        /// ErH
        /// </summary>
        ErH = 0x0002,
        /// <summary>
        /// ErE
        /// </summary>
        ErE = 0x0004,
        /// <summary>
        /// Erchk
        /// </summary>
        Erchk = 0x0008,
        /// <summary>
        /// ErdLY
        /// </summary>
        ErdLY = 0x0010,
        /// <summary>
        /// ErUnit
        /// </summary>
        ErUnit = 0x0020,
        /// <summary>
        /// ErCAL
        /// </summary>
        ErCAL = 0x0040,
        /// <summary>
        /// ErnoH
        /// </summary>
        ErnoH = 0x0080,
        /// <summary>
        /// None
        /// </summary>
        None = 0x0000,
        /// <summary>
        /// Offline
        /// </summary>
        Offline = 0x00ff
    }
}
