// Stand-in for the 32feet Bluetooth library (InTheHand.Net), which needs Bluetooth hardware and
// a Windows stack. Only the members that 006 calls. The devices "in range" are the lines of the
// file named by the environment variable BLUETOOTH_DEVICES: "<name>,<address>,<host:port>", where
// host:port is the TCP endpoint on this machine that carries the device's serial stream.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;

namespace InTheHand.Net
{
    public class BluetoothEndPoint
    {
        public string Address { get; private set; }
        public Guid Service { get; private set; }

        public BluetoothEndPoint(string address, Guid service)
        {
            Address = address;
            Service = service;
        }
    }
}

namespace InTheHand.Net.Bluetooth
{
    public static class BluetoothService
    {
        /// <summary>The Serial Port Profile's service class.</summary>
        public static readonly Guid SerialPort = new Guid("00001101-0000-1000-8000-00805F9B34FB");
    }

    public static class BluetoothSecurity
    {
        /// <summary>Pairing succeeds for a device that is listed.</summary>
        public static bool PairRequest(string address, string pin)
        {
            return InTheHand.Net.Sockets.BluetoothDeviceInfo.Listed().Any(c => c.DeviceAddress == address);
        }
    }
}

namespace InTheHand.Net.Sockets
{
    public class BluetoothDeviceInfo
    {
        public string DeviceName { get; private set; }
        public string DeviceAddress { get; private set; }
        internal string StreamEndPoint { get; private set; }

        internal static BluetoothDeviceInfo[] Listed()
        {
            string path = Environment.GetEnvironmentVariable("BLUETOOTH_DEVICES");
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return new BluetoothDeviceInfo[0];
            return File.ReadAllLines(path)
                .Select(c => c.Split(','))
                .Where(c => c.Length == 3)
                .Select(c => new BluetoothDeviceInfo { DeviceName = c[0].Trim(), DeviceAddress = c[1].Trim(), StreamEndPoint = c[2].Trim() })
                .ToArray();
        }
    }

    public class BluetoothClient : IDisposable
    {
        private TcpClient _client;

        public BluetoothDeviceInfo[] DiscoverDevices(int maxDevices, bool authenticated, bool remembered, bool unknown)
        {
            return BluetoothDeviceInfo.Listed().Take(maxDevices).ToArray();
        }

        /// <summary>Connects to the device's stream; throws SocketException when it is not reachable.</summary>
        public void Connect(InTheHand.Net.BluetoothEndPoint remoteEP)
        {
            BluetoothDeviceInfo device = BluetoothDeviceInfo.Listed().FirstOrDefault(c => c.DeviceAddress == remoteEP.Address);
            if (device == null) throw new SocketException((int)SocketError.HostNotFound);
            string[] endPoint = device.StreamEndPoint.Split(':');
            _client = new TcpClient();
            _client.Connect(endPoint[0], int.Parse(endPoint[1]));
        }

        public bool Connected { get { return _client != null && _client.Connected; } }

        public int Available { get { return _client == null ? 0 : _client.Available; } }

        public Stream GetStream()
        {
            return _client.GetStream();
        }

        public void Close()
        {
            if (_client != null) _client.Close();
        }

        public void Dispose()
        {
            Close();
        }
    }
}
