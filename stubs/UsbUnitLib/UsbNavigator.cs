// Stand-in for the vendor's USB library (UsbUnitLib.dll), which finds the COM ports of the USB
// sensor amplifiers and IO units attached to the PC. There is no such hardware here: the port
// names come from the environment variables GT_USB_AMP_PORTS and GT_USB_IO_PORTS, each a list
// separated by commas or semicolons (e.g. "COM3,EMU0").
using System;
using System.Collections.Generic;

namespace UsbUnitLib
{
    public class UsbNavigator
    {
        public IEnumerable<string> GetAmpComPortNames()
        {
            return Read("GT_USB_AMP_PORTS");
        }

        public IEnumerable<string> GetIoComPortNames()
        {
            return Read("GT_USB_IO_PORTS");
        }

        private static string[] Read(string variable)
        {
            return (Environment.GetEnvironmentVariable(variable) ?? string.Empty)
                .Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
