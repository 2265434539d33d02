namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Explicit numbers keep stored values stable. Do not renumber existing entries.
    /// </summary>
    public enum BootStoreItemState
    {
        Enabled  = 0,
        Disabled = 1,
        Delayed  = 2,
        Manual   = 3,
        Removed  = 4
    }
}
