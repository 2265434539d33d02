/*
 * Persists LicenseStoreBackendData: Save reports success, and Load fills the passed instance by
 * reference.
 */
namespace Dalrotia.SystemSpeedup.Core.Host.Interfaces
{
    public interface ILicenseStoreBackend
    {
        bool Save(LicenseStoreBackendData licenseData);
        bool Load(ref LicenseStoreBackendData licenseData);
    }
}
