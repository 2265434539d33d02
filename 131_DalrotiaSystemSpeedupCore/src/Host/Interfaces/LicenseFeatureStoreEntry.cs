namespace Dalrotia.SystemSpeedup.Core.Host.Interfaces
{
    /// <summary>
    /// Three feature states; Enabled is the default, value zero.
    /// </summary>
    public enum LicenseFeatureStoreEntry
    {
        Enabled,
        Disabled,
        Hidden
    }
}
