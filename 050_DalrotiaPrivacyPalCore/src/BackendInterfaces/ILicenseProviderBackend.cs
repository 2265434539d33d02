/*
 * Declares calls that fill a caller's license data record by reference, each returning an int
 * result.
 */
namespace Dalrotia.PrivacyPal.Core.BackendInterfaces
{
    public interface ILicenseProviderBackend
    {
        int GetLicenseData(ref LicenseStoreBackendData licenseData);

        int GetUserData(ref LicenseStoreBackendData licenseData);
    }
}
