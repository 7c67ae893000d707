/*
 * Categories naming each kind of setting item: scaling and offset, the reverse flag, threshold
 * levels, preset values, calculator fields, and the length, decimal point and special-value codes
 * of a sensor reading.
 */
namespace Keyence.AS.GTMonitor.Model.Data
{
    public enum DataType
    {
        Others,

        Scale,

        Offset,

        IsReverse,

        Hysteresis,

        HighestAndLowestEnabled,

        Highest,

        High,

        Low,

        Lowest,

        PresetValue,

        ScaledValueAtPreset,

        CalculatorType,

        ResponseTime,

        TargetSensorCount,

        SensorValueLength,

        SensorValueFloatPoint,

        SensorValueErrorValue,

        SensorValueRangeOverValue,

        SensorValueRangeUnderValue,

        SensorValueInvalidValue,

        CalculationExpression,
    }
}
