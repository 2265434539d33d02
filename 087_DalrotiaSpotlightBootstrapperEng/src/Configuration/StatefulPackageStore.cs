/*
 * Indexes a set of packages with their detected install states by package, and sorts them once, at
 * construction, into lists for installed, not installed, uninstallable, to install, to repair and
 * extensions to side-load. The lists are snapshots, so later changes to a package's state do not
 * show in them. Only the private application filters are re-run each time they are read.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Dalrotia.Common.Guards;
using Dalrotia.Spotlight.Bootstrapper.Engine.Detection;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Configuration
{
    public class StatefulPackageStore
    {
        /// <summary>
        /// Keyed by each item's Package, so lookups by PackageInfo go straight to its
        /// StatefulPackage.
        /// </summary>
        private readonly MutableStatefulPackageCollection _packages;

        public StatefulPackageStore(IEnumerable<StatefulPackage> packages)
        {
            packages = Guard.NotNull(packages, nameof(packages));

            // Building the collection throws ArgumentException if two items share the same
            // Package, because KeyedCollection rejects duplicate keys.
            _packages = new MutableStatefulPackageCollection(packages);

            AllInstalled = _packages.Where(package => package.State.IsInstalled)
                .Select(package => package.Package).ToList();
            // An installed package counts as uninstallable only if its state has a non-empty
            // uninstall string, it is an ApplicationPackageInfo, and it has UninstallInfo.
            UninstallableApplications = _packages.Where(package => package.State.IsInstalled &&
                                                                   !string.IsNullOrEmpty(package.State
                                                                       .UninstallString)).Select(package => package.Package)
                .OfType<ApplicationPackageInfo>().Where(p => p.UninstallInfo != null).ToList();
            AllNotInstalled = _packages.Where(package => !package.State.IsInstalled).Select(package => package.Package)
                .ToList();
            ExtensionsToSideLoad = AllNotInstalled.OfType<ExtensionPackageInfo>().ToList();
            // Adds applications that are not installed to installed ones marked
            // DeployAction.Reinstall, and keeps those with InstallInfo. The two sources never
            // overlap, so no package is listed twice; an installed application marked Reinstall
            // but lacking InstallInfo is dropped.
            ApplicationsToInstall = NotInstalledApplications.Concat(ReinstallableApplications)
                .Select(package => package.Package).OfType<ApplicationPackageInfo>().Where(package => package.InstallInfo != null).ToList();
            // Uses the same rule as the install list, but the installed half is system components
            // rather than Reinstall applications.
            ApplicationsToRepair = NotInstalledApplications.Concat(RepairableApplications).Select(package => package.Package)
                .OfType<ApplicationPackageInfo>().Where(package => package.InstallInfo != null).ToList();
        }

        /// <summary>
        /// Throws KeyNotFoundException for a package that was not in the constructor's input;
        /// GetState behaves the same.
        /// </summary>
        public StatefulPackage this[PackageInfo package] => _packages[package];
        public List<PackageInfo> AllInstalled { get; }
        public List<ApplicationPackageInfo> UninstallableApplications { get; }
        public List<ApplicationPackageInfo> ApplicationsToInstall { get; }
        public List<ApplicationPackageInfo> ApplicationsToRepair { get; }
        public List<PackageInfo> AllNotInstalled { get; }
        public List<ExtensionPackageInfo> ExtensionsToSideLoad { get; }

        private IEnumerable<StatefulPackage> NotInstalledApplications =>
            _packages.Where(package => !package.State.IsInstalled && package.Package is ApplicationPackageInfo);

        private IEnumerable<StatefulPackage> ReinstallableApplications => _packages.Where(package =>
            package.State.IsInstalled && package.Package is ApplicationPackageInfo applicationInfo &&
            applicationInfo.WhenInstalled == DeployAction.Reinstall);

        private IEnumerable<StatefulPackage> RepairableApplications => _packages.Where(package =>
            package.State.IsInstalled && package.Package is ApplicationPackageInfo applicationInfo &&
            applicationInfo.IsSystemComponent);

        public PackageState GetState(PackageInfo package) => _packages[package].State;

        /// <summary>
        /// Uses the package itself as the key, so duplicates are rejected and lookup works by key.
        /// </summary>
        private class MutableStatefulPackageCollection : KeyedCollection<PackageInfo, StatefulPackage>
        {
            public MutableStatefulPackageCollection(IEnumerable<StatefulPackage> packages)
            {
                foreach (var package in packages)
                {
                    Add(package);
                }
            }

            protected override PackageInfo GetKeyForItem(StatefulPackage item)
            {
                return item.Package;
            }
        }
    }
}
