/*
 * Loads and unloads a license feature store, and looks up one feature's entry by product id and
 * feature name.
 */
namespace Dalrotia.SystemSpeedup.Core.Host.Interfaces
{
    public interface ILicenseFeatureStoreBackend
    {
        void Load();
        void Unload();

        LicenseFeatureStoreEntry GetEntry(int productId, string featureName);
    }
}
