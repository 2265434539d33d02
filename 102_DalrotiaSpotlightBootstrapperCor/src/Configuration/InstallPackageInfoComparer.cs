/*
 * Supplies the base PackageInfoComparer with a fixed, ordered list of package ids by overriding
 * GetOrderedPackageIdList, and registers itself as an IInstallPackageInfoComparer export.
 */
using System.Collections.Generic;
using DryIocAttributes;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration
{
    /// <summary>
    /// AppendNotKeyed adds this export alongside any existing ones instead of replacing them.
    /// </summary>
    [ExportEx(typeof(IInstallPackageInfoComparer), IfAlreadyExported.AppendNotKeyed)]
    public class InstallPackageInfoComparer : PackageInfoComparer, IInstallPackageInfoComparer
    {
        protected override List<string> GetOrderedPackageIdList()
        {
            // A new list is built on every call, so a subclass can reorder the returned list in
            // place without changing the install order.
            var orderedPackageIds = new List<string>
            {
                "dotnet",
                "webview2",
                "spotlight",
                "fallbackupdater",
                "optimizer-host",
                "speedup",
                "vpn",
                "updater",
                "protectionsdk",
                "antivirus",
                "passwordmanager.chrome",
                "passwordmanager.edge",
                "safeshopping.chrome",
                "safeshopping.edge",
                "abs",
                "browser",
                "avirast",
                "quarantine-migration-tool",
                "migration-tool-settings"
            };

            return orderedPackageIds;
        }
    }
}
