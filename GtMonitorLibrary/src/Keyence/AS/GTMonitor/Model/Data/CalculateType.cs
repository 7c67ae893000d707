/*
 * Calculation kinds. FreeFormat takes its target sensors from an expression, not from a stored
 * list.
 */
namespace Keyence.AS.GTMonitor.Model.Data
{
    public enum CalculateType
    {
        Maximum,

        Minimum,

        Flatness,

        Average,

        Thickness,

        Difference,

        FreeFormat
    }
}
