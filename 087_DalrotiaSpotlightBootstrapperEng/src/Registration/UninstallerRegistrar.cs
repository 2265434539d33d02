/*
 * Writes and removes Windows uninstall entries under HKEY_LOCAL_MACHINE\SOFTWARE, and sets a
 * machine-wide UseGlobalUninstaller value under the Dalrotia\Security key. GetSoftwareRegistryPath
 * builds every key path. RegisterUninstaller and RemoveUninstallerRegistration derive the same
 * subkey name from DisplayName, so an entry written by one is found by the other. All registry
 * access goes through the injected IRegistry.
 */
using System;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.WindowsRegistry;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;
using IfAlreadyExported = DryIocAttributes.IfAlreadyExported;
using Guard = Dalrotia.Common.Guards.Guard;
using RegistryView = Dalrotia.Spotlight.Bootstrapper.Engine.WindowsRegistry.RegistryView;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Registration
{
    [ExportEx(typeof(IUninstallerRegistrar), IfAlreadyExported.AppendNotKeyed)]
    public class UninstallerRegistrar : IUninstallerRegistrar
    {
        private const string UseGlobalUninstallerFlag = "UseGlobalUninstaller";

        private readonly IRegistry _registry;
        private readonly ILogger _logger;

        public UninstallerRegistrar(IRegistry registry, ILogger<UninstallerRegistrar> logger)
        {
            _registry = registry;
            _logger = logger;
        }

        /// <summary>
        /// Ends with a backslash so a subkey name can be appended directly.
        /// </summary>
        private string RegistryUninstallPath { get { return GetSoftwareRegistryPath(@"Microsoft\Windows\CurrentVersion\Uninstall\"); } }

        public void SetGlobalUninstallerFlag()
        {
            var registryPath = GetSoftwareRegistryPath(@"Dalrotia\Security");
            // Stores the integer 1 rather than a string.
            _registry.Write(registryPath, UseGlobalUninstallerFlag, 1, RegistryView.Default);
            _logger.Info("UseGlobalUninstaller registry flag is set");
        }

        public void RegisterUninstaller(UninstallerRegistrationInfo uninstallerRegistrationInfo)
        {
            Guard.NotNull(uninstallerRegistrationInfo, "uninstallerRegistrationInfo");
            Guard.NotNull(uninstallerRegistrationInfo.DisplayName, "DisplayName");

            // For example, DisplayName "Spotlight Agent" gives
            // ...\CurrentVersion\Uninstall\SpotlightAgentUninstaller.
            var registryKeyPath = RegistryUninstallPath + GetUninstallerName(uninstallerRegistrationInfo);
            // Each public property of the runtime type becomes a registry value named after the
            // property, so adding a property adds a value.
            foreach (var property in uninstallerRegistrationInfo.GetType().GetProperties())
            {
                var name = property.Name;
                var value = property.GetValue(uninstallerRegistrationInfo, null);
                var stringValue = value as string;
                if (stringValue != null)
                {
                    _registry.Write(registryKeyPath, name, stringValue, RegistryView.Default);
                }
                else
                {
                    // A null property value, or any type other than string or int, ends in
                    // NotSupportedException. Values already written to the key in earlier
                    // iterations stay there.
                    var intValue = value as int?;
                    if (intValue != null)
                        _registry.Write(registryKeyPath, name, intValue.Value, RegistryView.Default);
                    else
                        throw new NotSupportedException();
                }
            }
            _logger.Info("Uninstaller for " + uninstallerRegistrationInfo.DisplayName + " has been registered");
        }

        public void RemoveUninstallerRegistration(UninstallerRegistrationInfo uninstallerRegistrationInfo)
        {
            Guard.NotNull(uninstallerRegistrationInfo, "uninstallerRegistrationInfo");
            Guard.NotNull(uninstallerRegistrationInfo.DisplayName, "DisplayName");

            // Deletes the subkey with the name RegisterUninstaller used, so DisplayName must match
            // the one used at registration.
            _registry.DeleteKey(RegistryUninstallPath, GetUninstallerName(uninstallerRegistrationInfo));
        }

        public string GetSoftwareRegistryPath(string relativePath)
        {
            const string conputerPrefix = @"HKEY_LOCAL_MACHINE\SOFTWARE\";
            // Leading backslashes are trimmed so the separator is not doubled: "\Dalrotia\Security"
            // gives HKEY_LOCAL_MACHINE\SOFTWARE\Dalrotia\Security.
            return conputerPrefix + relativePath.TrimStart(new[] { '\\' });
        }

        private static string GetUninstallerName(UninstallerRegistrationInfo uninstallerRegistrationInfo)
        {
            return RemoveWhitespaces(uninstallerRegistrationInfo.DisplayName) + "Uninstaller";
        }

        private static string RemoveWhitespaces(string str)
        {
            // A null separator array splits on whitespace, and RemoveEmptyEntries drops the gaps
            // from repeated spaces, so "My  App X" becomes "MyAppX".
            return string.Join(string.Empty, str.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
