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
        Cookie = 5,
        DATABASE = 7,
        Database = 8,
        ET_ENTRY = 9,
        ET_FILE = 10,
        ET_REGISTRY = 11,
        EmptyFileFinder = 12,
        ExclusionForAll = 13,
        File8Dot3 = 14,
        FileFolder = 15,
        Filesystem = 18,
        Folder = 19,
        Host = 20,
        Junk = 21,
        LargeFileFinder = 22,
        OptimizeBoot = 23,
        PATH = 24,
        REGISTRY = 25,
        Recycle = 26,
        Registry = 27,
        RegistryKey = 28,
        Software = 30,
        Startup = 31,
        Support = 32,
        SystemCleanFileSystem = 33,
        // used by the host services (095), declared nowhere
        BootOptimizer
    }
}
