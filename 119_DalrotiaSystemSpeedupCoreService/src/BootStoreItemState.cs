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
        Removed  = 4,
        // used by the host services (095), declared nowhere
        Auto,
        Default = 8,
        NOT_OPTIMIZED,
        None,
        OPTIMIZED,
        Optimized,
        ReOptimized,
        RecommendedDisabled,
        Unavailable,
        undefined,
        waiting,
        DELAYED = Delayed,
        ENABLED = Enabled,
        removed = Removed,
        // the startup change helper's names for a disabled entry and one the optimizer removed
        DISABLED_BY_APP = Disabled,
        DISABLED_BY_OPTIMIZER = Removed
    }
}
