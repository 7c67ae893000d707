using System;

namespace Keyence.AS.GTMonitor.Model.Sensor.Data
{
    /// <summary>
    /// One reply line of a sensor amplifier or controller, e.g. "SR,01,204,GT2-UB1",
    /// "SW,01,040", "M0,+001.2345,+000.5000" or the error reply "ER,SR,20".
    /// Command is the two-letter command (for an error reply, the command that failed); SensorNo
    /// is the number after SR/SW; Value is the rest of the line.
    /// </summary>
    public class DeviceResponse
    {
        public string Command { get; private set; }

        public int SensorNo { get; private set; }

        public string Value { get; private set; }

        public bool IsError { get; private set; }

        public DeviceResponse(string line)
        {
            var fields = (line ?? string.Empty).Split(new[] { ',' }, 2);
            Command = fields[0];
            Value = fields.Length > 1 ? fields[1] : string.Empty;

            if (Command == "ER")
            {
                IsError = true;
                fields = Value.Split(new[] { ',' }, 2);
                Command = fields[0];
                Value = fields.Length > 1 ? fields[1] : string.Empty;
                return;
            }

            if (Command == "SR" || Command == "SW")
            {
                fields = Value.Split(new[] { ',' }, 2);
                int sensorNo;
                if (int.TryParse(fields[0], out sensorNo))
                {
                    SensorNo = sensorNo;
                    Value = fields.Length > 1 ? fields[1] : string.Empty;
                }
            }
        }
    }

    public class DeviceResponseEventArgs : EventArgs
    {
        public DeviceResponse Response { get; private set; }

        public DeviceResponseEventArgs(DeviceResponse response)
        {
            Response = response;
        }
    }
}
