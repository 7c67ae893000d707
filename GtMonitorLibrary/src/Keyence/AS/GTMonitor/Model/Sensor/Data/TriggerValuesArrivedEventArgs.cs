/*
 * Event data pairing the time a trigger was requested with the judgement values produced for it.
 * Both are set once in the constructor and cannot be changed from outside.
 */
using System;

namespace Keyence.AS.GTMonitor.Model.Sensor.Data
{
    public class TriggerValuesArrivedEventArgs : EventArgs
    {
        public DateTime RequestedTime { get; private set; }

        public JudgementValues JudgementValues { get; private set; }

        public TriggerValuesArrivedEventArgs(DateTime requestedTime, JudgementValues judgementValues)
        {
            RequestedTime = requestedTime;
            JudgementValues = judgementValues;
        }
    }
}
