/*
 * Skips the spotlight package whenever the injected detector's IsSpotlightUiOpen returns false.
 * SpotlightUiDetector returns false when its named mutex already existed, and true when this call
 * created it.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using DryIoc;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageFilters
{
    [ExportEx(typeof(IPackageFilter))]
    public class SpotlightPackageFilter : IPackageFilter
    {
        private readonly ISpotlightUiDetector _spotlightAvailabilityProvider;

        public SpotlightPackageFilter(ISpotlightUiDetector spotlightAvailabilityProvider)
        {
            _spotlightAvailabilityProvider = spotlightAvailabilityProvider;
        }

        public string PackageId => "spotlight";

        public bool ShouldSkip(PackageInfo packageInfo)
        {
            return !_spotlightAvailabilityProvider.IsSpotlightUiOpen();
        }
    }
}
