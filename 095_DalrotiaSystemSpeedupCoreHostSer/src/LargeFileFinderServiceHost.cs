/*
 * Runs a large-file tool in two background phases. A scan loads file systems for the search paths
 * into a multi-file-system index, keeps files of at least 10 MiB of the requested types under
 * those paths, drops those under system folders, on the exclusion list or unreadable by the
 * requesting session's user, and stores them largest-first. A clean deletes chosen ids from that
 * result, using the _mfs index and the user security the scan stored, so a scan must come first.
 * Both phases share the _task slot, so only one runs at a time, and callers poll QueryProgress and
 * the result queries. Path selections persist in the registry as one delimited string.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Common.Tools.FileAuthentication;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TaskFactory = Dalrotia.SystemSpeedup.Core.Common.Library.TaskFactory;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class LargeFileFinderServiceHost : HostBaseService, ILargeFileFinderServiceHost
    {
        /// <summary>
        /// Replaced on every scan by LoadFileSystems and null until the first one; StartClean and
        /// FetchLargeItemInfos fetch items from whatever the last scan loaded.
        /// </summary>
        private IMultiFileSystem _mfs;
        /// <summary>
        /// Percent from 0 to 100, written by the background task and read by QueryProgress; a scan
        /// maps loading to 0–97, then sets 98, 99 and 100 while filtering.
        /// </summary>
        private double _progress;
        /// <summary>
        /// Bytes removed by the last clean, reported by QueryCleanResult until the next clean
        /// resets it.
        /// </summary>
        private long _deletedFileSize;
        /// <summary>
        /// 10 * 1024 * 1024 = 10,485,760 bytes, the lower size bound passed to
        /// GetLargeFilesBySizeAndType.
        /// </summary>
        private const long _minSize = 10 * 1024 * 1024;
        [Dependency]
        public IRegistryBackend RegistryBackend
        {
            get;
            set;
        }
        [Dependency]
        public IExclusionListServiceHost ExclusionListService
        {
            get;
            set;
        }
        [Dependency]
        public IFileSystemLoaderFactory FSLoaderFactory
        {
            get;
            set;
        }
        [Dependency]
        public IFileSystemItemFactory FSItemFactory
        {
            get;
            set;
        }

        #region excluded paths
        private List<string> _excludedPaths = GetExcludedPaths().FindAll(p => p.Length > 0); // a folder this system lacks (empty path) would match every path

        private static List<string> GetExcludedPaths()
        {
            return new List<string>
            {
                Environment.GetFolderPath(Environment.SpecialFolder.Windows),                        // C:\Windows
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),                // C:\Program Files (x86)
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),          // C:\ProgramData
                GetProgramFilesFolder()                                                              // C:\Program Files
            };
        }

        private static string GetProgramFilesFolder()
        {
            // A 32-bit process on 64-bit Windows gets the x86 folder here, so stripping " (x86)"
            // yields the native folder, e.g. "C:\Program Files (x86)" becomes "C:\Program Files".
            string programFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            if (programFilesPath.EndsWith("(x86)"))
            {
                programFilesPath = programFilesPath.Replace(" (x86)", "");
            }
            return programFilesPath;
        }
        #endregion excludedPaths

        #region interface
        /// <summary>
        /// Set by Cancel and checked between scan steps and before each delete; both Start methods
        /// clear it again.
        /// </summary>
        bool _cancelled;

        /// <summary>
        /// Non-null while a scan or clean runs; both Start methods return ServiceBusy while it is
        /// set, and each task clears it when done.
        /// </summary>
        Task _task;
        /// <summary>
        /// Out value of MultiDiskFileSystem.Load; stays false if loading threw or the scan was
        /// cancelled before loading, so QueryScanResult then reports Failed.
        /// </summary>
        bool _allLocationsSucceeded;
        List<LargeFile> _largeFiles;
        UserSecurity _scanUserSecurity;

        /// <summary>
        /// Only raises the flag; the running task stops at its next check, so QueryCancelStatus
        /// keeps reporting Cancelling until _task is cleared.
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

        public DefaultResponse QueryCancelStatus()
        {
            return new DefaultResponse
            {
                Response = _task == null ? EResponse.Cancelled : EResponse.Cancelling
            };
        }

        public LargeFileFinderProgressResponse QueryProgress()
        {
            return new LargeFileFinderProgressResponse
            {
                Progress = _progress,
                Response = _cancelled ? EResponse.Cancelled : _progress == 100 ? EResponse.Finished : EResponse.Busy
            };
        }

        public DefaultResponse StartClean(LargeFileFinderStartCleanArgs args)
        {
            if (_task != null)
            {
                return new DefaultResponse
                {
                    Response = EResponse.ServiceBusy
                };
            }

            _progress = 0;
            _cancelled = false;

            _deletedFileSize = 0;                               //deleted = size of the deleted large files
            long totalFileSize = 0;
            const int totalSleepTime = 2000;
            // Counts requested ids including duplicates and unfetchable ones; the pause after each
            // deleted file is 2000 / itemCount ms, e.g. 4 ids give 500 ms each.
            int itemCount = args.SelectedFileIds.Count;

            // Snapshots taken now; a file is deleted only if its id is in the last scan's result.
            var scannedFiles = _largeFiles ?? new List<LargeFile>();
            var scanUserSecurity = _scanUserSecurity;

            _task = TaskFactory.Start("StartClean", () =>       //delete files
            {
                var largeFiles = new Dictionary<long, IFSItem>();
                foreach (long fileId in args.SelectedFileIds)
                {
                    // All sizes are summed before any delete so progress has a fixed denominator
                    // from the start. An id that appears twice or fetches nothing is skipped.
                    var file = _mfs?.Fetch(fileId);
                    if (file == null || largeFiles.ContainsKey(fileId))
                    {
                        continue;
                    }
                    largeFiles.Add(fileId, file);
                    totalFileSize += file.Size;
                }

                foreach (long fileId in largeFiles.Keys)   //delete all selected large files
                {
                    string fileSystemItemName = "";
                    // Returns without setting progress to 100; bytes already deleted stay counted
                    // in _deletedFileSize.
                    if (_cancelled)
                    {
                        Log.Info(LogModule.FileFinder, "Canceled large file deletion");
                        _task = null;
                        return;
                    }
                    try
                    {
                        fileSystemItemName = largeFiles[fileId].FullName;
                        Log.Spam(LogModule.FileFinder, "Deleting large file " + fileSystemItemName);

                        // Deleting needs a stored scan user, the id in the last scan result and
                        // Delete rights for that user on the path; otherwise the exception sends
                        // the file down the same failure path as any other error.
                        if (scanUserSecurity == null
                            || !scannedFiles.Any(f => f.Id == fileId)
                            || !scanUserSecurity.HasAccess(new FileInfo(fileSystemItemName), System.Security.AccessControl.FileSystemRights.Delete))
                        {
                            throw new UnauthorizedAccessException("Access denied");
                        }

                        // Existence and the actual-name check are repeated while the handle from
                        // SetDeleteAccess is held, right before File.Delete.
                        using (FileLockHandle.SetDeleteAccess(fileSystemItemName))
                        {
                            if (!File.Exists(fileSystemItemName) || !FileSystemSecurityHelper.IsActualFileName(fileSystemItemName))
                            {
                                throw new FileNotFoundException("File not found");
                            }
                            File.Delete(fileSystemItemName);
                        }

                        //increse the global deleted progress with the item size
                        _deletedFileSize += largeFiles[fileId].Size;
                    }

                    catch (Exception e)
                    {
                        Log.Error(LogModule.FileFinder, "Error deleting large file " + fileSystemItemName + ", exception: " + e.Message);
                        // A failed file leaves the denominator, e.g. files of 100, 200 and 300 MB
                        // with the 200 failing: 100/600 → 100/400 = 25% → 400/400.
                        totalFileSize -= largeFiles[fileId].Size;
                    }

                    // Capped at 99.99 so that 100 is only reported once the task has finished.
                    _progress = Math.Min(99.99, ((double)_deletedFileSize / (double)totalFileSize) * 100);
                    Thread.Sleep(totalSleepTime / itemCount);
                }

                _progress = 100;
                _task = null;
            }, null);

            return new DefaultResponse
            {
                Response = EResponse.Ok
            };
        }

        public DefaultResponse StartScan(LargeFileFinderStartScanArgs args)
        {
            if (_task != null)
            {
                return new DefaultResponse
                {
                    Response = EResponse.ServiceBusy
                };
            }

            // The resets below happen inside the task, so QueryProgress may still show the
            // previous run's values briefly after this returns.
            _task = TaskFactory.Start("StartScan", () =>
            {
                try
                {
                //reset values
                _cancelled = false;
                _progress = 0;
                _largeFiles = null;
                _allLocationsSucceeded = false;

                // Kept in _scanUserSecurity so a later clean checks delete rights for the same
                // session's user.
                var userSecurity = new UserSecurity((uint)args.SessionId);
                _scanUserSecurity = userSecurity;

                #region scan method
                // A local function so it can run either directly or through
                // Impersonate.RunImpersonated; load failures and detection exceptions are logged,
                // not rethrown.
                void ScanMethod()
                {
                    bool fileSystemsLoaded = false;

                    if (!_cancelled)
                    {
                        fileSystemsLoaded = LoadFileSystems(args.SearchPaths);
                    }

                    //scan for the big chump of files
                    if (!_cancelled)
                    {
                        if (fileSystemsLoaded)
                        {
                            try
                            {
                                DetectLargeFiles(args, userSecurity);
                            }
                            catch (Exception e)
                            {
                                Log.Error(LogModule.FileFinder, string.Format("Couldn't detect large files: {0}", e));
                            }
                        }
                        else
                        {
                            Log.Warning(LogModule.FileFinder, "No files loaded");
                        }
                    }

                }
                #endregion scan method

                // No impersonation is needed when the service process already runs in the
                // requesting session.
                if (Process.GetCurrentProcess().SessionId == args.SessionId)
                {
                    ScanMethod();
                }
                else
                {
                    Impersonate.RunImpersonated(((uint)args.SessionId), ScanMethod);
                }

                }
                finally
                {
                // Runs even if impersonation or scanning throws, so the service never stays busy.
                _progress = 100;
                _task = null;
                }
            }, null);

            return new DefaultResponse
            {
                Response = EResponse.Ok
            };
        }

        private void DetectLargeFiles(LargeFileFinderStartScanArgs args, UserSecurity userSecurity)
        {
            if (_cancelled)
            {
                return;
            }
            // Candidates come from the whole loaded index, so the path filters below narrow them
            // to the requested locations.
            var largeFiles = _mfs.GetLargeFilesBySizeAndType(_minSize, args.FileTypes);

            var largeFilesInDirectory = new List<BasicInfo>();
            // Trailing '*' is trimmed from exclusion entries so they work as plain substrings,
            // e.g. "D:\Temp\*" becomes "D:\Temp\".
            var excludedList = ExclusionListService.GetList(new GetExclusionListRequest { ExclusionType = ExclusionType.LargeFileFinder })?.List?.Select(p => p.TrimEnd('*'));
            _progress = 98;
            foreach (var potentialLargeFile in largeFiles)
            {
                // All three tests are case-insensitive substring matches anywhere in the path, not
                // prefix matches: a file must contain a search path and no system or excluded
                // path.
                if (args.SearchPaths.Any(s => potentialLargeFile.Path.ToLower().Contains(s.ToLower())) &&
                    !_excludedPaths.Any(s => potentialLargeFile.Path.ToLower().Contains(s.ToLower())) &&
                    !(excludedList ?? Enumerable.Empty<string>()).Any(s => potentialLargeFile.Path.ToLower().Contains(s.ToLower()))
                )
                {
                    largeFilesInDirectory.Add(potentialLargeFile);
                }
            }
            _progress = 99;
            if (_cancelled)
            {
                return;
            }
            // Access checks run in parallel; the final OrderByDescending fixes the order, and
            // ModifiedDate falls back to DateTime.MinValue when the item has no WinApi data.
            _largeFiles = largeFilesInDirectory.AsParallel().Where(g => IsAccessibleByUser(g, userSecurity)).Select(g =>
            {
                var item = _mfs.Fetch(g.ItemIdWithDriveId);
                return new LargeFile()
                {
                    FileName = item.Name,
                    Size = g.Size,
                    Type = g.KnownType,
                    Id = g.ItemIdWithDriveId,
                    Path = g.Path,
                    ModifiedDate = item.WinApi?.LastWriteTime ?? DateTime.MinValue
                };
            }).OrderByDescending(g => g.Size).ToList();
            _progress = 100;
        }

        private bool IsAccessibleByUser(BasicInfo fileInfo, UserSecurity userSecurity)
        {
            // Read rights are checked on a DirectoryInfo or a FileInfo depending on IsDirectory.
            return (fileInfo.IsDirectory && userSecurity.HasAccess(new DirectoryInfo(fileInfo.Path), System.Security.AccessControl.FileSystemRights.Read))
                || (!fileInfo.IsDirectory && userSecurity.HasAccess(new FileInfo(fileInfo.Path), System.Security.AccessControl.FileSystemRights.Read));
        }

        private bool LoadFileSystems(List<string> searchPaths)
        {
            // A new index is built each time, so the previous scan's items are gone even if this
            // load fails; the progress handler is detached in finally.
            _mfs = new MultiDiskFileSystem();
            _mfs.OnProgress += OnMfsProgress;
            try
            {
                return _mfs.Load(searchPaths, FSItemFactory, FSLoaderFactory, out _allLocationsSucceeded);
            }
            catch (Exception e)
            {
                Log.Error(LogModule.FileFinder, string.Format("Error while loading file system: {0}", e));
                return false;
            }
            finally
            {
                _mfs.OnProgress -= OnMfsProgress;
            }
        }

        private void OnMfsProgress(double percentage)
        {
            lock (this)
            {
                // Load progress is scaled into 0–97, e.g. 50% becomes 48.5, leaving 98–100 for
                // filtering.
                _progress = Math.Min(97, (percentage * 0.97));
            }
        }

        /// <summary>
        /// Resets progress to 0 and reports Failed when not all locations loaded, yet still returns
        /// whatever files were found.
        /// </summary>
        public LargeFileFinderScanResultResponse QueryScanResult()
        {
            _progress = 0;
            return new LargeFileFinderScanResultResponse
            {
                Response = _allLocationsSucceeded ? EResponse.Ok : EResponse.Failed,
                LargeFiles = _largeFiles ?? new List<LargeFile>()
            };
        }

        public FetchLargeItemInfosResponse FetchLargeItemInfos(FetchLargeItemInfosArgs args)
        {
            // Before any scan there is no index to fetch from; an unknown id or an item without
            // WinApi data gives Failed.
            if (_mfs == null)
            {
                return new FetchLargeItemInfosResponse
                {
                    Response = EResponse.MissingObligatoryValue
                };
            }

            var fileInfo = _mfs.Fetch(args.FileId)?.WinApi;
            if (fileInfo == null)
            {
                return new FetchLargeItemInfosResponse
                {
                    Response = EResponse.Failed
                };
            }
            return new FetchLargeItemInfosResponse
            {
                Response = EResponse.Ok,
                Path = fileInfo.FullName,
                FileName = fileInfo.Name,
                ModifiedDate = fileInfo.LastWriteTime
            };
        }

        public LargeFileFinderCleanResultResponse QueryCleanResult()
        {
            //total size available
            long totalAvailableSpace = 0;
            try
            {
                // Sums free space of ready fixed drives only; an enumeration error is logged and
                // the partial sum is still returned with Ok.
                foreach (DriveInfo info in DriveInfo.GetDrives())
                {
                    if (info.DriveType == DriveType.Fixed && info.IsReady)
                    {
                        totalAvailableSpace += info.TotalFreeSpace;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.FileFinder, string.Format("Couldn't query clean results: {0}", ex));
            }
            return new LargeFileFinderCleanResultResponse
            {
                Response = EResponse.Ok,
                CleanedSize = _deletedFileSize,
                TotalAvailableSize = totalAvailableSpace
            };
        }

        public FileFinderUserPathSelectionResponse GetUserPathSelection()
        {
            var userPaths = new Dictionary<string, bool>();

            //get folder paths
            try
            {
                if (RegistryBackend.ValueExists(Path.Combine(GlobalDefinitions.RegKey, "Tools"), "LargeFileFinderUserPaths", false))
                {
                    //path>wascheckedlastime
                    string[] paths = RegistryBackend.GetValue(Path.Combine(GlobalDefinitions.RegKey, "Tools"), "LargeFileFinderUserPaths", "", false).ToString().Split('|');
                    foreach (var path in paths)
                    {
                        var pathSettings = path.Split('>');
                        if (pathSettings.Length == 2)
                        {
                            // A duplicate path or non-boolean value throws here; the catch logs
                            // it, and entries read before it are still returned.
                            userPaths.Add(pathSettings.First(), Convert.ToBoolean(pathSettings.LastOrDefault()));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.FileFinder, "Error getting user paths from registry: " + ex.Message);
            }

            return new FileFinderUserPathSelectionResponse
            {
                Response = EResponse.Ok,
                UserPathSelection = userPaths.Any() ? userPaths : null
            };
        }

        public DefaultResponse SaveUserPathSelection(FileFinderUserPathSelectionArgs args)
        {
            string userPaths = "";
            try
            {
                foreach (var pathSelection in args.UserPathSelection)
                {
                    // Writes the format GetUserPathSelection reads; bools are written as
                    // "True"/"False", which Convert.ToBoolean accepts. Errors are logged, and Ok
                    // is returned either way.
                    userPaths += string.Format("{0}>{1}|", pathSelection.Key, pathSelection.Value);
                }
                RegistryBackend.SetValue(Path.Combine(GlobalDefinitions.RegKey, "Tools"), "LargeFileFinderUserPaths", userPaths, RegistryValueKind.String, false);
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.FileFinder, "Error saving user paths to registry: " + ex.Message);
            }
            return new DefaultResponse
            {
                Response = EResponse.Ok
            };
        }
        #endregion interface
    }
}
