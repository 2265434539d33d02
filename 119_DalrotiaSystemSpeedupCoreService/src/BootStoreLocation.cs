namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Explicit numbers keep stored values stable. Do not renumber existing entries.
    /// </summary>
    public enum BootStoreLocation
    {
        Found     = 0,
        Optimized = 1,
        // the other names the code gives the two locations: the startup entries as found by the last scan
        // (the scan's, the results', the cleaner's, the watch's known entries, the snapshot's defaults, the worker's export)
        Cache = Found,
        Cleaner = Found,
        Clear = Found,
        DefaultStore = Found,
        Delete = Found,
        LocalDevice = Found,
        Lower = Found,
        Main = Found,
        Proactive = Found,
        Unoptimized = Found,
        // and the entries as optimized (the apply's storage, the restore's current store, the starter's delayed entries)
        HKLM = Optimized,
        Original = Optimized,
        Storage = Optimized,
        Upper = Optimized,
        UserInterface = Optimized,
        current = Optimized,
        // the store's two locks
        Offline = Found,
        Online = Optimized
    }
}
