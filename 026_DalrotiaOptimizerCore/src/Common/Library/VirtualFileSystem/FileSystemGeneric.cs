using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Dalrotia.Optimizer.Common.Tools;
using System.Collections;




namespace Dalrotia.Optimizer.Core.Common.Library.VirtualFileSystem
{
    /// <summary>
    /// Loads a drive by walking its folders, for drives that are not read through the NTFS master
    /// file table. Ids are handed out in visit order and index every parallel table.
    /// </summary>
    public class FileSystemGeneric : IFileSystemLoader
    {
#region Data
        private int _index;
        private long _totalSize;
        private SortedList<int, TFSItem> _items;
        private SortedDictionary<string, int> _nameIndex;
        private List<string> _names;
        private SortedList<int, List<int>> _subItems;
        private SortedList<int, long> _sizes;
        private SortedList<int, FileAttributes> _attributes;
        private bool _cancelled;
#endregion


        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool Wow64RevertWow64FsRedirection(IntPtr ptr);


        /// <summary>
        /// Fills five parallel tables keyed by item id: items, sizes, attributes and child lists
        /// share the id, while names is a separate deduplicated list that items point into.
        /// </summary>
        public void Load(DriveInfo drive,
            out List<TFSItem> items,
            out List<string> names,
            out List<List<int>> subItems,
            out List<long> sizes,
            out List<FileAttributes> attributes)
        {
            _cancelled = false;

            IntPtr ptr = IntPtr.Zero;
            // Turns off WOW64 file system redirection for this thread so a 32-bit process sees the
            // real system folders rather than the redirected ones.
            Wow64DisableWow64FsRedirection(ref ptr);

            _items = new SortedList<int, TFSItem>(400000);
            _nameIndex = new SortedDictionary<string, int>();
            _names = new List<string>(300000);
            _subItems = new SortedList<int, List<int>>(400000);
            _sizes = new SortedList<int, long>(400000);
            _attributes = new SortedList<int, FileAttributes>(400000);

            // Used space, taking the smaller of the two free-space figures. Example: 500 GB total
            // with 120 GB free and 100 GB available gives 400 GB.
            _totalSize = drive.TotalSize - Math.Min(drive.TotalFreeSpace, drive.AvailableFreeSpace);

            // Starts at -1 so the first increment gives the root id 0, which later code relies on
            // to recognise the drive root.
            _index = -1;

            // this is an attempt to speed up win10 analysis
            // It pushes all items on a stack at first and iterates while pop items.
            // it uses slightly more memory but avoids recustion.
            // The stack iteration will handle all exceptions on a single drive once, while
            // traditional recursion will handle exeptions once per folder.
            bool v2 = (RegistryHelper.ReadInteger(GlobalDefinitions.OptimizerRegKey, "UseGenericLoaderV2", 0) == 1);
            // The registry value UseGenericLoaderV2 set to 1 selects the stack walk; any other
            // value, or none, selects the recursive walk.
            if (!v2)
            {
                // old recursion code
                var root = GetRoot(drive);
                // Parent -1 marks the root; every other item has a parent id of 0 or more.
                loadV1(-1, root);
            }
            else
            {
                // new stack iteration
                loadV2(-1, drive.RootDirectory);
            }

            // copy structures
            items = _items.Values.ToList();
            // The sorted lists are keyed by id, so their values come out in id order and line up
            // with each other.
            _items = null;
            names = _names;
            _names = null;
            subItems = _subItems.Values.ToList();
            _subItems = null;
            sizes = _sizes.Values.ToList();
            _sizes = null;
            attributes = _attributes.Values.ToList();
            _attributes = null;

            // clean memory
            GC.Collect();
        }


        /// <summary>
        /// Only sets a flag; loaders check it before each item and stop early, leaving the tables
        /// partly filled.
        /// </summary>
        public void Cancel()
        {
            _cancelled = true;
        }


        protected virtual IDirectoryInfo GetRoot(DriveInfo drive)
        {
            return new WinApiWrap(drive.RootDirectory);
        }


        /// <summary>
        /// Deduplicates names with an exact, case-sensitive match, so "a.txt" and "A.txt" get two
        /// entries. Locked because parallel walks call it at the same time.
        /// </summary>
        private int GetNameIndex(string name)
        {
            lock (_names)
            {
                int index;
                if (_nameIndex.TryGetValue(name, out index))
                {
                    // already contains an equavalent name
                    return index;
                }
                else
                {
                    // add as new item
                    index = _names.Count;
                    _names.Add(name);
                    _nameIndex[name] = index;
                    return index;
                }
            }
        }


        protected virtual IEnumerable<IFileSystemInfo> GetFileSystemInfos(IFileSystemInfo directory)
        {
            return (directory as IDirectoryInfo).SubItems;
        }


        protected virtual long GetSize(IFileSystemInfo file)
        {
            return (file as IFileInfo).Size;
        }


        /// <summary>
        /// A file whose size cannot be read is recorded with size 0.
        /// </summary>
        protected void processFileInfos(int index, int parent, IFileSystemInfo item)
        {
            long s;
            try
            {
                s = GetSize(item); // throws UnauthorizedAccess, File not found
            }
            catch (Exception)
            {
                s = 0;
            }
            lock (_sizes) { _sizes[index] = s; }
        }


        protected void processDirectoryInfos(int index, int parent, IFileSystemInfo item)
        {
            // Directories record size 0; their contents are not summed here.
            lock (_sizes) { _sizes[index] = 0; }
            List<IFileSystemInfo> subitems;
            try
            {
                subitems = GetFileSystemInfos(item).ToList(); // throws UnauthorizedAccess, Directory not found
            }
            catch (UnauthorizedAccessException)
            {
                // A folder that cannot be listed keeps a null child list and is treated the same
                // as an empty folder.
                return;
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.OptimizerCore, string.Format("GetFileSystemInfos for {0} failed: {1}", item.FullName, ex.Message));
                return; // throw can happen on folders with to long path
            }

            // The list must exist before any child runs, because each child adds itself to its
            // parent's list.
            lock (_subItems) { _subItems[index] = new List<int>((int) subitems.Count()); }

            // files are the majority and especially small directories are processed through almost directly!
            subitems
                .Where(s => (s.Attributes & FileAttributes.Directory) == 0)
                .All(f => loadV1(index, f)); // pass on first callstack to all folders

            // run directories parallel
            var dirs = subitems.Where(s => (s.Attributes & FileAttributes.Directory) != 0).ToList();
            // Folders are walked in parallel only when there are 10 or more; fewer are walked
            // inline, saving the cost of starting parallel tasks.
            if (dirs.Count >= 10)
            {
                Parallel.ForEach(dirs, d =>
                {
                    IntPtr old = IntPtr.Zero;
                    bool disabled = Wow64DisableWow64FsRedirection(ref old);
                    try { loadV1(index, d); }
                    finally { if (disabled) Wow64RevertWow64FsRedirection(old); }
                });
            }
            else
            {
                dirs.All(d => loadV1(index, d)); // pass on first callstack to all folders
            };
        }


        /// <summary>
        /// Walks one item recursively. Returns false when cancelled or out of ids; the All calls
        /// above stop at the first false.
        /// </summary>
        private bool loadV1(int parent, IFileSystemInfo item)
        {
            if (_cancelled)
                return false;

            // assign id
            int index = Interlocked.Increment(ref _index);

            // An id of Int32.MaxValue is never stored, which keeps ids in the positive int range.
            if (index == Int32.MaxValue)
            {
                Log.Error(LogModule.OptimizerCore, "loadV1: Max index reached");
                return false;
            }

            string name = item.Name;

            lock (_subItems)
            {
                _subItems[index] = null;
                // set me as subitem of my parent
                if (parent >= 0)
                {
                    // The parent's list was created before its children were visited, so this Add
                    // does not hit a null.
                    _subItems[parent].Add(index); // works with null subitem
                }
            }

            if ((item.Attributes & FileAttributes.Directory) != 0)
            {
                if (index == 0)
                {
                    // The root's name is "C:\"; removing the backslash leaves "C:".
                    name = name.Replace("\\", ""); // strip ':\'
                }
                // assign me as parent to all sub items, intern my size after all sub items
                processDirectoryInfos(index, parent, item);
            }
            else
            {
                // do not create subitem list, it is null to save memory
                // intern my size
                processFileInfos(index, parent, item);
            }

            // The name is recorded only after the children are processed, so a folder's item entry
            // appears after its children's entries.
            int nameIndex = GetNameIndex(name);

            lock (_items) { _items[index] = new TFSItem { Id = index, Name = nameIndex, Parent = parent }; }

            // attributes
            lock (_attributes) { _attributes[index] = item.Attributes; }

            return true;
        }


        /// <summary>
        /// Walks depth-first with explicit stacks instead of recursion, so deep trees cannot
        /// overflow the call stack. The two stacks are pushed and popped together, so each item
        /// stays paired with its parent id.
        /// </summary>
        private bool loadV2(int parent, FileSystemInfo item)
        {
            Stack<FileSystemInfo> stack = new Stack<FileSystemInfo>(10000);
            Stack<int> parents = new Stack<int>(10000);
            stack.Push(item);
            parents.Push(parent);

            while (stack.Count > 0)
            {
                if (_cancelled)
                    return false;

                item = stack.Pop();
                parent = parents.Pop();
                // assign id
                int index = ++_index;

                // Ids here are assigned on the single walking thread, so a plain increment is
                // enough.
                if (index == Int32.MaxValue)
                {
                    Log.Error(LogModule.OptimizerCore, "loadV1: Max index reached");
                    return false;
                }

                // pass subitem null
                _subItems[index] = null;

                // set me as subitem of my parent
                if (parent >= 0)
                {
                    // A parent is always popped and given its list before any of its children are
                    // popped.
                    _subItems[parent].Add(index); // works with null subitem
                }

                // prepare
                string name = item.Name;

                // spectial handling for directories
                if ((item.Attributes & FileAttributes.Directory) != 0)
                {
                    // prepare
                    if (index == 0)
                    {
                        name = name.Replace("\\", ""); // strip ':\'
                    }

                    // size is 0 for directories
                    _sizes[index] = 0;

                    // If listing fails, the child list stays null and the folder appears empty.
                    try
                    {
                        var files = (item as DirectoryInfo).GetFileSystemInfos();

                        // subitems
                        _subItems[index] = new List<int>(files.Length);

                        // push all files to stack
                        foreach (var file in files)
                        {
                            // Children are pushed in listing order and popped in reverse, so
                            // siblings get ids from last to first.
                            stack.Push(file);
                            parents.Push(index);
                        }
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // nothing to do
                    }
                    catch (Exception ex)
                    {
                        Log.Error(LogModule.OptimizerCore, string.Format("GetFileSystemInfos for {0} failed: {1}", item.FullName, ex.Message));
                    }
                }
                else
                {
                    // no files
                    _sizes[index] = (item as FileInfo).Length;
                }

                int nameIndex = GetNameIndex(name);

                _items[index] = new TFSItem { Id = index, Name = nameIndex, Parent = parent };

                // attributes
                _attributes[index] = item.Attributes;
            }

            return true;
        }
    }
}
