using System.Runtime.InteropServices;

namespace Keyence.AS.GTMonitor.Model.Sensor.Data
{
    /// <summary>
    /// XModem packet
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 132)]
    public struct XModemPacket
    {
        /// <summary>
        /// SOH
        /// </summary>
        public byte SOH;
        /// <summary>
        /// packet number of modulo 256
        /// </summary>
        public byte BulkNo;
        /// <summary>
        /// negated packet
        /// </summary>
        public byte NegateBulkNo;
        /// <summary>
        /// packet
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] Data;
        /// <summary>
        /// CheckSum
        /// </summary>
        public byte CheckSum;
    }
}
