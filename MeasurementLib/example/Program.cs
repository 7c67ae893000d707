/*
 * Parses each argument as millimetres, runs it through one configured module in argument order,
 * and prints the raw value, the resulting value, its output and its status. After the loop it
 * prints the thresholds converted back into device units, and the module is disposed when the
 * using block ends.
 */
using System;
using System.Globalization;
using MeasurementLib;

namespace MeasurementExample {
    /// <summary>
    /// Scales raw readings (mm, given as arguments) with span 2, offset +0.5 mm and judges them
    /// against HI 1.0 / LO -1.0 mm with 0.1 mm hysteresis. Values are ×10^4 integers.
    /// </summary>
    internal static class Program {
        private static void Main(string[] args) {
            if(args.Length == 0) {
                args = new[] { "0.1", "0.3", "0.27", "0.2", "-0.9" };
            }
            using(MeasurementModule module = new MeasurementModule(false)) {
                module.Span = 20000;
                module.Offset = 5000;
                module.HI = 10000;
                module.LO = -10000;
                module.Hysteresis = 1000;
                foreach(string arg in args) {
                    // Rounding rather than casting keeps, for example, "0.27" at 2700 even when
                    // the double product lands just below that integer.
                    int raw = (int)Math.Round(double.Parse(arg, CultureInfo.InvariantCulture) * 10000);
                    MeasurementResult result = module.Execute(raw);
                    Console.WriteLine("raw {0,9:0.0000} -> {1,9:0.0000} {2} ({3})", raw / 10000.0,
                        result.MeasurementValue / 10000.0, result.Output, result.MeasurementStatus);
                }
                ThresholdValues device = module.CalcThreshold();
                Console.WriteLine("thresholds in device units: HI {0:0.0000} LO {1:0.0000} hysteresis {2:0.0000}",
                    device.HI / 10000.0, device.LO / 10000.0, device.Hysteresis / 10000.0);
            }
        }
    }
}
