/*
 * Kinds of value a setting item can hold, from text and numbers to sensor references.
 */
namespace Keyence.AS.GTMonitor.Model.Data
{
    public enum DataValueType
    {
        Invalid,

        Text,

        Numeric,

        Defined,

        SensorValue,

        SensorTarget
    }
}
