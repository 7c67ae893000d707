/*
 * Holds the settings for an emulated sensor connection, with one constructor per connection kind
 * (Ethernet, USB, RS-232C), each fixing Type and deriving Id. Every constructor ends with an
 * IpEndPoint, so an emulated device is reached over a socket whatever its Type. Properties a
 * constructor does not set keep their defaults, null or the first enum value.
 */
using System.Net;
using Keyence.AS.GTMonitor.Model.Sensor.Data;
using Keyence.AS.GTMonitor.Model.Sensor.Types;

namespace Keyence.AS.GTMonitor.Model.Sensor.EndPoint.Communication
{
    /// <seealso cref="Keyence.AS.GTMonitor.Model.Sensor.Types.ICommunicationSetting"/>
    class CommunicationSettingEmulation : ICommunicationSetting
    {
        /// <summary>
        /// Gets the type of the interface.
        /// </summary>
        public CommunicationType Type { get; private set; }

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Set by every constructor; the USB and serial forms build it on loopback from the port
        /// name.
        /// </summary>
        public IPEndPoint IpEndPoint { get; private set; }
        public string TypeCode { get; private set; }
        public string PortName { get; private set; }
        public BaudRateType BaudRate { get; private set; }
        public ParityType Parity { get; private set; }
        public DataBitsType DataBits { get; private set; }



        public CommunicationSettingEmulation(string typeCode, IPEndPoint endPoint)
        {
            Type = CommunicationType.Ethernet;
            TypeCode = typeCode;
            IpEndPoint = endPoint;
            Id = IpEndPoint.ToString();
        }

        /// <summary>
        /// Port name must carry a number from its fourth character on; "EMU5" maps to loopback port
        /// 30035. A shorter or non-numeric name throws.
        /// </summary>
        public CommunicationSettingEmulation(string portName)
        {
            Type = CommunicationType.Usb;
            PortName = portName;
            Id = PortName;
            IpEndPoint = new IPEndPoint(IPAddress.Parse("127.0.0.1"), Constants.USB_PORT_START_NUM + int.Parse(PortName.Substring(3)));
        }

        /// <summary>
        /// Baud rate, parity and data bits are only stored; traffic still goes through the loopback
        /// endpoint below.
        /// </summary>
        public CommunicationSettingEmulation(string typeCode, string portName, BaudRateType baudRate, ParityType parity, DataBitsType dataBits)
        {
            Type = CommunicationType.Rs232C;
            TypeCode = typeCode;
            PortName = portName;
            BaudRate = baudRate;
            Parity = parity;
            DataBits = dataBits;

            Id = PortName;
            // Uses the same USB port range, so a given "EMU" name maps to the same endpoint from
            // either constructor.
            IpEndPoint = new IPEndPoint(IPAddress.Parse("127.0.0.1"), Constants.USB_PORT_START_NUM + int.Parse(PortName.Substring(3)));
        }
    }
}
