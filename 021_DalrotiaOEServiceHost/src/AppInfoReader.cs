/*
 * Reads the uninstall entries below one registry key, in one hive and one registry view, into a
 * dictionary of AppInfo records. ReadAppInfos lists the sub-keys and reads DisplayName,
 * InstallLocation and DisplayVersion from each one. It keeps only entries that have a display
 * name, and every record gets the install scope fixed at construction.
 */
using System.Collections.Generic;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using Microsoft.Win32;
using RegistryView = Dalrotia.OE.WinCore.Interface.RegistryView;

namespace Dalrotia.OE.ServiceHost
{
    public class AppInfoReader : IAppInfoReader
    {
        private readonly RegistryHive registryHive;
        private readonly string uninstallRegistryPath;
        private readonly RegistryView registryView;
        private readonly AppInstallScope appInstallScope;

        public AppInfoReader(RegistryHive registryHive, string uninstallRegistryPath, RegistryView registryView)
        {
            this.registryHive = registryHive;
            this.uninstallRegistryPath = uninstallRegistryPath;
            this.registryView = registryView;

            // LocalMachine means per-machine installs; any other hive, such as Users, is treated
            // as per-user.
            this.appInstallScope = registryHive == RegistryHive.LocalMachine ? AppInstallScope.PerMachine : AppInstallScope.PerUser;
        }

        public Dictionary<string, AppInfo> ReadAppInfos()
        {
            var registryAccess = new RegistryAccess() { RegistryHive = this.registryHive };

            List<string> subKeyPaths = registryAccess.GetSubKeyPaths(this.uninstallRegistryPath, this.registryView);

            // A null sub-key list is passed up as null rather than as an empty dictionary, so
            // callers can tell it apart from a key with no entries.
            if (subKeyPaths == null)
            {
                return null;
            }

            var appInfos = new Dictionary<string, AppInfo>();

            foreach (string subKeyPath in subKeyPaths)
            {
                string displayName = registryAccess.GetValue(subKeyPath, "DisplayName", this.registryView);
                string installLocation = registryAccess.GetValue(subKeyPath, "InstallLocation", this.registryView);
                string displayVersion = registryAccess.GetValue(subKeyPath, "DisplayVersion", this.registryView);
                // The key joins the hive's enum name and the sub-key path with a backslash: hive
                // LocalMachine and path P give "LocalMachine\P".
                string key = this.registryHive + @"\" + subKeyPath;

                var appInfo = new AppInfo
                {
                    DisplayName = displayName,
                    InstallLocation = installLocation,
                    DisplayVersion = displayVersion,
                    AppInstallScope = this.appInstallScope
                };

                if (this.IsValid(appInfo))
                {
                    appInfos.Add(key, appInfo);
                }
            }

            return appInfos;
        }

        /// <summary>
        /// Entries whose DisplayName is null or empty are dropped.
        /// </summary>
        private bool IsValid(AppInfo appInfo)
        {
            return !string.IsNullOrEmpty(appInfo.DisplayName);
        }
    }
}
