/*
 * Loads and unloads a feature store and looks up entries by product id and feature name.
 */
namespace Dalrotia.Optimizer.Core.Host.Interfaces
{
    public interface ILicenseFeatureStoreBackend
    {
        void Load();
        void Unload();
        LicenseFeatureStoreEntry GetEntry(int productId, string featureName);
    }
}
