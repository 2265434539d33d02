namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Explicit numbers keep stored values stable. Do not renumber existing entries.
    /// </summary>
    public enum BootStoreLocation
    {
        Found     = 0,
        Optimized = 1
    }
}
