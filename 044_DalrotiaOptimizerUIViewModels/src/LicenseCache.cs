/*
 * Keeps one license response from the injected license service, shared by all callers until Reset
 * clears it, while feature lookups always go straight to the service.
 */
using Dalrotia.Optimizer.Core.Services.Interface;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    public class LicenseCache
    {
        /// <summary>
        /// Unity sets this by property injection, and it must be set before GetLicense or
        /// GetFeature runs.
        /// </summary>
        [Dependency]
        public ILicenseServiceClient LicenseService { get; set; }
        private readonly object _lock = new object();
        private LicenseResponse _currentLicense;

        public void Reset()
        {
            lock (_lock)
            {
                _currentLicense = null;
            }
        }

        public LicenseResponse GetLicense()
        {
            lock (_lock)
            {
                // A null reply from the service is not kept, so the next call asks the service
                // again.
                if (_currentLicense == null)
                {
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
