namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Explicit numbers keep stored values stable. Do not renumber existing entries.
    /// </summary>
    public enum BootStoreLocation
    {
        Found     = 0,
        Optimized = 1,
        // used by the host services (095), declared nowhere
        Cache,
        Cleaner,
        Clear,
        DefaultStore,
        Delete,
        LocalDevice,
        Main,
        Offline,
        Online,
        Original,
        Storage,
        Unoptimized,
        UserInterface,
        current,
        Lower,
        Upper,
        // used by the device optimization worker (123), declared nowhere
        Proactive,
        // used by the starter (109), declared nowhere
        HKLM
    }
}
