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
        LicenseFeatureStoreEntryAllow,
        LicenseFeatureStoreEntryDeny,
        LicenseFeatureStoreEntryUndecided
    }
}
