namespace Dalrotia.SystemSpeedup.Core.Host.Interfaces
{
    /// <summary>
    /// Three feature states; Enabled is the default, value zero.
    /// </summary>
    public enum LicenseFeatureStoreEntry
    {
        Enabled,
        Disabled,
        Hidden,
        // used by the host services (095), declared nowhere
        FeatureAvailable,
        FeatureNotAvailable,
        FeatureNotTested,
        NotSupported,
        Supported,
        // the licence service reads the store's Supported/NotSupported entries under these names
        LicenseFeatureStoreEntryAllow = Supported,
        LicenseFeatureStoreEntryDeny = NotSupported,
        LicenseFeatureStoreEntryUndecided = FeatureNotTested
    }
}
