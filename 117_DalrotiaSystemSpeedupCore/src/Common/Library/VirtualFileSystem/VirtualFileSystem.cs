// The virtual file system the host's file finders and file search (095) load and query, declared nowhere in
// SystemSpeedup; written from those callers over System.IO (026 holds the Optimizer's drive-wide NTFS/native one).
// Each search path is walked once into a table of names, parents, sizes, attributes and times; an item is addressed
// by its table id with the drive (search path) index in the high 32 bits.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.RegularExpressions;

namespace Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem
{
    public enum KnownFileTypes
    {
        Archive,
        Audio,
        Document,
        Graphics,
        Image,
        Other,
        Video,
        // The file search's two options beside the categories (140's SearchOption.Type, "SearchOptions"); not file categories.
        NameOrPath,
        Folder
    }

    public static class KnownFileTypeExtensions
    {
        private static readonly Dictionary<string, KnownFileTypes> Types = new Dictionary<string, KnownFileTypes>(StringComparer.OrdinalIgnoreCase);

        static KnownFileTypeExtensions()
        {
            void Add(KnownFileTypes type, string extensions) { foreach (var e in extensions.Split(' ')) Types["." + e] = type; }
            Add(KnownFileTypes.Archive, "zip rar 7z tar gz tgz bz2 xz cab arj lzh z");
            Add(KnownFileTypes.Audio, "mp3 wav wma aac flac ogg m4a mid midi aiff ape opus");
            Add(KnownFileTypes.Document, "doc docx xls xlsx ppt pptx pdf txt rtf odt ods odp csv xml htm html epub");
            Add(KnownFileTypes.Graphics, "jpg jpeg png gif bmp tif tiff psd svg ico raw cr2 nef webp heic");
            // Image has no extensions of its own (the UI gives it no icon or title): disk images (.iso ...) are Other.
            Add(KnownFileTypes.Video, "avi mp4 mkv mov wmv mpg mpeg flv m4v webm 3gp vob ts");
        }

        /// <summary>The file category of a file name by its extension; unknown extensions are Other.</summary>
        public static KnownFileTypes NameToType(this string name) =>
            Types.TryGetValue(System.IO.Path.GetExtension(name ?? ""), out var type) ? type : KnownFileTypes.Other;
    }

    /// <summary>One row of a loaded drive's table.</summary>
    public class TFSItem
    {
        public int Id;
        public int Parent; // -1 for the root
        public string Name;
        public long Size;
        public FileAttributes Attributes;
        public long Created, Modified, Accessed; // UTC ticks
        public List<int> SubItems;
    }

    public interface IFileSystemItemContainer
    {
        string Root { get; }
        List<TFSItem> Table { get; }
    }

    public interface IFSItem
    {
        int Id { get; }
        int Parent { get; }
        string Name { get; }
        /// <summary>The folder holding the item.</summary>
        string Path { get; }
        string FullName { get; }
        List<string> FullNameParts { get; }
        bool IsDirectory { get; }
        long Size { get; }
        long FullSize { get; }
        long RecursiveSize { get; }
        FileAttributes Attributes { get; }
        long Accessed { get; }
        long Modified { get; }
        long Created { get; }
        /// <summary>The item on disk, or null once it is gone.</summary>
        FileSystemInfo WinApi { get; }
        IEnumerable<IFSItem> SubItems { get; }
        List<IFSItem> SubFolders { get; }
        List<IFSItem> Files { get; }
        List<IFSItem> RecursiveSubItems { get; }
    }

    public class FSItem : IFSItem
    {
        private readonly TFSItem _self;
        private readonly IFileSystemItemContainer _fs;

        public FSItem(TFSItem item, IFileSystemItemContainer fs)
        {
            _self = item;
            _fs = fs;
        }

        public int Id => _self.Id;
        public int Parent => _self.Parent;
        public string Name => _self.Name;
        public bool IsDirectory => (_self.Attributes & FileAttributes.Directory) != 0;
        public long Size => _self.Size;
        public FileAttributes Attributes => _self.Attributes;
        public long Accessed => _self.Accessed;
        public long Modified => _self.Modified;
        public long Created => _self.Created;
        public string FullName => _self.Parent < 0 ? _fs.Root : System.IO.Path.Combine(Path, Name);
        public string Path => _self.Parent < 0 ? System.IO.Path.GetDirectoryName(_fs.Root) : new FSItem(_fs.Table[_self.Parent], _fs).FullName;
        public List<string> FullNameParts => FullName.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        public long RecursiveSize => IsDirectory ? RecursiveSubItems.Sum(i => i.Size) : Size;

        /// <summary>The size on disk now: a folder's files summed over its tree.</summary>
        public long FullSize
        {
            get
            {
                switch (WinApi)
                {
                    case FileInfo file: return file.Length;
                    case DirectoryInfo dir:
                        try { return dir.EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length); }
                        catch (Exception) { return 0; }
                    default: return 0;
                }
            }
        }

        public FileSystemInfo WinApi
        {
            get
            {
                var name = FullName;
                if (IsDirectory)
                    return Directory.Exists(name) ? new DirectoryInfo(name) : null;
                return File.Exists(name) ? new FileInfo(name) : null;
            }
        }

        public IEnumerable<IFSItem> SubItems => (_self.SubItems ?? new List<int>()).Select(i => (IFSItem)new FSItem(_fs.Table[i], _fs));
        public List<IFSItem> SubFolders => SubItems.Where(i => i.IsDirectory).ToList();
        public List<IFSItem> Files => SubItems.Where(i => !i.IsDirectory).ToList();

        public List<IFSItem> RecursiveSubItems
        {
            get
            {
                var list = SubItems.ToList();
                list.AddRange(SubFolders.SelectMany(f => f.RecursiveSubItems));
                return list;
            }
        }
    }

    public interface IFileSystemItemFactory
    {
        IFSItem Create(TFSItem item, IFileSystemItemContainer fs);
    }

    public class FileSystemItemFactory : IFileSystemItemFactory
    {
        public IFSItem Create(TFSItem item, IFileSystemItemContainer fs) => new FSItem(item, fs);
    }

    public interface IFileSystemLoader
    {
        /// <summary>Walks the tree under <paramref name="root"/> into a table; root is row 0.</summary>
        List<TFSItem> Load(string root, Action<double> onProgress);
        void Cancel();
    }

    public interface IFileSystemLoaderFactory
    {
        IFileSystemLoader Create(string root);
        /// <summary>Stops every loader this factory handed out.</summary>
        void Cancel();
    }

    public class FileSystemLoaderFactory : IFileSystemLoaderFactory
    {
        private readonly List<IFileSystemLoader> _loaders = new List<IFileSystemLoader>();

        public IFileSystemLoader Create(string root)
        {
            var loader = new FileSystemGeneric();
            lock (_loaders) _loaders.Add(loader);
            return loader;
        }

        public void Cancel()
        {
            lock (_loaders)
            {
                _loaders.ForEach(l => l.Cancel());
                _loaders.Clear();
            }
        }
    }

    /// <summary>Walks folders with a stack; a folder that cannot be listed shows as empty; links are not followed.</summary>
    public class FileSystemGeneric : IFileSystemLoader
    {
        private volatile bool _cancelled;

        public void Cancel() => _cancelled = true;

        public List<TFSItem> Load(string root, Action<double> onProgress)
        {
            var table = new List<TFSItem>();
            var stack = new Stack<(FileSystemInfo info, int parent)>();
            stack.Push((new DirectoryInfo(root), -1));
            int topLevel = 0, topLevelDone = 0;
            while (stack.Count > 0 && !_cancelled)
            {
                var (info, parent) = stack.Pop();
                var item = new TFSItem
                {
                    Id = table.Count, Parent = parent, Name = parent < 0 ? root : info.Name, Attributes = info.Attributes,
                    Created = info.CreationTimeUtc.Ticks, Modified = info.LastWriteTimeUtc.Ticks, Accessed = info.LastAccessTimeUtc.Ticks
                };
                table.Add(item);
                if (parent >= 0)
                    (table[parent].SubItems ?? (table[parent].SubItems = new List<int>())).Add(item.Id);
                if (parent == 0 && topLevel > 0)
                    onProgress?.Invoke(Math.Min(100, ++topLevelDone * 100.0 / topLevel));
                if (info is FileInfo file)
                {
                    item.Size = file.Length;
                    continue;
                }
                if (parent >= 0 && (info.Attributes & FileAttributes.ReparsePoint) != 0)
                    continue;
                try
                {
                    var children = ((DirectoryInfo)info).GetFileSystemInfos();
                    if (parent < 0)
                        topLevel = children.Length;
                    foreach (var child in children)
                        stack.Push((child, item.Id));
                }
                catch (Exception e) when (e is UnauthorizedAccessException || e is IOException)
                {
                }
            }
            return table;
        }
    }

    /// <summary>A file or folder found by a finder: the item with its path, size and category.</summary>
    [Serializable]
    public class BasicInfo
    {
        [NonSerialized] private IFSItem _item;

        /// <summary>Stays in the host: replies over the pipe (JSON) and stores carry the plain values only.</summary>
        [Newtonsoft.Json.JsonIgnore, System.Xml.Serialization.XmlIgnore]
        public IFSItem Item { get => _item; set => _item = value; }
        public long DriveId { get; set; }
        public long ItemIdWithDriveId { get; set; }
        /// <summary>The full path of the item.</summary>
        public string Path { get; set; }
        public long Size { get; set; }
        public bool IsDirectory { get; set; }
        public FileAttributes Attributes { get; set; }
        public KnownFileTypes KnownType { get; set; }
        public bool ExcludedButShown { get; set; }
    }

    /// <summary>A loaded search path.</summary>
    public class FileSystemDrive : IFileSystemItemContainer
    {
        public string Root { get; set; }
        public List<TFSItem> Table { get; set; }
        public int Items => Table.Count;
    }

    public interface IMultiFileSystem
    {
        event Action<double> OnProgress;
        event Action OnDriveLoaded;
        List<FileSystemDrive> Drives { get; }
        long TotalItemCount { get; }
        bool Load(List<string> searchPaths, IFileSystemItemFactory itemFactory, IFileSystemLoaderFactory loaderFactory, out bool allLocationsSucceeded);
        void Unload();
        IFSItem Fetch(long itemIdWithDriveId);
        List<List<BasicInfo>> DuplicatesBySizeAndType(int minDuplicates, List<KnownFileTypes> fileTypes, bool ignoreSmallFiles);
        List<BasicInfo> GetLargeFilesBySizeAndType(long minSize, List<KnownFileTypes> fileTypes);
        List<BasicInfo> GetEmptyFilesByType(List<KnownFileTypes> fileTypes);
        List<BasicInfo> GetLargeFolders(List<string> searchPaths);
        IEnumerable<(IFSItem item, long id)> EnumFileIds(string folderPattern, string filePattern, bool allWords, bool foldersOnly,
            bool ignoreCase, bool inOrder, bool wholeWords, bool useSystem, bool useHidden, List<KnownFileTypes> fileTypes, Func<bool> cancelled);
    }

    public class MultiDiskFileSystem : IMultiFileSystem
    {
        /// <summary>Files below one cluster count as small for the duplicate finder.</summary>
        private const long SmallFileSize = 4096;
        private IFileSystemItemFactory _itemFactory = new FileSystemItemFactory();

        public event Action<double> OnProgress;
        public event Action OnDriveLoaded;
        public List<FileSystemDrive> Drives { get; } = new List<FileSystemDrive>();
        public long TotalItemCount => Drives.Sum(d => (long)d.Items);

        public static long AddDriveIdToItemId(int itemId, long driveId) => (driveId << 32) | (uint)itemId;
        public static long GetDriveIdOfItemId(long itemIdWithDriveId) => itemIdWithDriveId >> 32;

        /// <summary>
        /// Loads each search path (a path inside an already loaded one is not loaded again). True when anything was
        /// loaded; <paramref name="allLocationsSucceeded"/> tells whether every path could be read.
        /// </summary>
        public bool Load(List<string> searchPaths, IFileSystemItemFactory itemFactory, IFileSystemLoaderFactory loaderFactory, out bool allLocationsSucceeded)
        {
            _itemFactory = itemFactory ?? _itemFactory;
            allLocationsSucceeded = true;
            var roots = searchPaths.Select(p => System.IO.Path.GetFullPath(p)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            roots = roots.Where(r => !roots.Any(o => o != r && IsInside(r, o))).ToList();
            for (int i = 0; i < roots.Count; i++)
            {
                if (!Directory.Exists(roots[i]))
                {
                    allLocationsSucceeded = false;
                    continue;
                }
                int done = i;
                var table = loaderFactory.Create(roots[i]).Load(roots[i], p => OnProgress?.Invoke((done + p / 100) * 100 / roots.Count));
                lock (Drives) Drives.Add(new FileSystemDrive { Root = roots[i], Table = table });
                OnDriveLoaded?.Invoke();
            }
            OnProgress?.Invoke(100);
            return Drives.Count > 0;
        }

        private static bool IsInside(string path, string folder) =>
            path.StartsWith(folder.TrimEnd('\\', '/') + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);

        public void Unload()
        {
            lock (Drives) Drives.Clear();
        }

        /// <summary>The item of that id; null for an id that no loaded drive holds (callers skip it).</summary>
        public IFSItem Fetch(long itemIdWithDriveId)
        {
            long driveId = GetDriveIdOfItemId(itemIdWithDriveId), itemId = itemIdWithDriveId & 0xFFFFFFFF;
            if (driveId < 0 || driveId >= Drives.Count || itemId >= Drives[(int)driveId].Table.Count)
                return null;
            var drive = Drives[(int)driveId];
            return _itemFactory.Create(drive.Table[(int)itemId], drive);
        }

        private IEnumerable<BasicInfo> All()
        {
            for (int d = 0; d < Drives.Count; d++)
                foreach (var row in Drives[d].Table)
                {
                    var item = _itemFactory.Create(row, Drives[d]);
                    yield return new BasicInfo
                    {
                        Item = item, DriveId = d, ItemIdWithDriveId = AddDriveIdToItemId(row.Id, d), Path = item.FullName, Size = row.Size,
                        IsDirectory = item.IsDirectory, Attributes = row.Attributes, KnownType = row.Name.NameToType()
                    };
                }
        }

        private IEnumerable<BasicInfo> FilesOfTypes(List<KnownFileTypes> fileTypes) =>
            All().Where(b => !b.IsDirectory && (fileTypes == null || fileTypes.Contains(b.KnownType)));

        /// <summary>Groups of files of one size and category with more than <paramref name="minDuplicates"/> members; empty files are left to the empty file finder.</summary>
        public List<List<BasicInfo>> DuplicatesBySizeAndType(int minDuplicates, List<KnownFileTypes> fileTypes, bool ignoreSmallFiles) =>
            FilesOfTypes(fileTypes).Where(b => b.Size > 0 && (!ignoreSmallFiles || b.Size >= SmallFileSize))
                .GroupBy(b => new { b.Size, b.KnownType }).Where(g => g.Count() > minDuplicates).Select(g => g.ToList()).ToList();

        public List<BasicInfo> GetLargeFilesBySizeAndType(long minSize, List<KnownFileTypes> fileTypes) =>
            FilesOfTypes(fileTypes).Where(b => b.Size >= minSize).ToList();

        public List<BasicInfo> GetEmptyFilesByType(List<KnownFileTypes> fileTypes) =>
            FilesOfTypes(fileTypes).Where(b => b.Size == 0).ToList();

        /// <summary>The root folder of each loaded search path, with its own size (the finder adds up its tree).</summary>
        public List<BasicInfo> GetLargeFolders(List<string> searchPaths) =>
            All().Where(b => b.Item.Parent < 0).ToList();

        /// <summary>
        /// Items whose name matches <paramref name="filePattern"/> and whose folder matches <paramref name="folderPattern"/>:
        /// wildcards (* and ?), or words separated by blanks that must all (or any) appear, in order or as whole words if asked.
        /// </summary>
        public IEnumerable<(IFSItem item, long id)> EnumFileIds(string folderPattern, string filePattern, bool allWords, bool foldersOnly,
            bool ignoreCase, bool inOrder, bool wholeWords, bool useSystem, bool useHidden, List<KnownFileTypes> fileTypes, Func<bool> cancelled)
        {
            var fileMatch = Matcher(filePattern, allWords, ignoreCase, inOrder, wholeWords);
            var folderMatch = Matcher(folderPattern, allWords, ignoreCase, inOrder, wholeWords);
            return All().TakeWhile(_ => !cancelled())
                .Where(b => b.Item.Parent >= 0
                            && (useHidden || (b.Attributes & FileAttributes.Hidden) == 0)
                            && (useSystem || (b.Attributes & FileAttributes.System) == 0)
                            && b.IsDirectory == foldersOnly
                            && (b.IsDirectory || fileTypes == null || fileTypes.Count == 0 || fileTypes.Contains(b.KnownType))
                            && fileMatch(b.Item.Name) && folderMatch(b.Item.Path))
                .Select(b => (b.Item, b.ItemIdWithDriveId));
        }

        private static Func<string, bool> Matcher(string pattern, bool allWords, bool ignoreCase, bool inOrder, bool wholeWords)
        {
            if (string.IsNullOrWhiteSpace(pattern))
                return _ => true;
            var options = ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None;
            if (pattern.IndexOfAny(new[] { '*', '?' }) >= 0)
            {
                var wildcard = new Regex("^" + Regex.Escape(pattern.Trim()).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", options);
                return wildcard.IsMatch;
            }
            var words = pattern.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(w => wholeWords ? @"\b" + Regex.Escape(w) + @"\b" : Regex.Escape(w)).ToList();
            if (inOrder)
            {
                var ordered = new Regex(string.Join(".*", words), options);
                return ordered.IsMatch;
            }
            var each = words.Select(w => new Regex(w, options)).ToList();
            return s => allWords ? each.All(r => r.IsMatch(s)) : each.Any(r => r.IsMatch(s));
        }
    }
}

namespace Dalrotia.SystemSpeedup.Core.Common.Library
{
    /// <summary>
    /// Access checks for the user of a session, by the item's access rules (deny before allow, direct before
    /// inherited). Where the system keeps no such rules (Mono), the item is opened with the asked right instead.
    /// The session's own token is a Windows host matter: the rules are checked for the current identity.
    /// </summary>
    public class UserSecurity
    {
        private readonly uint _sessionId;

        public UserSecurity(uint sessionId)
        {
            _sessionId = sessionId;
        }

        public bool HasAccess(DirectoryInfo directory, FileSystemRights right) => HasAccess((FileSystemInfo)directory, right);

        public bool HasAccess(FileInfo file, FileSystemRights right) => HasAccess((FileSystemInfo)file, right);

        private static bool HasAccess(FileSystemInfo item, FileSystemRights right)
        {
            AuthorizationRuleCollection rules;
            try
            {
                rules = item is DirectoryInfo d
                    ? d.GetAccessControl().GetAccessRules(true, true, typeof(SecurityIdentifier))
                    : ((FileInfo)item).GetAccessControl().GetAccessRules(true, true, typeof(SecurityIdentifier));
            }
            catch (PlatformNotSupportedException)
            {
                return CanOpen(item, right);
            }
            catch (Exception)
            {
                return false;
            }
            var user = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(user);
            bool allow = false, inheritedAllow = false, inheritedDeny = false;
            foreach (FileSystemAccessRule rule in rules)
            {
                // A Deny counts if it covers any requested bit, an Allow only if it covers them all.
                var covered = rule.AccessControlType == AccessControlType.Deny ? (rule.FileSystemRights & right) != 0 : (rule.FileSystemRights & right) == right;
                if (!covered || !(user.User.Equals(rule.IdentityReference) || principal.IsInRole((SecurityIdentifier)rule.IdentityReference)))
                    continue;
                if (rule.AccessControlType == AccessControlType.Deny)
                {
                    if (!rule.IsInherited)
                        return false;
                    inheritedDeny = true;
                }
                else if (rule.IsInherited)
                    inheritedAllow = true;
                else
                    allow = true;
            }
            return allow || (inheritedAllow && !inheritedDeny);
        }

        private static bool CanOpen(FileSystemInfo item, FileSystemRights right)
        {
            bool readOnly = (right & ~(FileSystemRights.Read | FileSystemRights.Synchronize)) == 0;
            try
            {
                if (Directory.Exists(item.FullName))
                {
                    Directory.EnumerateFileSystemEntries(item.FullName).Any();
                    return true;
                }
                using (File.Open(item.FullName, FileMode.Open, readOnly ? FileAccess.Read : FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete))
                    return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
