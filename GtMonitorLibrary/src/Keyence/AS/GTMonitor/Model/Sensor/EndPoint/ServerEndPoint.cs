using System;
using System.Collections.Generic;

namespace Keyence.AS.GTMonitor.Model.Sensor.EndPoint
{
    /// <summary>
    /// The inquiry object that a running sensor emulator serves at ipc://gt-monitor/inquiry; it
    /// lists the emulated devices and their port names ("EMUn").
    /// </summary>
    public class ServerEndPoint : MarshalByRefObject
    {
        public IEnumerable<EmulatorInfo> ServerList { get; set; }

        public ServerEndPoint Inquiry()
        {
            return this;
        }
    }

    [Serializable]
    public class EmulatorInfo
    {
        public string ComName { get; set; }
        public bool IsUsbSensor { get; set; }
        public bool IsRs232cSensor { get; set; }
        public bool IsIoDevice { get; set; }
    }
}
