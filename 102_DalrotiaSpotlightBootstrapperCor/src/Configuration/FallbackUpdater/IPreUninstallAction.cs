/*
 * One step run before uninstalling, and Invoke reports success as a bool.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.FallbackUpdater
{
    internal interface IPreUninstallAction
    {
        bool Invoke();
    }
}
