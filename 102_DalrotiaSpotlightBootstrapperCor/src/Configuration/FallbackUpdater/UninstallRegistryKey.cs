/*
 * Creates and removes the Fallback Updater's entry under the machine-wide Windows Uninstall
 * registry key through IRegistry. The key name defaults to
 * ProductDefinitions.FallbackUpdaterUninstallKeyName and also serves as the display name. The
 * uninstall command points at the service executable path from IWindowsService.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.WindowsRegistry;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.FallbackUpdater
{
    [ExportEx(typeof(IUninstallRegistryKey))]
    internal class UninstallRegistryKey : IUninstallRegistryKey
    {
        private const string UninstallRootKey = @"HKEY_LOCAL_MACHINE\" +
                                                @"SOFTWARE\" +
                                                @"Microsoft\" +
                                                @"Windows\" +
                                                @"CurrentVersion\" +
                                                @"Uninstall";

        private readonly IRegistry _registry;
        private readonly IWindowsService _windowsService;

        public UninstallRegistryKey(IRegistry registry, IWindowsService windowsService) : this(ProductDefinitions.FallbackUpdaterUninstallKeyName, registry, windowsService)
        {
        }

        /// <summary>
        /// Lets a caller choose the key name instead of the product default.
        /// </summary>
        internal UninstallRegistryKey(string uninstallKeyName, IRegistry registry, IWindowsService windowsService)
        {
            Name = uninstallKeyName;
            _registry = registry;
            _windowsService = windowsService;
        }

        public string Name { get; }

        public void Remove()
        {
            // Deletes the subkey Name under the Uninstall root.
            _registry.DeleteKey(UninstallRootKey, Name);
        }

        public bool Create()
        {
            var uninstallKeyPath = @"HKEY_LOCAL_MACHINE\" +
                                   @"SOFTWARE\" +
                                   @"Microsoft\" +
                                   @"Windows\" +
                                   @"CurrentVersion\" +
                                   @"Uninstall\" +
                                   Name;

            // The three writes short-circuit, so the first failure skips the rest and returns
            // false. SystemComponent = 1 hides the entry from the installed programs list. The
            // uninstall command quotes the executable path and appends
            // Action=RemoveFallbackUpdater.
            return _registry.Write(uninstallKeyPath, "DisplayName", Name, RegistryView.Default) &&
                   _registry.Write(uninstallKeyPath, "SystemComponent", 1, RegistryView.Default) &&
                           _registry.Write(uninstallKeyPath, "UninstallString", "\"" + _windowsService.ExecutablePath + "\" Action=RemoveFallbackUpdater", RegistryView.Default);
        }
    }
}
