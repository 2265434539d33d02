/*
 * A named registry key: Create adds it and reports success, and Remove deletes it without
 * returning a result.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.FallbackUpdater
{
    internal interface IUninstallRegistryKey
    {
        string Name { get; }

        void Remove();

        bool Create();
    }
}
