/*
 * Declares a store, loaded and unloaded explicitly, that says per product id and feature name
 * whether a feature is enabled, disabled or hidden.
 */
namespace Dalrotia.PrivacyPal.Core.BackendInterfaces
{
    public enum LicenseFeatureStoreEntry
    {
        Enabled = 0,
        Disabled = 1,
        Hidden = 2
    };

    public interface ILicenseFeatureStoreBackend
    {
        void Load();
        void Unload();

        LicenseFeatureStoreEntry GetEntry(int productId, string featureName);
    }
}
