namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Kind of entry held in an exclusion list.
    /// </summary>
    public enum ExclusionType
    {
        File,
        RegKey,
        CookieKeep,
        CookieRemove,
        Boot,
        // used by the code, declared nowhere
        DATABASE = 7,
        Database = 8,
        ET_ENTRY = 9,
        ET_FILE = 10,
        ET_REGISTRY = 11,
        ExclusionForAll = 13,
        File8Dot3 = 14,
        Folder = 19,
        Junk = 21,
        Recycle = 26,
        Software = 30,
        Startup = 31,
        // used by the host services (095), declared nowhere
        BootOptimizer = 34,
        // the names the settings page, the scanners and the finders give the user's lists: files and folders
        // (the finders' lists of excluded paths too), registry keys, cookies to keep, startup entries
        FileFolder = File,
        Filesystem = File,
        PATH = File,
        EmptyFileFinder = File,
        LargeFileFinder = File,
        SystemCleanFileSystem = File,
        Host = File,
        Support = File,
        Registry = RegKey,
        RegistryKey = RegKey,
        REGISTRY = RegKey,
        Cookie = CookieKeep,
        OptimizeBoot = Boot
    }
}
