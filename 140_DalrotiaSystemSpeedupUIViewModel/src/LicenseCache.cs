/*
 * Holds the license from the injected license service so repeated reads call the service once,
 * until Reset clears it; feature lookups are passed straight through and not cached.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class LicenseCache
    {
        private readonly object _lock = new object();
        private LicenseResponse _currentLicense;

        [Dependency]
        public ILicenseServiceClient LicenseService { get; set; }

        public void Reset()
        {
            lock (_lock)
            {
                _currentLicense = null;
            }
        }

        public LicenseResponse GetLicense()
        {
            // The check and the fetch share the lock with Reset, so concurrent callers trigger one
            // service call and receive the same object.
            lock (_lock)
            {
                if (_currentLicense == null)
                {
                    // If the service returns null, nothing is kept and the next call asks again.
                    _currentLicense = LicenseService.GetLicense();
                }

                return _currentLicense;
            }
        }

        public LicenseFeatureResponse GetFeature(LicenseFeatureArgs args)
        {
            return LicenseService.GetFeature(args);
        }
    }
}
