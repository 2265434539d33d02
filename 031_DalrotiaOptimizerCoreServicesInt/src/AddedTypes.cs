// Added: types the service contracts use and no file declared (written from their callers).
namespace Dalrotia.Optimizer.Core.Services.Interface
{
    /// <summary>Cleaner identities; Host is the application id the native library knows the Optimizer by (4).</summary>
    public enum CleanerName
    {
        Junk = 0, Registry = 1, Privacy = 2, Defrag = 3, Host = 4, Recycle = 5, FileSystem = 6, Internet = 7,
        Cleaner = 8, CleanerBoot = 9, CleanerCommon = 10, CleanerDatabase = 11, FilesAndCaches = 12, SBR = 13, web_cheap = 14,
        JUNK = Junk, RecycleBin = Recycle, RegistryCleaner = Registry
    }
}

// Namespaces the contract files import; their types were never part of the first commit.
namespace Dalrotia.Optimizer.Common.Library { }
namespace Dalrotia.Optimizer.Core.Infrastructure.InterProcessCommunication { }
