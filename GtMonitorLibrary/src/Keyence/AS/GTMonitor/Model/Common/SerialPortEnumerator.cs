/*
 * Builds lists of COM port names by merging ports found locally with ports reported over IPC by an
 * inquiry server, split into amplifier, I/O and RS-232C groups. The static constructor registers
 * an IPC client channel before any inquiry can run. If the inquiry fails, only the locally found
 * ports are returned. GetAllComports removes amplifier and I/O names from the general list, and
 * GetDisconnectedComports then also removes ports already in use.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using Keyence.AS.GTMonitor.Model.Sensor.EndPoint;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using UsbUnitLib;

namespace Keyence.AS.GTMonitor.Model.Common
{
    public class SerialPortEnumerator
    {
        private static readonly UsbNavigator NAVIVATOR = new UsbNavigator();


        public static List<string> GetAmpComPortNames()
        {
            // Each call runs a new IPC inquiry, so the result reflects the servers present at that
            // moment.
            return NAVIVATOR.GetAmpComPortNames().Concat(
                InquiryServers().Where(c => c.IsUsbSensor).Select(c => c.ComName)).ToList();
        }

        static SerialPortEnumerator()
        {
            var channel = new IpcClientChannel();
            ChannelServices.RegisterChannel(channel, false);
        }

        public static IEnumerable<string> GetPortNames()
        {
            return SerialPort.GetPortNames().Concat(
                InquiryServers().Where(c => c.IsRs232cSensor).Select(c => c.ComName)).ToArray();
        }

        public static List<string> GetIoComPortNames()
        {
            return NAVIVATOR.GetIoComPortNames().Concat(
                 InquiryServers().Where(c => c.IsIoDevice).Select(c => c.ComName)).ToList();
        }

        public IEnumerable<string> GetAllComports()
        {
            var comPorts = GetPortNames();
            var amp = GetAmpComPortNames();
            var io = GetIoComPortNames();
            // Example: ports COM1, COM3 and COM5, with amplifier COM3 and I/O COM5, yield only
            // COM1.
            return comPorts.Where((s, i) => amp.All(s1 => s != s1) && io.All(s1 => s != s1)).ToArray();
        }


        public IEnumerable<string> GetDisconnectedComports(IEnumerable<string> usedPortList)
        {
            var allCom = GetAllComports();
            // usedPortList is enumerated again for each candidate, so a lazy sequence is evaluated
            // repeatedly.
            return allCom.Where((s, i) => usedPortList.All(s1 => s != s1)).ToArray();
        }

        /// <summary>
        /// Any exception, such as no server listening, yields an empty array rather than an error.
        /// </summary>
        private static IEnumerable<EmulatorInfo> InquiryServers()
        {
            try
            {
                var point =
                    (ServerEndPoint) Activator.GetObject(typeof (ServerEndPoint), "ipc://gt-monitor/inquiry");
                return point.Inquiry().ServerList;
            }
            catch (Exception)
            {
                return new EmulatorInfo[0];
            }
        }
    }
}
