using System;
using System.IO.Ports;
using System.Reflection;
using System.Threading;

namespace Keyence.AS.GTMonitor.Model.Sensor.EndPoint
{
    /// <summary>
    /// Mono's SerialPort never raises DataReceived on Linux, and the serial endpoints read their
    /// responses in that event. Under Mono this raises the port's own DataReceived (Chars) while
    /// received bytes wait, until the port closes; elsewhere it does nothing.
    /// </summary>
    internal static class SerialPortReceivePump
    {
        public static void Start(SerialPort port)
        {
            if (Type.GetType("Mono.Runtime") == null) return;
            var raise = typeof(SerialPort).GetMethod("OnDataReceived", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(SerialDataReceivedEventArgs) }, null);
            var args = Activator.CreateInstance(typeof(SerialDataReceivedEventArgs), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { SerialData.Chars }, null);
            new Thread(() =>
            {
                try
                {
                    while (port.IsOpen)
                    {
                        if (port.BytesToRead > 0) raise.Invoke(port, new[] { args });
                        else Thread.Sleep(2);
                    }
                }
                catch (Exception)
                {
                    // The port was closed or disposed while polling.
                }
            }) { IsBackground = true, Name = "SerialPortReceivePump " + port.PortName }.Start();
        }
    }
}
