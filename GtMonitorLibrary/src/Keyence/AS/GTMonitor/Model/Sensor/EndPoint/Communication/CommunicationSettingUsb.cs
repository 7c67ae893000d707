/*
 * Describes a USB connection by its port name alone, which also serves as Id, while Type is always
 * Usb; unlike the Ethernet and RS-232C settings it carries no TypeCode.
 */
using Keyence.AS.GTMonitor.Model.Sensor.Types;

namespace Keyence.AS.GTMonitor.Model.Sensor.EndPoint.Communication
{
    internal class CommunicationSettingUsb : ICommunicationSetting
    {
        public CommunicationType Type
        {
            get { return CommunicationType.Usb; }
        }


        /// <summary>
        ///     デバイス識別子
        /// </summary>
        public string Id
        {
            get { return PortName; }
        }


        public string PortName { get; private set; }

        public CommunicationSettingUsb(string portName)
        {
            PortName = portName;
        }
    }
}
