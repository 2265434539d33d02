/*
 * Reads installed-app entries from one registry location. Each call enumerates the subkeys under
 * the configured path in the configured hive and view, and reads each one's display name, install
 * location and version. It returns the entries that have a display name, keyed by the path they
 * were read from. Hive, path, view, optional user SID and key suffix are fixed at construction, so
 * every ReadAppInfos call rereads the registry afresh.
 */
using System.Collections.Generic;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using Dalrotia.OE.WinCore;
using Microsoft.Win32;
using RegistryView = Dalrotia.OE.WinCore.Interface.RegistryView;

namespace Dalrotia.OE.ServiceHost
{
    public class AppInfoReader : IAppInfoReader
    {
        private readonly RegistryHive registryHive;
        private readonly string uninstallRegistryPath;
        private readonly RegistryView registryView;
        private readonly string userSid;
        private readonly string keySubpath;

        public AppInfoReader(RegistryHive registryHive, string uninstallRegistryPath, RegistryView registryView, string userSid = null, string keySubpath = null)
        {
            this.registryHive = registryHive;
            this.uninstallRegistryPath = uninstallRegistryPath;
            this.registryView = registryView;
            this.userSid = userSid;
            this.keySubpath = keySubpath;
        }

        public Dictionary<string, AppInfo> ReadAppInfos()
        {
            var registryAccess = new RegistryAccess { RegistryHive = registryHive };
            var subKeys = registryAccess.GetSubKeys(uninstallRegistryPath, registryView);
            var appInfos = new Dictionary<string, AppInfo>();

            foreach (var subKey in subKeys)
            {
                // The optional suffix is appended to each subkey. A null keySubpath concatenates
                // as an empty string, so the key is then just the subkey as returned.
                var fullSubKeyPath = subKey + keySubpath;

                // A null or empty userSid marks the entry as UserOrSystem; any other SID marks it
                // UserSpecific and is stored on the entry.
                var appInfo = new AppInfo
                {
                    DisplayName = registryAccess.GetValue(fullSubKeyPath, "DisplayName", registryView),
                    InstallLocation = registryAccess.GetValue(fullSubKeyPath, "InstallLocation", registryView),
                    DisplayVersion = registryAccess.GetValue(fullSubKeyPath, "DisplayVersion", registryView),
                    AppInstallScope = string.IsNullOrEmpty(userSid) ? AppInstallScope.UserOrSystem : AppInstallScope.UserSpecific,
                    UserSid = userSid
                };

                // Entries with a null or empty display name are dropped and never appear in the
                // result.
                if (IsValid(appInfo))
                {
                    appInfos.Add(fullSubKeyPath, appInfo);
                }
            }

            return appInfos;
        }

        private bool IsValid(AppInfo appInfo)
        {
            return !string.IsNullOrEmpty(appInfo.DisplayName);
        }
    }
}
