/*
 * Chooses a communication setting for a sensor endpoint. Emulated endpoints go to
 * CommunicationSettingEmulation, and real ones go to the Ethernet, RS-232C or USB setting.
 * Emulation is chosen for a loopback address inside the emulator port range, or for a port name
 * starting with "EMU".
 */
using System;
using System.Net;
using Keyence.AS.GTMonitor.Model.Sensor.Data;
using Keyence.AS.GTMonitor.Model.Sensor.Types;

namespace Keyence.AS.GTMonitor.Model.Sensor.EndPoint.Communication
{
    public static class CommunicationSettingFactory
    {
        public static ICommunicationSetting Create(string typeCode, IPEndPoint endPoint)
        {
            // The range is half-open: it runs from ETHERNET_PORT_START_NUM up to, but not
            // including, the start plus ETHERNET_SERVER_COUNT. A non-loopback address is never
            // treated as emulated.
            if (endPoint.Address.Equals(IPAddress.Loopback) && Constants.ETHERNET_PORT_START_NUM <= endPoint.Port && endPoint.Port < Constants.ETHERNET_PORT_START_NUM + Constants.ETHERNET_SERVER_COUNT)
            {
                return new CommunicationSettingEmulation(typeCode, endPoint);
            }
            return new CommunicationSettingEthernet(typeCode, endPoint, false);
        }

        public static ICommunicationSetting Create(string typeCode, string portName, BaudRateType baudRate, ParityType parity, DataBitsType dataBits)
        {
            // The prefix match is case-sensitive, so "emu1" falls through to RS-232C, and a null
            // portName throws.
            if (portName.StartsWith("EMU"))
            {
                return new CommunicationSettingEmulation(typeCode, portName, baudRate, parity, dataBits);                
            }

            return new CommunicationSettingRs232C(typeCode, portName, baudRate, parity, dataBits);
        }

        /// <summary>
        /// This overload takes a port name with no serial parameters and maps it to USB unless it
        /// is emulated.
        /// </summary>
        public static ICommunicationSetting Create(string portName)
        {
            if (portName.StartsWith("EMU"))
            {
                return new CommunicationSettingEmulation(portName);
            }
            return new CommunicationSettingUsb(portName);
        }

    }
}
