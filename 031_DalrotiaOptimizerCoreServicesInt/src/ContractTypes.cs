// Types the service contracts use and no file declared (written from their callers).
namespace Dalrotia.Optimizer.Core.Services.Interface
{
    /// <summary>Cleaner identities, one name each (scanner, backend and service registrations are keyed by it);
    /// Host is the application id the native library knows the Optimizer by (4).</summary>
    public enum CleanerName
    {
        Junk = 0, Registry = 1, Privacy = 2, Defrag = 3, Host = 4, Recycle = 5, FileSystem = 6, Internet = 7,
        Cleaner = 8, CleanerBoot = 9, CleanerCommon = 10, CleanerDatabase = 11, FilesAndCaches = 12, web_cheap = 14
    }
}

// Namespaces the contract files import; their types were never part of the first commit.
namespace Dalrotia.Optimizer.Common.Library { }
namespace Dalrotia.Optimizer.Core.Infrastructure.InterProcessCommunication { }

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    /// <summary>First line of the startup guard's watch file: the popup adds (ADD) or only remembers (IGNORE) the entries.</summary>
    public enum WatchFileCommands { ADD, IGNORE, Undefined = ADD, IgnoreEntries = IGNORE }

    /// <summary>One watch file line: "name TAB path TAB shown".</summary>
    public class BootWatchItem
    {
        public string Name;
        public string Path;
        public int Shown;

        public override string ToString() => string.Format("{0}\t{1}\t{2}", Name, Path, Shown);

        public static BootWatchItem FromString(string str)
        {
            var sp = str.Split('\t');
            return sp.Length < 3 || !int.TryParse(sp[2], out var shown) ? null : new BootWatchItem { Name = sp[0], Path = sp[1], Shown = shown };
        }

        public override bool Equals(object obj) => obj is BootWatchItem b && Name == b.Name && Path == b.Path;

        public override int GetHashCode() => (Name ?? "").GetHashCode() ^ (Path ?? "").GetHashCode();
    }
}
