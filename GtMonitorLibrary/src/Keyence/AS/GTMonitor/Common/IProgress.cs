/*
 * Callback interface through which work reports values of type T; the in modifier makes it
 * contravariant.
 */
namespace Keyence.AS.GTMonitor.Common
{
    public interface IProgress<in T>
    {

        void Report(T reportValue);
    }
}
