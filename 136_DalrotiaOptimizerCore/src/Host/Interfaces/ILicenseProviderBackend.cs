/*
 * Fills a caller-supplied license data object passed by ref, returning int codes.
 */
namespace Dalrotia.Optimizer.Core.Host.Interfaces
{
    public interface ILicenseProviderBackend
    {
        int GetLicenseData(ref LicenseStoreBackendData licenseData);
        int GetUserData(ref LicenseStoreBackendData licenseData);
    }
}
