/*
 * Presents one record of a loaded drive tree as an IFSItem, reading its properties from the shared
 * container's tables: Names by the record's name index, Attributes, Sizes and SubItems by its id,
 * and Items by parent id. Paths are rebuilt on every call by walking Parent links up to the root.
 * Each child is wrapped in a new FSItem, so a wrapper holds nothing beyond its record. WinApi,
 * FullSize and the timestamps query the real disk through that path, while Size and Attributes
 * return what the loader recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Dalrotia.Optimizer.Common.Tools;


namespace Dalrotia.Optimizer.Core.Common.Library.VirtualFileSystem
{
    public class FSItem : IFSItem
    {
#region Data
        /// <summary>
        /// Id indexes the container's per-item tables, Name indexes the shared Names list, and
        /// Parent is the parent's id, or negative for the top item.
        /// </summary>
        private TFSItem _self;
        readonly private IFileSystemItemContainer _fs;
#endregion
        

        public FSItem(TFSItem item, IFileSystemItemContainer fs)
        {
            _self = item;
            _fs = fs;
        }


        public bool IsDirectory
        {
            get
            {
                return (_fs.Attributes[_self.Id] & FileAttributes.Directory) != 0;
            }
        }


        public string Name
        {
            get
            {
                return _fs.Names[_self.Name];
            }
        }


        public int Id
        {
            get
            {
                return _self.Id;
            }
        }


        public int Parent
        {
            get
            {
                return _self.Parent;
            }
        }


        public FileSystemInfo WinApi
        {
            get
            {
                // The recorded attribute, not the disk's current state, decides between
                // DirectoryInfo and FileInfo; the result is null when the path no longer exists or
                // the check throws.
                string fn = FullName;
                if (IsDirectory)
                {
                    try
                    {
                        if (Directory.Exists(fn))
                            return new DirectoryInfo(this.FullName);
                    }
                    catch (Exception)
                    {
                        // cann't handle special characters (example: ™
                    }
                }
                else
                {
                    try
                    {
                        if (System.IO.File.Exists(fn))
                            return new FileInfo(fn);
                    }
                    catch (Exception)
                    {
                        // cann't handle special characters
                    }
                }
                return null;
            }
        }


        public string Path
        {
            get
            {
                List<string> parts = FullNameParts;
                // Two parts means the item sits directly under the root, so with a Rootdrive of C:
                // the result is C:\. Otherwise the last part is dropped, so C:\dir\b.txt gives
                // C:\dir. For the root itself there is one part, and the result is an empty
                // string.
                if (parts.Count == 2)
                    return parts[0] + '\\';
                return string.Join("\\", FullNameParts.Take(parts.Count - 1).ToArray());
            }
        }


        public string FullName
        {
            get
            {
                // on root dir return drive
                if (_self.Id == 0)
                    return Name + '\\';

                // With a Rootdrive of C:, an item b.txt in dir gives C:\dir\b.txt.
                return string.Join("\\", FullNameParts);
            }
        }


        // return the names from the root item down to this item
        public List<string> FullNameParts
        {
            get
            {
                List<string> nameparts = new List<string>(8);
                var parent = _self;
                // Each name is inserted at the front while walking up; the walk stops at the item
                // whose Parent is negative, so that top item's own name is never added and
                // Rootdrive is put first instead.
                while (parent.Parent >= 0)
                {
                    nameparts.Insert(0, _fs.Names[parent.Name]);
                    parent = _fs.Items[parent.Parent];
                }
                nameparts.Insert(0, _fs.Rootdrive);
                return nameparts;
            }
        }


        public long Size
        {
            get
            {
                return _fs.Sizes[_self.Id];
            }
        }


        public FileAttributes Attributes
        {
            get
            {
                return _fs.Attributes[_self.Id];
            }
        }


        protected static long CalcDirSize(DirectoryInfo di)
        {
            // Reparse points are skipped, so links and junctions are neither counted nor followed.
            // An exception while listing files leaves only the subdirectory total, and an
            // exception while summing subdirectories drops that entire total.
            long size = 0;
            try
            {
                size = di.EnumerateFiles()
                .Where(f => (f.Attributes & FileAttributes.ReparsePoint) == 0)
                .Sum(f => f.Length);
            }
            catch(Exception) {}
            try
            {
                size += di.EnumerateDirectories()
                .Where(f => (f.Attributes & FileAttributes.ReparsePoint) == 0)
                .Sum(d => CalcDirSize(d));
            }
            catch (Exception) { }
            return size;
        }


        public long FullSize
        {
            get
            {
                // Unlike Size, this measures the disk now: a file's length, a directory's
                // recursive total, or 0 when WinApi finds nothing.
                var filesystem = this.WinApi;
                FileInfo file = filesystem as FileInfo;
                if (file != null)
                {
                    return file.Length;
                }
                
                DirectoryInfo dir = filesystem as DirectoryInfo;
                if (dir != null)
                {
                    return CalcDirSize(dir);
                }
                
                return 0;
            }
        }


        public List<IFSItem> SubFolders
        {
            get
            {
                return SubItems.Where(i => i.IsDirectory).ToList();
            }
        }


        public List<IFSItem> FindSubFolders(string nameWithWildcards)
        {
            var regex = RegexHelper.WildcardToRegex(nameWithWildcards);
            return SubItems.Where(n => n.IsDirectory && regex.IsMatch(n.Name)).ToList();
        }


        public List<IFSItem> Files
        {
            get
            {
                return SubItems.Where(i => !i.IsDirectory).ToList();
            }
        }


        // child items
        public IEnumerable<IFSItem> SubItems
        {
            get
            {
                // Files, and directories whose listing failed, have a null child list and yield an
                // empty sequence. Otherwise the query is lazy, so each enumeration creates fresh
                // wrappers.
                var subitems = _fs.SubItems[_self.Id];

                if (subitems != null)
                {
                    return subitems
                        .Select(i =>  new FSItem(_fs.Items[i], _fs));
                }
                else
                {
                    return new List<FSItem>();
                }
            }
        }


        public List<IFSItem> RecursiveSubItems
        {
            get
            {
                // All direct children come first, then each subfolder's descendants in turn, so a
                // grandchild can appear far after its parent.
                var l = this.SubItems.ToList();
                l.AddRange(SubFolders.SelectMany(sf => sf.RecursiveSubItems));
                return l;
            }
        }


        public List<IFSItem> RecursiveSubFolders
        {
            get
            {
                var l = SubFolders.ToList();
                l.AddRange(SubFolders.SelectMany(sf => sf.RecursiveSubFolders));
                return l;
            }
        }


        public long Accessed
        {
            get
            {
                long d;
                try
                {
                    // Any failure yields the current time's ticks instead of an exception;
                    // Modified and Created do the same.
                    d = Directory.GetLastAccessTimeUtc(FullName).Ticks;
                }
                catch
                {
                    d = DateTime.Now.Ticks;
                }
                return d;
            }
        }


        public long Modified
        {
            get
            {
                long d;
                try
                {
                    d = Directory.GetLastWriteTimeUtc(FullName).Ticks;
                }
                catch
                {
                    d = DateTime.Now.Ticks;
                }
                return d;
            }
        }


        public long Created
        {
            get
            {
                long d;
                try
                {
                    d = Directory.GetCreationTimeUtc(FullName).Ticks;
                }
                catch
                {
                    d = DateTime.Now.Ticks;
                }
                return d;
            }
        }


        public IFSItem SubFolder(string childName)
        {
            var il = SubFolders;
            // Returns the first subfolder whose name matches without regard to case, or null.
            return il.FirstOrDefault(n => String.Compare(n.Name, childName, true) == 0);
        }


        public IFSItem File(string fileName)
        {
            var files = this.Files;
            // The cast holds because SubItems builds every child as an FSItem.
            return files.FirstOrDefault(n => String.Compare(((FSItem) n).Name, fileName, true) == 0);
        }


        public bool IsChild(IFSItem parent)
        {
            // Only a strict descendant counts, so an item is never its own child. For b.txt in dir
            // under the root, the walk finds dir first and returns true; checked against the root,
            // it reaches the root one step later.
            if (!parent.IsDirectory)
                return false;

            int parentId = parent.Id;

            if (_self.Id == parentId)
                return false;

            var item = _self;
            while (item.Parent >= 0)
            {
                if (item.Parent == parentId)
                    return true;

                item = _fs.Items[item.Parent];
            }

            return false;
        }

    }
}
