/*
 * Event data that carries one batch of raw output values exactly as the sender passed them.
 */
using System;

namespace Keyence.AS.GTMonitor.Model.Sensor.Data
{
    public class RawOutputValuesArrivedEventArgs : EventArgs
    {
        public OutputValue[] OutputValues { get; private set; }

        public RawOutputValuesArrivedEventArgs(OutputValue[] outputValues)
        {
            OutputValues = outputValues;
        }
    }
}
