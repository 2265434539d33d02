/*
 * Keeps an in-memory index of one or more drives and answers filename searches against it for a
 * user session, with the work running in background tasks that callers check on by polling. Load
 * builds a multi-disk file system through the injected loader factories, and progress events from
 * it feed the load progress and drive list. Search matches against that index, keeps only results
 * outside the excluded folders that the session's user can read, and stores them. Callers then
 * poll progress, read file details and choose a sort order. Search needs a drive to be loaded
 * first, and Unload cancels all work and frees the index.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading.Tasks;

using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    /// <summary>
    /// Holds state across calls, so one load, one set of search results and one sort order are
    /// shared by every caller of the same instance.
    /// </summary>
    public class FileSearchServiceHost : HostBaseService, IFileSearchServiceHost
    {
        #region dependencies

        /// <summary>
        /// Unity fills these [Dependency] properties after construction, so none of them can be
        /// used from a constructor.
        /// </summary>
        [Dependency]
        public IRegistryBackend RegistryBackend { get; set; }

        [Dependency]
        public IExclusionListServiceHost ExclusionListService { get; set; }

        [Dependency]
        public IFileSystemLoaderFactory FSLoaderFactory { get; set; }

        [Dependency]
        public IFileSystemItemFactory FSItemFactory { get; set; }

        [Dependency]
        public ISettingsServiceHost Settings { get; set; }

        #endregion

        #region privates

        /// <summary>
        /// Replaced on each load and set to null by Unload; creation and event wiring happen under
        /// lock(this).
        /// </summary>
        private IMultiFileSystem _mfs;
        /// <summary>
        /// Percent from 0 to 100; reaches exactly 100 only at the end of the load task or on a NaN
        /// progress event, and the Complete status depends on that.
        /// </summary>
        private double _loadProgress;
        private double _searchProgress;
        private List<LoadedDrive> _loadedDrives;

        const long _minSize = 10 * 1024 * 1024; /* 10 MB */

        /// <summary>
        /// Set only by Unload and reset by Load; while true, loads and searches return early and
        /// the progress queries report Cancelled.
        /// </summary>
        private bool _cancelLoad = false;

        private Task _loadTask = null;
        private Task _searchTask = null;
        private long _items;
        private bool _allLocationsSucceeded;

        /// <summary>
        /// The result set of the last search; null before any search and after Unload, and empty
        /// after a cancelled or failed search.
        /// </summary>
        SearchFile[] _searchFiles = null;

        /// <summary>
        /// Set by every Search call so that a running search stops at its next check; the next
        /// queued search clears it when it starts.
        /// </summary>
        private bool _cancelSearch = false;

        /// <summary>
        /// Becomes true once the first drive has loaded, so searching can begin before the whole
        /// load has finished.
        /// </summary>
        private bool _anyFsLoaded = false;
        /// <summary>
        /// Single slot for a pending search: a newer Search call overwrites it, so only the latest
        /// arguments run.
        /// </summary>
        private FileSearchSearchArgs _nextSearch;
        /// <summary>
        /// Serializes the search scheduling tasks, so at most one search runs at a time.
        /// </summary>
        private object _searchLock = new object();

        private SearchOrder _order = SearchOrder.DateDesc;

        /// <summary>
        /// Default exclusion list, stored newline-joined as the ExcludedPaths setting default;
        /// Distinct removes a duplicate where two special folders resolve to the same path.
        /// </summary>
        private static List<string> GetExcludedPaths()
        {
            return new string[]
            {
                Environment.GetFolderPath(Environment.SpecialFolder.Windows),
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                GetProgramFilesFolder()
            }.Distinct().ToList();
        }

        /// <summary>
        /// In a 32-bit process ProgramFiles returns the "Program Files (x86)" folder; dropping the
        /// suffix gives the native folder, e.g. "C:\Program Files (x86)" becomes "C:\Program
        /// Files".
        /// </summary>
        private static string GetProgramFilesFolder()
        {
            var path = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            if (path.EndsWith("(x86)"))
                path = path.Replace(" (x86)", "");
            return path;
        }

        /// <summary>
        /// Tick values outside DateTime's range throw from the constructor; such items get
        /// DateTime.MinValue and sort first under DateAsc.
        /// </summary>
        private DateTime TicksToDateTime(long ticks)
        {
            try
            {
                return new DateTime(ticks);
            }
            catch (Exception)
            {
                return DateTime.MinValue;
            }
        }


        /// <summary>
        /// Boolean settings are stored as "1" or "0"; a null reply or a non-Ok response falls back
        /// to the default, and any other stored text reads as false.
        /// </summary>
        private bool GetSetting(string setting, bool enabledByDefault)
        {
            string def = enabledByDefault ? "1" : "0";

            var value = Settings.GetValue(new SettingsGetArgs()
            {
                Section = "FileSearch",
                Key = setting,
                Default = def,
                IgnoreCache = true
            });

            // IgnoreCache is set above, so each search reads the current setting value.
            return (value != null && value.Response == EResponse.Ok ? value.Value : def) == "1";
        }

        private void SearchFiles(FileSearchSearchArgs args, UserSecurity userSecurity)
        {
            if (_cancelLoad)
                return;

            // All filter settings are read again for each search, so changes take effect on the
            // next search without reloading.
            bool checkUserAccessibility = GetSetting("CheckUserAccessibility", true);
            bool useHidden = GetSetting("ShowHidden", false);
            bool useSystem = GetSetting("ShowSystem", false);

            var val = Settings.GetValue(new SettingsGetArgs()
            {
                Section = "FileSearch",
                Key = "ExcludedPaths",
                Default = string.Join("\n", GetExcludedPaths()),
                IgnoreCache = true
            });

            // A present but blank setting gives an empty list and so no exclusions, not the
            // defaults.
            var excludedPaths = val != null &&
                val.Response == EResponse.Ok &&
                !string.IsNullOrWhiteSpace(val.Value)
                    ? val.Value.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList()
                    : new List<string>(0);

            // The cancel callback lets the index enumeration stop once a newer Search or Unload
            // sets _cancelSearch.
            var paths = _mfs.EnumFileIdsByPattern(args.FolderPattern, args.FilePattern, args.AllWords, args.FilesOrFolders, args.IgnoreCase,
                args.InOrder, args.WholeWords, useSystem, useHidden, args.FileTypes, () => _cancelSearch);

            _searchProgress = 10;


            Log.Spam(LogModule.FileSearchServiceHost,
                $"SearchFiles created Linq and loaded exlusions {args.FolderPattern} {args.FilePattern}");
            

            try
            {
                _searchFiles =
                    paths
                    .AsParallel()
                    .Where(file =>
                    {
                        if (_cancelSearch)
                            return false;

                        // Exclusion is a case-insensitive substring test anywhere in the path:
                        // excluding "C:\Windows" also drops "C:\Windows.old\x.log" and
                        // "D:\backup\c:\windows\y".
                        return !excludedPaths.Any(s => file.item.Path.ToLower().Contains(s.ToLower())) &&
                               (!checkUserAccessibility || IsAccessibleByUser(file.item, userSecurity));
                    })
                    .Select(g => new SearchFile
                    {
                        FileName = g.item.Name,
                        Size = g.item.RecursiveSize,
                        Id = g.id,
                        Path = g.item.Path,
                        ModifiedDate = TicksToDateTime(g.item.Modified),
                        Attributes = g.item.Attributes
                    }).ToArray();
            }
            catch (Exception e)
            {
                Log.Warning(LogModule.FileSearchServiceHost, string.Format("SearchFiles error {0}", e));
                // Any failure in the parallel query yields an empty result instead of an
                // exception, so the progress queries still see an array.
                _searchFiles = new SearchFile[0];
            }

            if (_cancelSearch)
            {
                Log.Verbose(LogModule.FileSearchServiceHost, string.Format("SearchFiles canceled ({0}) {1} {2}", _searchFiles?.Length, args.FolderPattern, args.FilePattern));

                // Results found before a cancel are thrown away so that partial lists are never
                // shown.
                _searchFiles = new SearchFile[0];
            }
            else
            {
                _searchProgress = 99;
                Log.Verbose(LogModule.FileSearchServiceHost, string.Format("SearchFiles complete ({0}) {1} {2}", _searchFiles?.Length, args.FolderPattern, args.FilePattern));
            }
        }

        #region FileNames

        /// <summary>
        /// Read access is checked under the given session's security context; a directory is
        /// checked as DirectoryInfo and a file as FileInfo.
        /// </summary>
        private bool IsAccessibleByUser(IFSItem fileInfo, UserSecurity userSecurity)
        {
            string path = fileInfo.Path;
            while (true)
            {
                try
                {
                    bool isAccessible =
                        fileInfo.IsDirectory
                            ? userSecurity.HasAccess(new System.IO.DirectoryInfo(path), FileSystemRights.Read)
                            : userSecurity.HasAccess(new System.IO.FileInfo(path), FileSystemRights.Read);

                    return isAccessible;
                }
                catch (System.IO.PathTooLongException)
                {
                    // find max allowed path
                    string[] fragments = path.Split('\\');
                    // Counts the leading fragments whose joined length stays under 260 characters,
                    // then keeps one fewer. E.g. "C:" plus three 100-char folders: sums 0, 3, 104,
                    // 205 pass and 306 stops at i=4, so the path becomes "C:\a…\b…" (204 chars)
                    // and the check is tried again on that ancestor.
                    int i = 0;
                    while (i < fragments.Length && fragments.Take(i).Sum(p => p.Length + 1) < 260) i++;

                    path = string.Join("\\", fragments.Take(i - 1));
                }
                catch
                {
                    // Any other error, such as denied or missing paths, counts as not accessible
                    // and drops the item from results.
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns true only if the file system's Load reports success; _allLocationsSucceeded is
        /// filled by that call, and exceptions are logged and give false.
        /// </summary>
        private bool LoadFileSystems(List<string> searchPaths)
        {
            lock (this)
            {
                // The new instance is built and wired under lock(this) so Unload cannot detach
                // handlers or unload a half-wired object.
                _mfs = new MultiDiskFileSystem();
                _mfs.OnProgress += OnMfsProgress;
                _mfs.OnDriveLoaded += OnMfsDriveLoaded;
            }

            try
            {
                bool loaded = _mfs?.Load(searchPaths, FSItemFactory, FSLoaderFactory, out _allLocationsSucceeded) == true;
                _items = _mfs?.TotalItemCount ?? 0;
                return loaded;
            }
            catch (Exception e)
            {
                Log.Error(LogModule.LargeFiles, $"Error while loading file system: {e}");
                return false;
            }
            finally
            {
                // Handlers are detached whether the load succeeded or not, so later events no
                // longer change progress, but the loaded index stays in _mfs for searching.
                lock (this)
                {
                    if (_mfs != null)
                    {
                        _mfs.OnProgress -= OnMfsProgress;
                        _mfs.OnDriveLoaded -= OnMfsDriveLoaded;
                    }
                }
            }
        }

        private void OnMfsDriveLoaded()
        {
            // Rebuilt as a fresh list at each drive event, so QueryLoadProgress always returns a
            // full snapshot instead of a list being changed.
            _loadedDrives = _mfs.Drives.Select(d => new LoadedDrive
            {
                Root = d.Root,
                Items = d.Items
            }).ToList();

            _anyFsLoaded = true;
        }

        private void OnMfsProgress(double percentage)
        {
            lock (this)
            {
                // Scales so that loading never shows 100 before the task ends: 50 becomes 49.5,
                // and 101 becomes 99.99, capped at 99.9; NaN means done and jumps to 100.
                _loadProgress = double.IsNaN(percentage) ? 100 : Math.Min(99.9, percentage * 0.99);
            }
        }

        private void LoadFS(FileSearchLoadArgs args)
        {
            // Cleared before loading so searches are refused until a drive of this load is ready.
            _anyFsLoaded = false;
            if (!_cancelLoad)
                LoadFileSystems(args.SearchPaths);
        }

        private void SearchFS(FileSearchSearchArgs args, UserSecurity userSecurity)
        {
            if (_cancelLoad)
                return;

            // Without any loaded drive the search only logs, leaving the previous _searchFiles in
            // place.
            if (_anyFsLoaded)
            {
                try
                {
                    SearchFiles(args, userSecurity);
                }
                catch (Exception e)
                {
                    Log.Error(LogModule.FileSearchServiceHost | LogModule.LargeFiles, string.Format("Couldn't detect large files: {0}", e));
                }
            }
            else
            {
                Log.Warning(LogModule.FileSearchServiceHost | LogModule.LargeFiles, "No files loaded");
            }
        }

        #endregion 

        #endregion

        #region FileSearch

        /// <summary>
        /// Builds file system.
        /// </summary>
        public DefaultResponse Load(FileSearchLoadArgs args)
        {
            // A second Load while one is running is refused with Throttled. A load task that has
            // ended, also by an exception, no longer counts as running.
            if (_loadTask != null && !_loadTask.IsCompleted)
            {
                return new DefaultResponse
                {
                    Response = EResponse.Throttled
                };
            }

            _cancelLoad = false;

            _loadTask = Common.Library.TaskFactory.Start("Load", () =>
            {
                _loadProgress = 0;
                _allLocationsSucceeded = false;
                _items = 0;
                // UserSecurity is unused here; loading runs impersonated when the requesting
                // session differs from the service's own session.
                var userSecurity = new UserSecurity((uint)args.SessionId);
                if (Process.GetCurrentProcess().SessionId == args.SessionId)
                {
                    LoadFS(args);
                }
                else
                {
                    Impersonate.RunImpersonated((uint) args.SessionId, () => LoadFS(args));
                }

                // Set to 100 whether or not the load succeeded, so Complete only means the task
                // ended; _allLocationsSucceeded and the drive list tell about the outcome.
                _loadProgress = 100;
                _loadTask = null;
            });

            return new DefaultResponse
            {
                Response = EResponse.Ok
            };
        }

        /// <summary>
        /// Returns Ok at once; the search runs later, and a caller learns its result only by
        /// polling.
        /// </summary>
        public DefaultResponse Search(FileSearchSearchArgs args)
        {
            
            Log.Verbose(LogModule.FileSearchServiceHost, "Init search " + args.FolderPattern + " " + args.FilePattern);

            lock (this)
            {
                _searchProgress = 0;
                // Stops the running search and marks any queued search as outdated before the new
                // arguments are stored.
                _cancelSearch = true;

                _nextSearch = args; // save next search in case we we cancel first
            }
            
            Common.Library.TaskFactory.Start("Search", () =>
            {
                
                // Each call gets its own scheduling task, but the lock lets them through one at a
                // time, and each waits for the previous search task before starting the next.
                lock (_searchLock)
                {
                    Log.Spam(LogModule.FileSearchServiceHost, "await search");

                    _searchTask?.Wait();

                    Log.Spam(LogModule.FileSearchServiceHost, "trigger search");

                    _searchTask = Common.Library.TaskFactory.Start("Search", () =>
                    {
                        Log.Spam(LogModule.FileSearchServiceHost, "Run search");

                        // determine next search and make it our current search
                        FileSearchSearchArgs searchArgs;
                        lock (this)
                        {
                            // Taking and clearing the slot means that when several Search calls
                            // arrive quickly, the first scheduled task runs the latest arguments
                            // and the rest find null and return.
                            searchArgs = _nextSearch;
                            _nextSearch = null;
                            if (searchArgs == null)
                            {
                                // With nothing left to run the flag is reset so that later
                                // searches are not seen as cancelled.
                                _cancelSearch = false;
                                Log.Verbose(LogModule.FileSearchServiceHost, "No search");
                                return;
                            }
                        }

                        Log.Verbose(LogModule.FileSearchServiceHost, "Running search " + searchArgs.FolderPattern + " " + searchArgs.FilePattern);

                        _cancelSearch = false;
                        _searchProgress = 0;
                        _allLocationsSucceeded = false;
                        var userSecurity = new UserSecurity((uint)searchArgs.SessionId);
                        if (Process.GetCurrentProcess().SessionId == searchArgs.SessionId)
                        {
                            SearchFS(searchArgs, userSecurity);
                        }
                        else
                        {
                            Impersonate.RunImpersonated((uint)searchArgs.SessionId, () => SearchFS(searchArgs, userSecurity));
                        }

                        // Progress stays below 100 on cancel, so the queries do not report
                        // Complete for a dropped search.
                        if(!_cancelSearch)
                        {
                            _searchProgress = 100;
                            Log.Verbose(LogModule.FileSearchServiceHost, $"Finished search {searchArgs.FolderPattern} {searchArgs.FilePattern} -> {_searchFiles?.Length}");
                        }
                        else 
                        {
                            Log.Verbose(LogModule.FileSearchServiceHost, "Canceled search " + searchArgs.FolderPattern + " " + searchArgs.FilePattern);
                        }
                    });
                }
            });

            return new DefaultResponse
            {
                Response = EResponse.Ok
            };
        }

        /// <summary>
        /// Cancelled overrides everything, then exactly 100 means Complete and any other value
        /// Running.
        /// </summary>
        public FileSearchLoadProgressResponse QueryLoadProgress()
        {
            return new FileSearchLoadProgressResponse
            {
                Progress = _loadProgress,
                LoadedDrives = _loadedDrives,
                Response =
                    _cancelLoad ? EResponse.Cancelled :
                   (_loadProgress == 100 ? EResponse.Complete : EResponse.Running)
            }; ;
        }

        /// <summary>
        /// The status follows _cancelLoad, not _cancelSearch, so a search replaced by a newer one
        /// is reported as Running; the ids are sorted by the current _order.
        /// </summary>
        public FileSearchScanProgressResponse QuerySearchProgress()
        {
            return new FileSearchScanProgressResponse
            {
                Progress = _searchProgress,
                Response =
                    _cancelLoad ? EResponse.Cancelled :
                   (_searchProgress == 100 ? EResponse.Complete : EResponse.Running),
                FileIds = Ordered.ToList()
            }; ;
        }

        /// <summary>
        /// Linear lookup by id in the current results; File is null when the id is not in them or
        /// no search has run.
        /// </summary>
        public FileSearchGetFileResponse GetFile(FileSearchGetFileArgs args)
        {
            return new FileSearchGetFileResponse
            {
                Response =
                    _cancelLoad ? EResponse.Cancelled :
                   (_searchProgress == 100 ? EResponse.Complete : EResponse.Running),
                File = _searchFiles?.FirstOrDefault(f => f.Id == args.FileId)
            }; ;
        }

        /// <summary>
        /// Does nothing unless a drive was loaded; it then cancels both tasks and the loader, waits
        /// for the load task and frees the index, so a new Load must follow before searching.
        /// </summary>
        public DefaultResponse Unload()
        {
            Log.Verbose(LogModule.FileSearchServiceHost, "Unloading");

            if (_anyFsLoaded)
            {
                // cancel threads if still active
                _cancelSearch = true;
                _cancelLoad = true;
                FSLoaderFactory.Cancel();
                
                // Waiting before unloading keeps the load task from working on the file system
                // while it is being released.
                _loadTask?.Wait();

                // unload fs
                lock (this)
                {
                    if (_mfs != null)
                    {
                        Log.Verbose(LogModule.FileSearchServiceHost, "Unloading file system information");
                        _mfs.OnProgress -= OnMfsProgress;
                        _mfs.OnDriveLoaded -= OnMfsDriveLoaded;
                        _mfs.Unload();
                        _mfs = null;
                    }
                }

                _anyFsLoaded = false;
                _loadedDrives = null;
                _items = 0;
                _allLocationsSucceeded = false;
                _searchFiles = null;
            }

            return new DefaultResponse
            {
                Response = EResponse.Ok
            };
        }

        /// <summary>
        /// Recomputed on each read from _searchFiles; an order value not listed below falls back to
        /// file name ascending, and no results give an empty sequence.
        /// </summary>
        private IEnumerable<long> Ordered 
        {
            get
            {
                var c = _searchFiles?.OrderBy(i => i.FileName).Select(f => f.Id);
                switch (_order)
                {
                    case SearchOrder.FileNameAsc: c = _searchFiles?.OrderBy(i => i.FileName).Select(f => f.Id); break;
                    case SearchOrder.FileNameDesc: c = _searchFiles?.OrderByDescending(i => i.FileName).Select(f => f.Id); break;
                    case SearchOrder.FolderAsc: c = _searchFiles?.OrderBy(i => i.Path).Select(f => f.Id); break;
                    case SearchOrder.FolderDesc: c = _searchFiles?.OrderByDescending(i => i.Path).Select(f => f.Id); break;
                    case SearchOrder.SizeAsc: c = _searchFiles?.OrderBy(i => i.Size).Select(f => f.Id); break;
                    case SearchOrder.SizeDesc: c = _searchFiles?.OrderByDescending(i => i.Size).Select(f => f.Id); break;
                    case SearchOrder.DateAsc: c = _searchFiles?.OrderBy(i => i.ModifiedDate).Select(f => f.Id); break;
                    case SearchOrder.DateDesc: c = _searchFiles?.OrderByDescending(i => i.ModifiedDate).Select(f => f.Id); break;

                }
                return c ?? Enumerable.Empty<long>();
            }
        }

        /// <summary>
        /// The order is kept for later QuerySearchProgress calls as well as used for this reply.
        /// </summary>
        public FileSearchOrderResponse Order(FileSearchOrderArgs args)
        {
            _order = args.Order;

            return new FileSearchOrderResponse
            {
                Response = EResponse.Ok,
                FileIds = Ordered.ToList()
            };
        }
        #endregion
    }
}
