using Keyence.AS.GTMonitor.Model.Common;
using Keyence.AS.GTMonitor.Model.Sensor.Types;
using MeasurementLib;

namespace Keyence.AS.GTMonitor.Model.Sensor.Data
{
    /// <summary>
    /// One sensor's value from a value read. The text is converted by the coordinator and, when
    /// the sensor has a measurement module, passed through its scaling, preset and judgement.
    /// </summary>
    public class OutputValue
    {
        /// <summary>The value ×10^floatPoint (e.g. 12345 for "+001.2345"), or a marker.</summary>
        public int FixedValue { get; private set; }

        /// <summary>A valid value judged GO (by the device's control output or the module's).</summary>
        public bool IsOK { get; private set; }

        public OutputValue(bool isOnline, string id, string valueText, SensorValueCoordinator coordinator)
            : this(isOnline, id, ControlOutput.NONE, valueText, null, coordinator)
        {
        }

        public OutputValue(bool isOnline, string id, string valueText, MeasurementModule module, SensorValueCoordinator coordinator)
            : this(isOnline, id, ControlOutput.NONE, valueText, module, coordinator)
        {
        }

        public OutputValue(bool isOnline, string id, ControlOutput output, string valueText, MeasurementModule module, SensorValueCoordinator coordinator)
        {
            var value = isOnline ? coordinator.FromSensorStoredValue(valueText) : SensorValueCoordinator.ERROR_VALUE;
            var valid = value != SensorValueCoordinator.ERROR_VALUE && value != SensorValueCoordinator.RANGE_OVER_VALUE
                        && value != SensorValueCoordinator.RANGE_UNDER_VALUE;
            if (module != null)
            {
                var result = module.Execute(value);
                value = result.MeasurementValue;
                if (output == ControlOutput.NONE && result.Output != MeasurementOutput.NONE)
                    output = (ControlOutput)result.Output;
            }
            FixedValue = value;
            IsOK = valid && (output == ControlOutput.NONE || output == ControlOutput.GO);
        }
    }
}
