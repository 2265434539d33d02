namespace Dalrotia.Optimizer.Core.Host.Interfaces
{
    /// <summary>
    /// Per-feature result of a license lookup; Hidden differs from Disabled.
    /// </summary>
    public enum LicenseFeatureStoreEntry
    {
        Enabled,
        Disabled,
        Hidden,
        // Added: members the code uses.
        Alwayshide,
        Visible
    }
}
