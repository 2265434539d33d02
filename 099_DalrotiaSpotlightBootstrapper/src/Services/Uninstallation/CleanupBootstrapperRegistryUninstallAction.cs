/*
 * After a successful uninstall, deletes the bootstrapper's registry key under
 * HKEY_LOCAL_MACHINE\SOFTWARE; any other result leaves it in place.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine;
using Dalrotia.Spotlight.Bootstrapper.Engine.WindowsRegistry;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Services.Uninstallation
{
    [ExportEx(typeof(IPostUninstallAction))]
    public class CleanupBootstrapperRegistryUninstallAction : IPostUninstallAction
    {
        private readonly IRegistry _registry;

        public CleanupBootstrapperRegistryUninstallAction(IRegistry registry)
        {
            _registry = registry;
        }

        public void Execute(EngineOperationResult operationResult)
        {
            if (operationResult != EngineOperationResult.Success) return;

            const string key = @"Dalrotia\Bootstrapper";
            _registry.DeleteKey("HKEY_LOCAL_MACHINE\\SOFTWARE", key);
        }
    }
}
