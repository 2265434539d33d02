/*
 * Persists license data; Load fills a ref argument and reports success as bool.
 */
namespace Dalrotia.Optimizer.Core.Host.Interfaces
{
    public interface ILicenseStoreBackend
    {
        bool Save(LicenseStoreBackendData licenseData);
        bool Load(ref LicenseStoreBackendData licenseData);
    }
}
