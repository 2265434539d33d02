/*
 * Filters out the "updater" package based on two feature flags and whether SHA-2 is available.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using DryIocAttributes;


namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageFilters
{
    [ExportEx(typeof(IPackageFilter))]
    public class SoftwareUpdaterPackageFilter : IPackageFilter
    {
        public SoftwareUpdaterPackageFilter(IFeature feature, ISha2AvailabilityProvider sha2AvailabilityProvider)
        {
            _feature = feature;
            _sha2AvailabilityProvider = sha2AvailabilityProvider;
        }

        public string PackageId => "updater";

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so the package is skipped when IntegratedOpswatSdk is
        /// on and OpswatMigration is off, or whenever SHA-2 is unavailable. For example, with SHA-2
        /// missing it is skipped whatever the flags say.
        /// </summary>
        public bool ShouldSkip(PackageInfo packageInfo) => _feature.IsEnabled("IntegratedOpswatSdk") 
                                                           && !_feature.IsEnabled("OpswatMigration") 
                                                           || !_sha2AvailabilityProvider.IsAvailable();

        private readonly IFeature _feature;
        private readonly ISha2AvailabilityProvider _sha2AvailabilityProvider;
    }
}
