/*
 * Caches the license reply. The first GetLicense call fetches it from the license service, and
 * later calls return that same object until Reset clears it. One lock guards both methods, so
 * concurrent readers cause a single fetch.
 */
namespace Dalrotia.PrivacyPal.UI.ViewModels
{
    using Dalrotia.PrivacyPal.Core.Contracts;
    using Microsoft.Practices.Unity;

    public class LicenseCache
    {
        private readonly object _lock = new object();

        [Dependency]
        public ILicenseServiceClient LicenseService { get; set; }

        private LicenseResponse _currentLicense;

        public void Reset()
        {
            lock (_lock)
            {
                this._currentLicense = null;
            }
        }
        public LicenseResponse GetLicense()
        {
            lock (_lock)
            {
                // A null reply is not kept, so the next call asks the service again.
                if (_currentLicense == null)
                    _currentLicense = LicenseService.GetLicense();
                return _currentLicense;
            }
        }

        public LicenseFeatureResponse GetFeature(LicenseFeatureArgs args)
        {
            // Feature queries bypass the cache and go to the service on every call.
            return LicenseService.GetFeature(args);
        }
    }
}
