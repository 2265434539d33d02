namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Explicit numbers keep stored values stable. Do not renumber existing entries.
    /// </summary>
    public enum BootStoreItemKind
    {
        AutorunAll          = 0,
        AutorunCurrent      = 1,

        StartupAll          = 2,
        StartupCurrent      = 3,

        Service             = 4,
        Scheduler           = 5
    }
}
