/*
 * Derives the uninstall order from the install order by reversing it, appending legacy ids, and
 * moving spotlight to the very end.
 */
using System.Collections.Generic;
using DryIocAttributes;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration
{
    [ExportEx(typeof(IUninstallPackageInfoComparer), IfAlreadyExported.AppendNotKeyed)]
    public sealed class UninstallPackageInfoComparer : InstallPackageInfoComparer, IUninstallPackageInfoComparer
    {
        private const string SpotlightPackageId = "spotlight";

        private readonly string[] _legacyPackageIds = {"homeguard", "connect"};

        protected override List<string> GetOrderedPackageIdList()
        {
            var orderedPackageIds = base.GetOrderedPackageIdList();

            // After reversing, "migration-tool-settings" comes first and "dotnet" last.
            orderedPackageIds.Reverse();

            // spotlight package should be last element
            orderedPackageIds.AddRange(_legacyPackageIds);
            // Remove drops only the first match, and the base list holds spotlight once, so it
            // ends up once, after "connect".
            orderedPackageIds.Remove(SpotlightPackageId);
            orderedPackageIds.Add(SpotlightPackageId);

            return orderedPackageIds;
        }
    }
}
