/*
 * Declares saving and loading of license data, with a product enum for the free and pro editions.
 */
namespace Dalrotia.PrivacyPal.Core.BackendInterfaces
{
    public enum LicenseStoreBackendProduct
    {
        Free = 0,
        Pro = 1
    };

    public interface ILicenseStoreBackend
    {
        bool Save(LicenseStoreBackendData licenseData);

        bool Load(ref LicenseStoreBackendData licenseData);
    }
}
