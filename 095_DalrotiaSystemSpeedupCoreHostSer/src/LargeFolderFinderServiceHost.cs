/*
 * Scans folders under the search paths a user picked, builds a cached tree of per-folder sizes and
 * counts, and serves parts of it to a client, which can also ask for NTFS compression of an item.
 * StartScan runs a background task as the user's session. That task calls LoadFileSystems, which
 * fills the MultiDiskFileSystem and moves progress from 0 to 80. DetectLargeFolders then walks
 * each accessible root with CalcSubItems, filling the dictionaries keyed by ItemIdWithDriveId.
 * QueryScanResult, GetFolderInfo and GetFilesOfFolder read those caches afterwards, and
 * compression fetches items from the same loaded file system. Scan and compression share _task,
 * _progress and _cancelled; a non-null _task makes either start method answer Busy.
 */
using System;
using System.IO;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Threading.Tasks;
using TaskFactory = Dalrotia.SystemSpeedup.Core.Common.Library.TaskFactory;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;
using Microsoft.Win32;
using Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class LargeFolderFinderServiceHost : HostBaseService, ILargeFolderFinderServiceHost
    {
        private IMultiFileSystem _mfs;
        /// <summary>
        /// Percentage from 0 to 100 shared by scanning and compression: loader progress fills 0 to
        /// 80, the folder walk adds to it up to a cap of 99.99, and only the finishing task sets
        /// exactly 100.
        /// </summary>
        private double _progress;
        /// <summary>
        /// Used bytes of the root being walked, the denominator of each progress step in
        /// CalcSubItems.
        /// </summary>
        private long _currentDriveUsedSize;
        /// <summary>
        /// Number of root folders found by the last scan; it scales each progress step.
        /// </summary>
        private long _driveCount = 0;
        private UserSecurity _security;
        /// <summary>
        /// Set by Cancel and polled between scan stages, at each CalcSubItems call and at each item
        /// in CompressItems, which clears it again when it stops.
        /// </summary>
        private bool _cancelled;
        /// <summary>
        /// Non-null while a scan or compression task runs; each task clears it in its finally
        /// block.
        /// </summary>
        private Task _task;

        /// <summary>
        /// Filled in the order the roots are walked; QueryScanResult indexes into it with
        /// RootDriveToFetch.
        /// </summary>
        private List<LargeFolderRootData> _rootFolders; //list of cached root folders
        private Dictionary<long, LargeFolderData> _folders; //list of cached calculated folders
        /// <summary>
        /// Each entry stands for the direct files of a folder and reuses that folder's own
        /// ItemIdWithDriveId.
        /// </summary>
        private Dictionary<long, LargeFolderData> _filesOfAFolder; //list of cached calculated folders' files
        /// <summary>
        /// Child ids of each walked folder in descending size order, after depth and exclusion
        /// filtering.
        /// </summary>
        private Dictionary<long, long[]> _subFolders; //list of cached sub folder ids of folders

        //caching for file compression
        private Dictionary<long, bool> _ntfsDriveMapping;

        private string[] _searchPaths; //cached search paths
        /// <summary>
        /// Session of the requesting user; RunImpersonated compares it with the current process
        /// session.
        /// </summary>
        private int _sessionId; //cached current process session id

        /// <summary>
        /// Output of the file system load; QueryScanResult reports Failed unless this is true.
        /// </summary>
        private bool _allLocationsSucceeded; //accessibility of file system

        //caching for compression results
        private Dictionary<long, Tuple<bool, long>> _compressSuccess;

        [Dependency]
        public IRegistryBackend RegistryBackend { get; set; }

        [Dependency]
        public IExclusionListServiceHost ExclusionListService { get; set; }

        [Dependency]
        public IFileSystemLoaderFactory FSLoaderFactory { get; set; }

        [Dependency]
        public IFileSystemItemFactory FSItemFactory { get; set; }

        /// <summary>
        /// Path prefixes matched case-insensitively with StartsWith; folders under them are left
        /// out of child lists and get no files entry.
        /// </summary>
        private List<string> _excludedPaths;
        /// <summary>
        /// Each search path split by GetPathParts, used by IsPathOnSameDepth to keep only folders
        /// on a searched branch.
        /// </summary>
        private List<string[]> _includedPaths;



        /// <summary>
        /// Runs the action directly when the service already runs in the user's session, otherwise
        /// under that session's identity; it relies on _sessionId set by StartScan, which
        /// compression also reuses.
        /// </summary>
        private void RunImpersonated(Action a)
        {
            if (System.Diagnostics.Process.GetCurrentProcess().SessionId == _sessionId)
            {
                a();
                return;
            }
            Impersonate.RunImpersonated((uint)_sessionId, a);
        }

        #region ILargeFolderFinderServiceHost implementation

        /// <summary>
        /// Returns Ok at once and does the work in the background; the client polls QueryProgress
        /// and then fetches roots one by one with QueryScanResult.
        /// </summary>
        public DefaultResponse StartScan(LargeFolderFinderStartScanArgs args)
        {
            // return busy if task is not null
            if (_task != null)
            {
                return new DefaultResponse
                {
                    Response = EResponse.Busy
                };
            }
            
            _task = TaskFactory.Start("StartScan", () =>
            {
                try
                {
                // Resets shared state from any earlier scan or compression before loading again.
                _cancelled = false;
                _progress = 0;
                _rootFolders = null;
                _allLocationsSucceeded = false;
                _searchPaths = args.SearchPaths.ToArray();
                _sessionId = args.SessionId;
                _security = new UserSecurity((uint)args.SessionId);
                bool success = false;
                // Loading and the folder walk run as the session user, so listings and access
                // checks reflect that user's rights.
                RunImpersonated(() =>
                {
                    if (!_cancelled)
                        success = LoadFileSystems(args.SearchPaths);
                    if (!_cancelled && success)
                    {
                        DetectLargeFolders(args);
                    }
                });

                // Set whether or not loading succeeded, so QueryProgress reports Finished;
                // QueryScanResult then decides success from _rootFolders and
                // _allLocationsSucceeded.
                _progress = 100;
                }
                finally
                {
                //delete task when it finished or cancelled
                _task = null;
                }
            });
            

            return new DefaultResponse
            {
                Response = EResponse.Ok
            };

        }

        /// <summary>
        /// Rebuilds all caches from the loaded file system, one root at a time, and ends at 100
        /// percent progress.
        /// </summary>
        private void DetectLargeFolders(LargeFolderFinderStartScanArgs args)
        {
            if (_cancelled) return;

            // The trailing '*' is stripped so each exclusion entry becomes a plain path prefix.
            _excludedPaths = ExclusionListService.GetList(new GetExclusionListRequest() { ExclusionType = ExclusionType.Support })?.List?.Select(p => p.TrimEnd('*')).ToList();
            _excludedPaths.Add(@"C:\Windows\WinSxS"); //WinSxS is not a folder, and links to C:\Windows\system32 and C:\Windows\system32 -> files appear double size then
            // For example "C:\Data\" becomes the parts "C:" and "Data".
            _includedPaths = args.SearchPaths.Select(path => GetPathParts(path)).ToList();

            var rootFolders = _mfs.GetLargeFolders(args.SearchPaths);
            _driveCount = rootFolders.Count();
            Log.Info(LogModule.SSLargeFolderFinder, $"RootFolders {_driveCount}: {string.Join(", ", rootFolders.Select(rf => rf.Path))}");
            // Loading covered 0 to 80; the folder walk adds the remaining share.
            _progress = 80;

            if (_cancelled) return;

            //caching variables
            //-----------------------
            _rootFolders = new List<LargeFolderRootData>();
            _folders = new Dictionary<long, LargeFolderData>();
            _filesOfAFolder = new Dictionary<long, LargeFolderData>();
            _subFolders = new Dictionary<long, long[]>();
            
            //for file compression
            _ntfsDriveMapping = new Dictionary<long, bool>();
            //-----------------------

            foreach (BasicInfo rootFolder in rootFolders.Where(f => IsAccessibleByUser(f, _security)))
            {
                Log.Info(LogModule.SSLargeFolderFinder, $"RootFolder {rootFolder.Path}");
                // Only a root whose path equals a drive root such as "C:\" matches; a folder
                // search path falls to the else branch.
                var drive = DriveInfo.GetDrives().FirstOrDefault(dr => rootFolder.Path == dr.RootDirectory.FullName);
                if (drive != null)
                {
                    // Used space is at least 1 so the progress division in CalcSubItems has a
                    // nonzero denominator.
                    _currentDriveUsedSize = Math.Max(1, drive.TotalSize - drive.AvailableFreeSpace);
                    // Items count as compressible only on NTFS drives; non-drive roots are marked
                    // as not compressible below.
                    _ntfsDriveMapping.Add(rootFolder.DriveId, drive.DriveFormat == "NTFS");
                }
                else
                {
                    // Without drive information the used size is the sum of all item sizes below
                    // this root.
                    _currentDriveUsedSize = rootFolder.Item.RecursiveSubItems.Sum(i => i.Size);
                    _ntfsDriveMapping.Add(rootFolder.DriveId, false);
                }
                
                // A root is always 100 percent of itself; its FullPath stays null, so the
                // exclusion check never drops its files entry.
                var data = new LargeFolderRootData
                {
                    RecursiveSize = rootFolder.Size,
                    ItemIdWithDriveId = rootFolder.ItemIdWithDriveId,
                    Name = rootFolder.Item.FullName,
                    SizePercentage = 1f
                };
                _rootFolders.Add(data);

                CalcSubItems(data, rootFolder.Item, rootFolder.DriveId);
            }
            _progress = 100;
        }

        /// <summary>
        /// A UNC path that splits into fewer than 4 parts, such as "\\server" giving "", "",
        /// "server", counts as accessible without a check; "\\server\share" gives 4 parts and goes
        /// to the read-rights check. Any exception during the check is logged and yields false.
        /// </summary>
        private static bool IsAccessibleByUser(string path, bool isDirectory, UserSecurity userSecurity)
        {
            //stop on server machine: C:\ or \\server\ or \\MyBox\ or \\server\Public\dir (is 1. Cluster)
            if (path.StartsWith(@"\\") && path.Split('\\').Length < 4)
                return true;
            
            try
            {
                // Directories and files need different info objects, so the flag picks which one
                // is checked for read rights.
                return (isDirectory && userSecurity.HasAccess(new DirectoryInfo(path), FileSystemRights.Read)) ||
                       (!isDirectory && userSecurity.HasAccess(new FileInfo(path), FileSystemRights.Read));
            }
            catch(Exception ex)
            {
                Log.Error(LogModule.SSLargeFolderFinder, "HasAccess " + path + ": " + ex.Message);
                return false;
            }            
        }

        private bool IsAccessibleByUser(BasicInfo fileInfo, UserSecurity userSecurity)
        {
            return IsAccessibleByUser(fileInfo.Path, fileInfo.IsDirectory, userSecurity);
        }

        /// <summary>
        /// Used by query methods that run outside the scan task, so the check still runs as the
        /// session user.
        /// </summary>
        private bool IsAccessibleByUserImpersonated(IFSItem fileItem)
        {
            bool result = false;
            RunImpersonated(() =>
            {
                result = IsAccessibleByUser(fileItem.FullName, fileItem.IsDirectory, _security);
            });
            return result;
        }

        /// <summary>
        /// Depth-first walk that fills one node's own and recursive totals, caches every subfolder
        /// and builds the node's filtered, size-sorted child list. An exception is logged and
        /// leaves the node with whatever totals were set before it.
        /// </summary>
        private void CalcSubItems(LargeFolderData currentItem, IFSItem currentBasicItem, long driveId)
        {
            if (_cancelled)
                return;
            try
            {
                var files = currentBasicItem.Files;
                var fileCount = (uint) files.Count;
                var filesSize = files.Sum(f => f.Size);
                // Compressed state comes from the folder's own attributes; compressibility comes
                // only from the drive's file system.
                currentItem.IsCompressed = currentBasicItem.Attributes.HasFlag(FileAttributes.Compressed);
                currentItem.IsCompressible = _ntfsDriveMapping[driveId];
                currentItem.FileCount = fileCount;
                // Added rather than set because subfolder totals are added to the same counter
                // below.
                currentItem.RecursiveFileCount += fileCount;
                currentItem.Size = filesSize;
                currentItem.RecursiveSize += filesSize;

                
                var fullNameParts = new Dictionary<long, List<string>>();
                // A subfolder whose name parts are exactly two with an empty second part is
                // skipped.
                var subFolders = currentBasicItem.SubFolders
                    .Where(subItem => subItem.FullNameParts.Count != 2 || subItem.FullNameParts[1] != string.Empty)
                    .Select(subFolder =>
                    {
                        var subData = new LargeFolderData
                        {
                            ItemIdWithDriveId = MultiDiskFileSystem.AddDriveIdToItemId(subFolder.Id, driveId),
                            RecursiveSize = 0,
                            FullPath = subFolder.FullName
                        };
                        // Every walked subfolder is cached here, even those later filtered out of
                        // the child list, so GetFolderInfo can still find them by id.
                        _folders[subData.ItemIdWithDriveId] = subData;
                        fullNameParts[subData.ItemIdWithDriveId] = subFolder.FullNameParts;
                        // The recursion runs inside Select, which ToList forces, so each child is
                        // complete before its size is added to this node.
                        CalcSubItems(subData, subFolder, driveId);
                        // Counts the direct child; the child's own recursive folder count is added
                        // after the loop.
                        currentItem.RecursiveFolderCount++;
                        currentItem.RecursiveSize += subData.RecursiveSize;
                        return subData;
                    }).ToList();

                // Example: a folder with 2 own files and one subfolder holding 3 files in total
                // ends with RecursiveFileCount 2 + 3 = 5.
                currentItem.RecursiveFileCount += (uint)subFolders.Sum(x => x.RecursiveFileCount);
                currentItem.RecursiveFolderCount += (uint)subFolders.Sum(x => x.RecursiveFolderCount);

                // Largest first; a child is kept only if it matches a search path at the compared
                // depth and is not under an exclusion prefix.
                var folders = subFolders
                    .OrderByDescending(subItem => subItem.RecursiveSize)
                    .Where(item => _includedPaths.Any(path => IsPathOnSameDepth(fullNameParts[item.ItemIdWithDriveId], path)))
                    .Where(item => !_excludedPaths.Any(path => item.FullPath.StartsWith(path, StringComparison.OrdinalIgnoreCase)))
                    .ToList();

                // Built before the files entry is added, so this array lists subfolders only.
                _subFolders[currentItem.ItemIdWithDriveId] = folders.Select(f => f.ItemIdWithDriveId).ToArray();
                
                //parent folder's files might be in the list, but not duplicated recursively to sizes and counts of parent folders
                if (fileCount > 0 && !(currentItem.FullPath != null && _excludedPaths.Any(path => currentItem.FullPath.StartsWith(path, StringComparison.OrdinalIgnoreCase))))
                {
                    // Entry stands for the folder's direct files as one pseudo-child, so the
                    // client can compare them with the subfolders.
                    var filesOfFolder = new LargeFolderData
                    {
                        ItemIdWithDriveId = currentItem.ItemIdWithDriveId,
                        RecursiveSize = filesSize,
                        SizePercentage = currentItem.RecursiveSize == 0 ? 0 : (float) filesSize / currentItem.RecursiveSize,
                        RecursiveFileCount = fileCount
                    };
                    _filesOfAFolder[currentItem.ItemIdWithDriveId] = filesOfFolder;
                    folders.Add(filesOfFolder);
                }
                
                //Update percentage on every level
                foreach (var item in folders)
                {
                    // Share of the parent's recursive size, e.g. a 30 MB child of a 120 MB folder
                    // gets 0.25. The same objects sit in _folders, so their FullPath is null after
                    // this loop and GetFolderInfo takes the path from the file system item.
                    item.SizePercentage = currentItem.RecursiveSize == 0 ? 0 : (float) item.RecursiveSize / currentItem.RecursiveSize;
                    item.FullPath = null; //only needed for filtering
                }

                // Evaluated as filesSize * 100 / used * driveCount * 0.2; for example 1 GB of
                // files on a drive with 10 GB used and one root adds 2 points.
                _progress += filesSize * 100.0 / _currentDriveUsedSize*_driveCount*0.2;
                _progress = Math.Min(99.99, _progress);
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.SSLargeFolderFinder,
                    "Error while getting sub items of folder item " + (currentBasicItem != null ? currentBasicItem.FullName : null) + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Compares a single part at the shallower of the two depths. Example: folder parts "C:",
        /// "Data", "Logs" against search "C:", "Data" compare "Data" with "Data" and pass; folder
        /// "C:", "Temp" against search "C:", "Data", "X" compare "Temp" with "Data" and fail.
        /// </summary>
        private bool IsPathOnSameDepth(List<string> path, string[] pathToCheck)
        {
            int lastIdx = path.Count - 1;
            if (lastIdx >= pathToCheck.Length)
                return pathToCheck[pathToCheck.Length - 1].Equals(path[pathToCheck.Length - 1], StringComparison.OrdinalIgnoreCase);
            if (lastIdx >= path.Count)
                return pathToCheck[path.Count - 1].Equals(path[path.Count - 1], StringComparison.OrdinalIgnoreCase);
            return pathToCheck[lastIdx].Equals(path[lastIdx], StringComparison.OrdinalIgnoreCase);
        }

        //since filepath contains two slashes to the begin of network paths \\myserver like paths, \ is not enough to split them
        private string[] GetPathParts(string filePath)
        {
            // Example: "\\srv\share\dir" splits into "", "", "srv", "share", "dir"; the two empty
            // parts are dropped and the first kept part becomes "\\srv".
            var splitted = filePath.Split('\\');
            if (string.IsNullOrWhiteSpace(splitted.Last()))
                splitted = splitted.Take(splitted.Length - 1).ToArray();
            if (filePath.StartsWith(@"\\") && splitted.Length > 2)
            {
                splitted = splitted.Skip(2).ToArray();
                splitted[0] = @"\\" + splitted[0];
            }
            return splitted;
        }

        /// <summary>
        /// Only sets flags and does not wait; the running task stops at its next check and still
        /// clears _task in its finally block.
        /// </summary>
        public DefaultResponse Cancel()
        {
            _progress = 0;
            _cancelled = true;
            return new DefaultResponse
            {
                Response = EResponse.Ok
            };
        }

        /// <summary>
        /// Reports Cancelling until the background task has cleared _task.
        /// </summary>
        public DefaultResponse QueryCancelStatus()
        {
            return new DefaultResponse
            {
                Response = _task != null ? EResponse.Cancelling : EResponse.Cancelled
            };
        }

        /// <summary>
        /// Cancellation wins over progress; Finished appears only at exactly 100, which the walk
        /// never reaches because it is capped at 99.99 until the task ends.
        /// </summary>
        public LargeFolderFinderProgressResponse QueryProgress()
        {
            return new LargeFolderFinderProgressResponse
            {
                Progress = _progress,
                Response = _cancelled ? EResponse.Cancelled : (_progress == 100 ? EResponse.Finished : EResponse.Working)
            };
        }


        /// <summary>
        /// Returns one root per call by index, with TotalRootDriveCount telling the client how many
        /// indexes exist; the root's Folders ids feed later GetFolderInfo calls. It also resets
        /// _progress.
        /// </summary>
        public LargeFolderFinderRootDriveScanResultResponse QueryScanResult(LargeFolderFinderSelectedRootDriveArgs args)
        {
            _progress = 0;
            var response = new LargeFolderFinderRootDriveScanResultResponse
            {
                Response = EResponse.Failed
            };

            try
            {
                // An index past the list or a scan that produced no roots falls to the Failed
                // branch.
                if (_rootFolders != null && args.RootDriveToFetch < _rootFolders.Count) //provide requested root folder only
                {
                    var rootDrive = _rootFolders[args.RootDriveToFetch];
                    response.TotalRootDriveCount = _rootFolders.Count;
                    response.RootDrive = new LargeFolderInfo
                    {
                        IsDirectory = true,
                        HasAccess = true,
                        ItemIdWithDriveId = rootDrive.ItemIdWithDriveId,
                        Name = rootDrive.Name,
                        FullPath = rootDrive.Name,
                        IsCompressed = rootDrive.IsCompressed,
                        IsCompressible = rootDrive.IsCompressible,
                        SizePercentage = rootDrive.SizePercentage,
                        Size = rootDrive.Size,
                        RecursiveSize = rootDrive.RecursiveSize,
                        FileCount = rootDrive.FileCount,
                        RecursiveFileCount = rootDrive.RecursiveFileCount,
                        Folders = _subFolders[rootDrive.ItemIdWithDriveId],
                        RecursiveFolderCount = rootDrive.RecursiveFolderCount
                    };
                    // The root data is filled even when some location failed to load, but the
                    // response is then Failed.
                    response.Response = _allLocationsSucceeded ? EResponse.Ok : EResponse.Failed;
                }
                else //default output is nothing back - however, size decreases in parent folders (for example after cache clearing)
                {
                    response.Response = EResponse.Failed;
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.SSLargeFolderFinder, "Error while getting files of folder: " + ex.Message);
                response.Response = EResponse.Failed;
            }

            return response;
        }

        /// <summary>
        /// Reads a string of entries in the form path&gt;bool separated by '|'. The empty piece
        /// after the trailing '|' has no '&gt;' and is skipped by the length check. A duplicate
        /// path or a bad bool throws, is logged, and the paths read so far are returned.
        /// </summary>
        public FileFinderUserPathSelectionResponse GetUserPathSelection()
        {
            var paths = new Dictionary<string, bool>();
            try
            {
                if (RegistryBackend.ValueExists(Path.Combine(GlobalDefinitions.RegKey, "Tools"), "LargeFolderFinderUserPaths", false))
                {
                    var userPaths = RegistryBackend.GetValue(Path.Combine(GlobalDefinitions.RegKey, "Tools"), "LargeFolderFinderUserPaths", "", false).ToString().Split('|');
                    foreach (var userPath in userPaths)
                    {
                        var pathAndSelection = userPath.Split('>');
                        if (pathAndSelection.Length == 2)
                        {
                            // Convert.ToBoolean accepts the "True" and "False" text written by
                            // SaveUserPathSelection.
                            paths.Add(pathAndSelection.First(), Convert.ToBoolean(pathAndSelection.LastOrDefault()));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.SSLargeFolderFinder, "Error getting user paths from registry: " + ex.Message);
            }
            
            // An empty selection is returned as null rather than as an empty dictionary.
            return new FileFinderUserPathSelectionResponse
            {
                Response = EResponse.Ok,
                UserPathSelection = paths.Any() ? paths : null
            };
        }

        /// <summary>
        /// Writes the format GetUserPathSelection reads, e.g. one entry for "D:\" with true becomes
        /// "D:\&gt;True|". It answers Ok even when the write fails.
        /// </summary>
        public DefaultResponse SaveUserPathSelection(FileFinderUserPathSelectionArgs args)
        {
            string paths = "";
            try
            {
                foreach (var userPath in args.UserPathSelection)
                {
                    paths += $"{userPath.Key}>{userPath.Value}|";
                }
                RegistryBackend.SetValue(Path.Combine(GlobalDefinitions.RegKey, "Tools"), "LargeFolderFinderUserPaths", paths, RegistryValueKind.String, false);
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.SSLargeFolderFinder, "Error saving user paths to registry: " + ex.Message);
            }
            return new DefaultResponse
            {
                Response = EResponse.Ok
            };
        }

        /// <summary>
        /// Each scan builds a fresh file system; the progress handler is detached in finally so the
        /// instance stops reporting once loading ends or throws.
        /// </summary>
        private bool LoadFileSystems(List<string> searchPaths)
        {
            _mfs = new MultiDiskFileSystem();
            _mfs.OnProgress += OnMfsProgress;
            try
            {
                return _mfs.Load(searchPaths, FSItemFactory, FSLoaderFactory, out _allLocationsSucceeded);
            }
            finally
            {
                _mfs.OnProgress -= OnMfsProgress;
            }
        }

        private void OnMfsProgress(double percentage)
        {
            // Only loader callbacks take this lock; other writers of _progress do not.
            lock (this)
            {
                // Loader progress of 0 to 100 is scaled into 0 to 80, e.g. 50 becomes 40.
                _progress = Math.Min(80, percentage * 0.8); //space reserved for sub items reaches 80%
            }
        }

        /// <summary>
        /// Sums free space of ready fixed drives; an exception is logged and the sum reached so far
        /// is returned with Ok.
        /// </summary>
        public LargeFolderFinderAvailableSizeResponse GetAvailableSize()
        {
            var totalSize = 0L;
            try
            {
                
                var drives = DriveInfo.GetDrives();
                foreach (var drive in drives)
                {
                    if (drive.DriveType == DriveType.Fixed && drive.IsReady)
                    {
                        totalSize += drive.TotalFreeSpace;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(LogModule.SSLargeFolderFinder, e.Message);
            }
            
            return new LargeFolderFinderAvailableSizeResponse
            {
                Response = EResponse.Ok,
                TotalAvailableSize = totalSize
            };
        }

        // starts compression for folder with folderId
        public DefaultResponse StartCompressionForItem(LargeFolderFinderItemCompressionArgs args)
        {
            // return busy if task is not null
            if (_task != null)
            {
                return new DefaultResponse
                {
                    Response = EResponse.Busy
                };
            }
            
            // Needs _mfs from an earlier scan; the combined id holds both the item and its drive,
            // which is split out for the result keys and the NTFS lookup.
            _task = TaskFactory.Start("StartCompressionForItem", () =>
            {
                try
                {
                _cancelled = false;
                _progress = 0;

                var item = _mfs.Fetch(args.ItemIdWithDriveId);
                var driveId = MultiDiskFileSystem.GetDriveIdOfItemId(args.ItemIdWithDriveId);
                // If the item cannot be fetched, _compressSuccess is left unchanged.
                if (item != null)
                {
                    RunImpersonated(() =>
                    {
                        _compressSuccess = CompressItems(new List<IFSItem> { item }, args.CompressItem, args.Recursive, driveId);
                    });
                }
                
                _progress = 100;
                }
                finally
                {
                _task = null;
                }
            });

            return new DefaultResponse
            {
                Response = EResponse.Ok
            };
        }

        /// <summary>
        /// Hands out a result once and clears it, so a second call returns Failed until another
        /// compression finishes. It also resets _progress.
        /// </summary>
        public LargeFolderFinderCompressionResponse QueryLastCompressionResult()
        {
            _progress = 0;

            if (_compressSuccess != null)
            {
                var success = _compressSuccess;
                _compressSuccess = null;

                return new LargeFolderFinderCompressionResponse
                {
                    Response = EResponse.Ok,
                    CompressionSuccess = success
                };
            }
            return new LargeFolderFinderCompressionResponse
            {
                Response = EResponse.Failed
            };
        }

        /// <summary>
        /// Directories get the compression flag with zero bytes saved; files get the flag and
        /// report full size minus compressed size. With recursive set, all items below are handled
        /// in one non-recursive call and merged in. On cancel the results so far are returned and
        /// the flag is cleared.
        /// </summary>
        private Dictionary<long, Tuple<bool, long>> CompressItems(List<IFSItem> items, bool compress, bool recursive, long driveId)
        {
            var result = new Dictionary<long, Tuple<bool, long>>();
            if (items == null)
            {
                return result;
            }
            
            // Sum of the sizes in this call, which each item's progress share is measured against.
            double totalSize = items.Sum(x => x.Size);
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                var itemId = MultiDiskFileSystem.AddDriveIdToItemId(item.Id, driveId);
                var filePath = item.FullName;
                if (!string.IsNullOrEmpty(filePath))
                {
                    try
                    {
                        if (_cancelled)
                        {
                            _cancelled = false;
                            return result;
                        }
                        if (item.IsDirectory)
                        {
                            using (var dir = NativeFiles.GetDirectoryHandle(filePath))
                            {
                                var success = NativeFiles.SetDeviceIoCompression(dir, compress);
                                result[itemId] = new Tuple<bool, long>(success, 0);
                            }
                        }
                        else
                        {
                            using (var file = new StreamInfo(filePath).Open())
                            {
                                var success = NativeFiles.SetDeviceIoCompression(file.SafeFileHandle, compress);
                                var compressedSize = NativeFiles.GetCompressedFileSize(filePath);
                                var fileSize = (ulong)item.FullSize;
                                // Example: a 1000-byte file whose compressed size is 400 bytes
                                // saves 600 bytes.
                                var savedSpace = (long)(fileSize - compressedSize);
                                result[itemId] = new Tuple<bool, long>(success, savedSpace);
                            }
                        }

                        // Progress is added only in non-recursive calls, so a recursive item gets
                        // its progress from the nested call over its sub items.
                        if (recursive)
                        {
                            //add result list to existing result list
                            var subFiles = CompressItems(item.RecursiveSubItems, compress, false, driveId);
                            result = result.Concat(subFiles)
                                .ToDictionary(pair => pair.Key, pair => pair.Value);
                        }
                        else
                        {
                            var fileProgress = item.Size / totalSize * 100;
                            // An increment that would reach 100 is skipped, leaving 100 for the
                            // finishing task.
                            if (_progress + fileProgress < 100)
                                _progress += fileProgress;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(LogModule.SSLargeFolderFinder, $"Couldn't compress {filePath} ({compress}): {ex.Message}");
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Lists a folder's direct files with shares measured against its files entry, e.g. a 25 MB
        /// file in 100 MB of direct files gets 0.25. A folder with no files or an excluded path has
        /// no entry; the lookup throws and the caller gets Failed with an empty list.
        /// </summary>
        public LargeFolderFolderFilesResponse GetFilesOfFolder(LargeFolderFinderGetItemInfoArgs args)
        {
            try
            {
                var folderData = _filesOfAFolder[args.ItemIdWithDriveId];
                var item = _mfs.Fetch(args.ItemIdWithDriveId);
                var driveId = MultiDiskFileSystem.GetDriveIdOfItemId(args.ItemIdWithDriveId);
                // Capacity comes from the file count cached at scan time.
                var files = new List<LargeFolderInfo>((int) folderData.RecursiveFileCount);
                foreach (var file in item.Files)
                {
                    files.Add(new LargeFolderInfo
                    {
                        IsDirectory = false,
                        HasAccess = false, //not needed for files
                        Name = file.Name,
                        FullPath = file.FullName,
                        IsCompressed = file.Attributes.HasFlag(FileAttributes.Compressed),
                        IsCompressible = _ntfsDriveMapping[driveId],
                        ItemIdWithDriveId = MultiDiskFileSystem.AddDriveIdToItemId(file.Id, driveId),
                        RecursiveFileCount = 1,
                        Size = file.Size,
                        RecursiveSize = file.Size,
                        SizePercentage = file.Size == 0 ? 0 : (float)file.Size / folderData.RecursiveSize
                    });
                }

                return new LargeFolderFolderFilesResponse
                {
                    Files = files,
                    Response = EResponse.Ok
                };
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.SSLargeFolderFinder, "Error while getting files of folder: " + ex.Message);
                return new LargeFolderFolderFilesResponse
                {
                    Response = EResponse.Failed,
                    Files = new List<LargeFolderInfo> (0)
                };
            }
        }

        /// <summary>
        /// Joins the live file system item (name, path, access) with the sizes and child ids cached
        /// by the scan. Roots are never stored in _folders, so asking for a root fails here; roots
        /// are served by QueryScanResult.
        /// </summary>
        public LargeFolderGetInfoResponse GetFolderInfo(LargeFolderFinderGetItemInfoArgs args)
        {
            try
            {
                var item = _mfs.Fetch(args.ItemIdWithDriveId);
                var folderData = _folders[args.ItemIdWithDriveId];
                var driveId = MultiDiskFileSystem.GetDriveIdOfItemId(args.ItemIdWithDriveId);
                return new LargeFolderGetInfoResponse
                {
                    Response = EResponse.Ok,
                    Info = new LargeFolderInfo
                    {
                        IsRootDirectory = false,
                        IsDirectory = true,
                        HasAccess = IsAccessibleByUserImpersonated(item),
                        ItemIdWithDriveId = MultiDiskFileSystem.AddDriveIdToItemId(item.Id, driveId),
                        Name = item.FullNameParts.Last(),
                        FullPath = item.FullName,
                        IsCompressed =  folderData.IsCompressed,
                        IsCompressible =  folderData.IsCompressible,
                        Size = folderData.Size,
                        RecursiveSize = folderData.RecursiveSize,
                        SizePercentage = folderData.SizePercentage,
                        FileCount = folderData.FileCount,
                        RecursiveFileCount = folderData.RecursiveFileCount,
                        RecursiveFolderCount = folderData.RecursiveFolderCount,
                        Folders = _subFolders[args.ItemIdWithDriveId]
                    }
                };
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.SSLargeFolderFinder, "Error while getting last path of folder item: " + ex.Message);
                return new LargeFolderGetInfoResponse
                {
                    Response = EResponse.Failed,
                    Info = new LargeFolderInfo()
                };
            }
        }

        /// <summary>
        /// Mutable node shared by reference between the caches and the child lists built in
        /// CalcSubItems.
        /// </summary>
        private class LargeFolderData
        {
            //internal properties, do not export
            public string FullPath;

            public long ItemIdWithDriveId;

            public uint FileCount;
            public uint RecursiveFileCount;

            public long Size;
            public long RecursiveSize;

            public uint RecursiveFolderCount;

            public bool IsCompressed;
            public bool IsCompressible;

            public float SizePercentage;
        }

        /// <summary>
        /// Roots carry a display name; their FullPath is never set and stays null.
        /// </summary>
        private class LargeFolderRootData : LargeFolderData
        {
            public string Name { get; set; }
        }

        #endregion
    }
}
