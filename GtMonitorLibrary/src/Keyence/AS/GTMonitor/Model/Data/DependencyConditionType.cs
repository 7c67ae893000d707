/*
 * Tells GetEnabled whether a dependency item's stored text must equal its condition or differ from
 * it.
 */
namespace Keyence.AS.GTMonitor.Model.Data
{
    public enum DependencyConditionType
    {
        IsEquals,
        
        IsNotEquals
    }
}
