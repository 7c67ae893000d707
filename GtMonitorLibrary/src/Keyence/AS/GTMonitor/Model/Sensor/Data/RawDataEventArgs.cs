/*
 * Carries a raw byte array as event data, storing the given reference without copying it.
 */
using System;

namespace Keyence.AS.GTMonitor.Model.Sensor.Data
{
    public class RawDataEventArgs : EventArgs
    {
        public byte[] Data { get; private set; }

        public RawDataEventArgs(byte[] data)
        {
            Data = data;
        }
    }
}
