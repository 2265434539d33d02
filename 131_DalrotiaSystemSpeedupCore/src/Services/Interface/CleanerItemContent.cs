namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    // WARNING! Enum entries must be identical to enum CLEANER_ITEM_TYPE in cleaner_backend.h
    public enum CleanerItemContent
    {
        /// <summary>
        /// Values are positional, 0 through 3; inserting an entry shifts the native mapping.
        /// </summary>
        File,
        Registry,
        Database,
        Startup,
        // used by the code, declared nowhere
        Files = File,
        // used by the host services (095), declared nowhere: the same contents
        DbItem = Database,
        FileItem = File,
        RegistryItem = Registry,
        StartupItem = Startup,
        // used by the device optimization worker (123), declared nowhere
        DatabaseItem = Database
    }
}
