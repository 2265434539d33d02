/*
 * Skips the webview2 package when SHA-2 support is unavailable, asking the injected provider on
 * every ShouldSkip call. The package info argument is not used.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using DryIoc;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageFilters
{
    [ExportEx(typeof(IPackageFilter))]
    public class WebView2PackageFilter : IPackageFilter
    {
        private readonly ISha2AvailabilityProvider _sha2AvailabilityProvider;

        public WebView2PackageFilter(ISha2AvailabilityProvider sha2AvailabilityProvider)
        {
            _sha2AvailabilityProvider = sha2AvailabilityProvider;
        }

        public string PackageId => "webview2";

        public bool ShouldSkip(PackageInfo packageInfo)
        {
            return !_sha2AvailabilityProvider.IsAvailable();
        }
    }
}
