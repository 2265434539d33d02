/*
 * Fills a passed LicenseStoreBackendData by reference with license or user fields, and returns an
 * int result.
 */
namespace Dalrotia.SystemSpeedup.Core.Host.Interfaces
{
    public interface ILicenseProviderBackend
    {
        int GetLicenseData(ref LicenseStoreBackendData licenseData);
        int GetUserData(ref LicenseStoreBackendData licenseData);
    }
}
