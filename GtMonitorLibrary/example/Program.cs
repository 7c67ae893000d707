/*
 * Exits with 1 when no amplifier is found. It then sets dynamic read to one-shot with a 10-address
 * buffer and interval 1, resets, waits briefly and reads it back; the unit is disposed when the
 * block ends.
 */
using System;
using System.Linq;
using System.Threading;
using GtMonitorLibrary;

namespace GtExample {
    /// <summary>
    /// Lists the USB amplifier IDs, connects to one (the first, or the one given as argument),
    /// and prints its raw values, sampling period and a short dynamic read.
    /// </summary>
    internal static class Program {
        private static int Main(string[] args) {
            try {
                string[] ids = GtLibrary.GetUsbAmpIds();
                Console.WriteLine("USB amplifiers: " + string.Join(", ", ids));
                if(ids.Length == 0) {
                    return 1;
                }
                // An argument is passed to ConnectUsbAmp as given, even if it is not in the listed
                // IDs.
                using(IDLUnit unit = GtLibrary.ConnectUsbAmp(args.Length > 0 ? args[0] : ids[0])) {
                    Console.WriteLine("Connected: " + unit.GetUsbId());
                    Console.WriteLine("Raw values: " + string.Join(", ", unit.GetRawValues().Select(c => c.ToString()).ToArray()));
                    Console.WriteLine("Sampling period: " + unit.GetSamplingPeriod(0));

                    // A buffer size of 10 lets the later GetDynamicReads(0, 10) pass its bounds
                    // check: 10 is a multiple of 5 and not above 10, so blocks at addresses 0 and
                    // 5 are read.
                    unit.SetDynamicReadParameter(true, 10, 1);
                    unit.ResetDynamicReads();
                    Thread.Sleep(50);
                    Console.WriteLine("Buffered: " + unit.GetDynamicReadBufferingAddress());
                    Console.WriteLine("Dynamic reads: " + string.Join(", ", unit.GetDynamicReads(0, 10).Select(c => c.ToString()).ToArray()));
                    Console.WriteLine("Peak: " + unit.GetDynamicReadPeakValue() + ", bottom: " + unit.GetDynamicReadBottomValue());
                }
                return 0;
            } catch(GtLibraryException exception) {
                Console.WriteLine("GtLibrary error: " + exception.ErrorType);
                return 1;
            }
        }
    }
}
