/*
 * Builds the PackageInfo lists used by the migration steps: the main Avirast package, the
 * migration tools, the enable-features and health-check tools, the protection SDK package and the
 * already installed legacy packages. Each entry comes from its creator, which is called with the
 * program's environment and the current run mode on every call. All entries except the protection
 * SDK and installed packages then pass through ShouldBeSkipped. Results are lists, so a skipped
 * package shows up as an empty collection rather than null.
 */
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageFilters;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageInfoCreators;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageProviders;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.Avirast.PackageInfoCreators
{
    [ExportEx(typeof(IAvirastMigrationPackagesProvider))]
    internal sealed class AvirastMigrationPackagesProvider : IAvirastMigrationPackagesProvider
    {
        private readonly IAvirastPackageInfoCreator _avirastPackageInfoCreator;
        private readonly IProtectionSdkPackageInfoCreator _protectionSdkPackageInfoCreator;
        private readonly IList<IMigrationToolPackageInfoCreator> _avirastMigrationToolPackageInfoCreators;
        private readonly IEnableFeaturesToolPackageInfoCreator _avirastEnableFeaturesToolPackageInfoCreator;
        private readonly IHealthCheckToolPackageInfoCreator _avirastHealthCheckToolPackageInfoCreator;
        private readonly IList<IPackageFilter> _packageFilters;
        private readonly IPackagesProvider _packagesProvider;
        private readonly IRunModeProvider _runModeProvider;
        private readonly IProgramOptions _programOptions;

        public AvirastMigrationPackagesProvider(
            IAvirastPackageInfoCreator avirastPackageInfoCreator,
            IProtectionSdkPackageInfoCreator protectionSdkPackageInfoCreator,
            IList<IMigrationToolPackageInfoCreator> avirastMigrationToolPackageInfoCreators,
            IEnableFeaturesToolPackageInfoCreator avirastEnableFeaturesToolPackageInfoCreator,
            IHealthCheckToolPackageInfoCreator avirastHealthCheckToolPackageInfoCreator,
            IList<IPackageFilter> packageFilters,
            IPackagesProvider packagesProvider,
            IRunModeProvider runModeProvider,
            IProgramOptions programOptions)
        {
            _avirastPackageInfoCreator = avirastPackageInfoCreator;
            _protectionSdkPackageInfoCreator = protectionSdkPackageInfoCreator;
            _avirastMigrationToolPackageInfoCreators = avirastMigrationToolPackageInfoCreators;
            _avirastEnableFeaturesToolPackageInfoCreator = avirastEnableFeaturesToolPackageInfoCreator;
            _avirastHealthCheckToolPackageInfoCreator = avirastHealthCheckToolPackageInfoCreator;
            _packageFilters = packageFilters;
            _packagesProvider = packagesProvider;
            _runModeProvider = runModeProvider;
            _programOptions = programOptions;
        }

        public ICollection<PackageInfo> GetPackagesToInstallAvirast()
        {
            // The list holds at most one entry: the created package, or nothing if a filter skips
            // it.
            return new List<PackageInfo> { _avirastPackageInfoCreator.Create(_programOptions.Environment, _runModeProvider.RunMode) }
                .Where(info => !ShouldBeSkipped(info))
                .ToList();
        }

        public ICollection<PackageInfo> GetMigrationTools()
        {
            // Builds one PackageInfo per registered creator, in list order. Each is filtered on
            // its own, so skipping one tool does not drop the others. An empty creator list yields
            // an empty collection.
            return _avirastMigrationToolPackageInfoCreators
                .Select(infoCreator => infoCreator.Create(_programOptions.Environment, _runModeProvider.RunMode))
                .Where(info => !ShouldBeSkipped(info))
                .ToList();
        }

        public ICollection<PackageInfo> GetEnableFeaturesTool()
        {
            return new List<PackageInfo> { _avirastEnableFeaturesToolPackageInfoCreator.Create(_programOptions.Environment, _runModeProvider.RunMode) }
                .Where(info => !ShouldBeSkipped(info))
                .ToList();
        }

        public ICollection<PackageInfo> GetHealthCheckTool()
        {
            return new List<PackageInfo> { _avirastHealthCheckToolPackageInfoCreator.Create(_programOptions.Environment, _runModeProvider.RunMode) }
                .Where(info => !ShouldBeSkipped(info))
                .ToList();
        }

        public ICollection<PackageInfo> GetProtectionSdkPackage()
        {
            // Not run through the package filters, so this list always holds exactly one entry,
            // whatever the filters say.
            return new List<PackageInfo> { _protectionSdkPackageInfoCreator.Create(_programOptions.Environment, _runModeProvider.RunMode) }.ToList();
        }

        public ICollection<PackageInfo> GetInstalledLegacyDalrotiaPackages()
        {
            // Passed straight through from the packages provider, with no creator and no
            // filtering.
            return _packagesProvider.GetInstalled();
        }

        private bool ShouldBeSkipped(PackageInfo packageInfo)
        {
            // A filter only has a say over packages with its own PackageId, and any one matching
            // filter that returns true from ShouldSkip removes the package. Example: with filters
            // for ids A and B and a package B, the package is dropped if B's filter says skip. If
            // no filter has id B, the package is always kept.
            return _packageFilters.Any(item => (item.PackageId == packageInfo.PackageId) && item.ShouldSkip(packageInfo));
        }
    }
}
