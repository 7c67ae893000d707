/*
 * Carries the serial-port parameters that DeviceEndPointRs232C passes to SerialPort (port name,
 * baud rate, parity and data bits) plus a type code, all set once in the constructor. Type is
 * always Rs232C and Id is the port name, so the endpoint's log messages and sensor ids are keyed
 * by that name.
 */
using Keyence.AS.GTMonitor.Model.Sensor.Types;

namespace Keyence.AS.GTMonitor.Model.Sensor.EndPoint.Communication
{
    internal class CommunicationSettingRs232C : ICommunicationSetting
    {
        public CommunicationType Type
        {
            get { return CommunicationType.Rs232C; }
        }


        /// <summary>
        ///     デバイス識別子
        /// </summary>
        public string Id
        {
            get { return PortName; }
        }


        /// <summary>
        ///     ベンダーコードを取得する
        /// </summary>
        public string TypeCode { get; private set; }

        public string PortName { get; private set; }
        public BaudRateType BaudRate { get; private set; }
        public ParityType Parity { get; private set; }
        public DataBitsType DataBits { get; private set; }

        public CommunicationSettingRs232C(string typeCode, string portName, BaudRateType baudRate, ParityType parity, DataBitsType dataBits)
        {
            TypeCode = typeCode;
            PortName = portName;
            BaudRate = baudRate;
            Parity = parity;
            DataBits = dataBits;
        }
    }
}
