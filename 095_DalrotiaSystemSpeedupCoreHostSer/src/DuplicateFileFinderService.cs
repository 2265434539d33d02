/*
 * Finds and deletes duplicate files for a user session. A scan loads the search paths into a
 * multi-disk file system, takes candidate groups of equal size and type, filters them by path, and
 * narrows them with staged content hashes and a read-access check. A clean deletes the selected
 * items by id from that same loaded file system, so a scan must come first. Scan and clean run as
 * background tasks that share the `_task` busy flag, the `_cancelled` flag and the `_progress`
 * value that clients poll.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;
using Microsoft.Win32;
using Dalrotia.Optimizer.Common.Tools.FileAuthentication;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class DuplicateFileFinderService : HostBaseService, IDuplicateFileFinderServiceHost
    {
        /// <summary>
        /// Replaced by every scan and kept afterwards, so StartClean and FetchDuplicateItemInfos
        /// resolve ids against the most recent scan.
        /// </summary>
        private IMultiFileSystem _mfs;
        /// <summary>
        /// Percent from 0 to 100. Task code caps it at 99.99 until the task itself sets 100, so
        /// QueryProgress reports Completed only at the very end.
        /// </summary>
        private double _progress;
        /// <summary>
        /// Bytes of candidate files already settled in the hashing phase; worker threads add to it
        /// with Interlocked.
        /// </summary>
        private long _processedFileSize;
        /// <summary>
        /// Sum of all candidate sizes after path filtering; UpdateScanProgress divides by it.
        /// </summary>
        private long _totalFileSize;
        private long _deletedFileSize;
        /// <summary>
        /// Filled by the Load out parameter; QueryScanResult answers NOK when it is false.
        /// </summary>
        private bool _allLocationsSucceeded;
        private const int _clusterSize = 4096; // cluster size we hard code and don't measure it in the filesystem for now
        /// <summary>
        /// Set by Cancel and reset when a task starts; work stops only where the code checks it.
        /// </summary>
        private bool _cancelled;
        /// <summary>
        /// Non-null while a scan or clean runs, which makes StartScan and StartClean refuse with
        /// InvalidState; each task clears it in a finally block.
        /// </summary>
        private System.Threading.Tasks.Task _task;
        /// <summary>
        /// Null until detection finishes, and also when the load reports no change; QueryScanResult
        /// substitutes an empty list.
        /// </summary>
        private List<DuplicateFile> _duplicateFiles;
        /// <summary>
        /// Computed once per instance; entries are matched as case-insensitive substrings of file
        /// paths.
        /// </summary>
        private List<string> _excludedPaths = GetExcludedPaths().FindAll(p => p.Length > 0); // a folder this system lacks (empty path) would match every path

        [Dependency]
        public IRegistryBackend RegistryBackend { get; set; }

        [Dependency]
        public IFileSystemLoaderFactory FSLoaderFactory { get; set; }

        [Dependency]
        public IFileSystemItemFactory FSItemFactory { get; set; }

        [Dependency]
        public IExclusionListServiceHost ExclusionListService { get; set; }

        /// <summary>
        /// System folders whose files are never reported as duplicates.
        /// </summary>
        private static List<string> GetExcludedPaths()
        {
            var excludedPaths = new List<string>
            {
                Environment.GetFolderPath(Environment.SpecialFolder.Windows),
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                GetProgramFilesFolder(),
            };

            return excludedPaths;
        }

        /// <summary>
        /// When ProgramFiles resolves to the x86 folder, this gives the native one, e.g.
        /// "C:\Program Files (x86)" becomes "C:\Program Files", so both folders end up in the
        /// excluded list.
        /// </summary>
        private static string GetProgramFilesFolder()
        {
            string result = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

            if (result.EndsWith("(x86)"))
            {
                result = result.Replace(" (x86)", "");
            }

            return result;
        }

        /// <summary>
        /// Only raises the flag; a running task stops at its next check. Progress goes to 0, so
        /// QueryProgress shows Cancelled at 0.
        /// </summary>
        public DefaultResponse Cancel()
        {
            _progress = 0;
            _cancelled = true;
            return new DefaultResponse { Response = EResponse.Response_OK };
        }

        public DefaultResponse QueryCancelStatus()
        {
            var result = new DefaultResponse();
            // Cancelling while a task still holds `_task`, Cancelled once it has cleared it.
            result.Response = _task != null ? EResponse.Response_Cancelling : EResponse.Response_Cancelled;
            return result;
        }

        public DuplicateFileFinderProgressResponse QueryProgress()
        {
            return new DuplicateFileFinderProgressResponse
            {
                Progress = _progress,
                Response = _cancelled ? EResponse.Response_Cancelled : (_progress == 100 ? EResponse.Response_Completed : EResponse.Response_InProgress)
            };
        }

        /// <summary>
        /// Deletes the chosen ids as the session user and returns at once; progress is measured in
        /// deleted bytes.
        /// </summary>
        public DefaultResponse StartClean(DuplicateFileFinderStartCleanArgs args)
        {
            if (_task != null)
            {
                return new DefaultResponse { Response = EResponse.Response_NOK_InvalidState };
            }

            _progress = 0;
            _cancelled = false;
            _deletedFileSize = 0;
            long totalFileSize = 0;
            // The pause is spread over the items: with 4 files the loop sleeps 500 ms after each,
            // about 2 s in total. An empty selection never enters the loop, so itemCount 0 is
            // never a divisor.
            int totalSleepTime = 2000;
            int itemCount = args.SelectedFileIds.Count;

            _task = TaskFactory.Start("StartClean", () =>
            {
                try
                {
                Impersonate.RunImpersonated((uint)args.SessionId, () =>
                {
                    // The first pass fetches every item and sums the sizes so progress has a
                    // denominator before anything is deleted. A repeated id makes Add throw before
                    // any file is removed.
                    Dictionary<long, IFSItem> selectedFilesMap = new Dictionary<long, IFSItem>();
                    foreach (var fileId in args.SelectedFileIds)
                    {
                        IFSItem fsi = _mfs.Fetch(fileId);
                        selectedFilesMap.Add(fileId, fsi);
                        totalFileSize += fsi.Size;
                    }
                    foreach (var fileId in args.SelectedFileIds)
                    {
                        string fileName = "";
                        // The return leaves only the impersonated lambda; the outer code still
                        // sets 100, but QueryProgress reports Cancelled because it checks the flag
                        // first.
                        if (_cancelled)
                        {
                            Log.Info(LogModule.DuplicateFinder, "Canceled duplicate file deletion", false);
                            _task = null;
                            return;
                        }
                        try
                        {
                            fileName = selectedFilesMap[fileId].FullName;
                            Log.Spam(LogModule.DuplicateFinder, "Deleting duplicate file " + fileName);
                            // The existence and real-name checks run inside the using block, so
                            // the handle stays open through those checks and the delete.
                            using (var accessHandle = FileLockHandle.SetDeleteAccess(fileName))
                            {
                                if (!File.Exists(fileName) || !FileSystemSecurityHelper.IsActualFileName(fileName))
                                {
                                    // Throwing sends a missing file through the same catch, which
                                    // logs it and drops its size from the total.
                                    throw new FileNotFoundException("File not found");
                                }
                                File.Delete(fileName);
                            }
                            _deletedFileSize += selectedFilesMap[fileId].Size;
                        }
                        catch (Exception e)
                        {
                            Log.Error(LogModule.DuplicateFinder, "Error deleting duplicate file " + fileName + ", exception: " + e.Message);
                            // Dropping the failed size keeps the goal reachable: with three
                            // 100-byte files of which one fails, the total becomes 200, and
                            // deleting the other two reaches 99.99.
                            totalFileSize -= selectedFilesMap[fileId].Size;
                        }
                        _progress = Math.Min(99.99, _deletedFileSize / (double)totalFileSize * 100);
                        Thread.Sleep(totalSleepTime / itemCount);
                    }
                });
                _progress = 100;
                }
                finally
                {
                    // Runs even when the task throws, so a later scan or clean can start.
                    _task = null;
                }
            }, null);
            return new DefaultResponse { Response = EResponse.Response_OK };
        }

        /// <summary>
        /// Loads the search paths and then detects duplicates as the session user. It returns
        /// before the work is done; results come from QueryScanResult.
        /// </summary>
        public DefaultResponse StartScan(DuplicateFileFinderStartScanArgs args)
        {
            if (_task != null)
            {
                return new DefaultResponse { Response = EResponse.Response_NOK_InvalidState };
            }

            _task = TaskFactory.Start("StartScan", () =>
            {
                // These resets happen when the task body runs, not when StartScan returns.
                _cancelled = false;
                _progress = 0;
                _duplicateFiles = null;
                _allLocationsSucceeded = false;
                // Used later to drop files the session user cannot read.
                var userSecurity = new UserSecurity((uint)args.SessionId);
                Action scan = () =>
                {
                    bool filesystemChanged = false;
                    if (!_cancelled)
                    {
                        filesystemChanged = LoadFileSystems(args.SearchPaths);
                    }

                    // Detection runs only when Load reports a change; otherwise `_duplicateFiles`
                    // keeps the null set above.
                    if (!_cancelled & filesystemChanged)
                    {
                        DetectDuplicateFiles(args, userSecurity);
                    }
                };
                try
                {
                // Impersonation is skipped when the host already runs in the requested session.
                if (System.Diagnostics.Process.GetCurrentProcess().SessionId == args.SessionId)
                {
                    scan();
                }
                else
                {
                    Impersonate.RunImpersonated((uint)args.SessionId, scan);
                }
                // Also reached after a cancel; QueryProgress still reports Cancelled because it
                // checks the flag first.
                _progress = 100;
                }
                finally
                {
                    _task = null;
                }
            }, null);
            return new DefaultResponse { Response = EResponse.Response_OK };
        }

        /// <summary>
        /// Builds `_duplicateFiles`: path filtering, then staged hashing, an access check and
        /// conversion to DuplicateFile, largest size first.
        /// </summary>
        private void DetectDuplicateFiles(DuplicateFileFinderStartScanArgs args, UserSecurity userSecurity)
        {
            if (_cancelled)
            {
                return;
            }

            var potentialDuplicatesGroupedBySizeAndType = _mfs.DuplicatesBySizeAndType(1, args.FileTypes, args.IgnoreSmallFiles);
            // A trailing '*' is removed so each entry works as a substring, e.g. "C:\Temp\*"
            // becomes "C:\Temp\". When the service returns no list this is null and no file is
            // flagged.
            var excludedFileInfos = ExclusionListService.GetList(new GetExclusionListRequest { ExclusionType = ExclusionType.Host })?.List?.Select(p => p.TrimEnd('*'));
            var pathFilteredFiles = new List<List<BasicInfo>>();
            foreach (var filteredBySizeAndType in potentialDuplicatesGroupedBySizeAndType)
            {
                var pathFiltered = new List<BasicInfo>();
                foreach (var file in filteredBySizeAndType)
                {
                    // A file stays when its lower-cased path contains any search path and none of
                    // the system folders. These are substring tests, so a search path also matches
                    // when it appears in the middle of a path.
                    if ( args.SearchPaths.Any( s=>file.Path.ToLower().Contains(s.ToLower())) &&
                        !_excludedPaths.Any( s=>file.Path.ToLower().Contains(s.ToLower())))
                    {
                        // Files on the user's exclusion list stay in the group but are flagged, so
                        // they appear next to the copy that is not excluded.
                        if ((excludedFileInfos?.Any( s=>file.Path.ToLower().Contains(s.ToLower())) ?? false))
                        {
                            file.ExcludedButShown = true;
                        }
                        pathFiltered.Add(file);
                    }
                }
                // Groups holding only excluded files are dropped. Single-file groups pass here but
                // fall out at the first hash stage, which keeps only matches of two or more.
                if (pathFiltered.Any(i => !i.ExcludedButShown))
                {
                    // Add excluded after non-excluded, so first file is always the original and not what we already deleted
                    pathFilteredFiles.Add(pathFiltered.OrderBy(i => i.ExcludedButShown).ToList());
                }
            }
            _processedFileSize = 0;
            // Denominator for the 20 to 100 hashing range of the progress.
            _totalFileSize = pathFilteredFiles.Sum(g => g.Sum(f => f.Size));
            if (_cancelled)
            {
                return;
            }

            // Groups are processed in parallel and the cancel flag is tested between stages, so a
            // cancel drops the groups still pending. One size group can yield several hash
            // subgroups, which SelectMany flattens into separate results.
            _duplicateFiles = pathFilteredFiles.AsParallel()
                .Where(_ => !_cancelled)
                .Select(g => FilterSameSizeFiles(g))
                .Where(_ => !_cancelled)
                .Select(g => IsAccessibleByUser(g, userSecurity))
                .SelectMany(g => g)
                .Where(_ => !_cancelled)
                .Select(g =>
                {
                    // Name and size come from the first entry. Group order puts non-excluded files
                    // ahead of excluded ones.
                    var fsi = _mfs.Fetch(g.First().ItemIdWithDriveId);
                    return new DuplicateFile
                    {
                        FileName = fsi.Name,
                        Size = g.First().Size,
                        Type = g.First().KnownType,
                        Files = g.ToDictionary(bi => bi.ItemIdWithDriveId, bi => bi.ExcludedButShown),
                        Files2 = g.Select(bi => new DuplicateFileFile
                        {
                            Id = bi.ItemIdWithDriveId,
                            Path = bi.Path,
                            ExcludeButShown = bi.ExcludedButShown,
                            ModifiedDate = _mfs.Fetch(bi.ItemIdWithDriveId).WinApi?.LastWriteTime ?? DateTime.MinValue,
                        }).OrderBy(file => file.Path).ToList()
                    };
                })
                .Where(_ => !_cancelled)
                .OrderByDescending(g => g.Size)
                .ToList();
        }

        /// <summary>
        /// Hashes in stages: first 4 KB, one 4 KB block near the middle, the bytes after the last
        /// whole block, then the whole file. Each stage runs only on files that still match, and
        /// smaller files stop after fewer stages. reportProgress marks the last stage for that
        /// size, where every surviving file is counted.
        /// </summary>
        private List<List<BasicInfo>> FilterSameSizeFiles(List<BasicInfo> potentialDuplicatesGroupedBySizeAndType)
        {
            long size = potentialDuplicatesGroupedBySizeAndType.First().Size;
            // Files up to 4 KB stop after one stage: for a 3000-byte file the 4096-byte read ends
            // at end of file after 3000 bytes.
            bool reportProgress = size <= 4 * 1024;
            var duplicatesWithSameHash = FilterByHash(potentialDuplicatesGroupedBySizeAndType, 0, 4 * 1024, reportProgress);

            if (!reportProgress)
            {
                // For size 20000 there are 4 whole 4 KB blocks. mid is 4 / 2 * 4096 = 8192,
                // endSize is 20000 % 4096 = 3616, and end is 20000 - 3616 = 16384. Below 8 KB
                // mid is 4096, so the sample covers the rest of the file after its first 4 KB.
                reportProgress = size <= 8 * 1024;
                // For an exact multiple such as 16384, endSize is 0. The tail stage then reads
                // nothing and every file hashes to 0, so that stage splits no group.
                long endSize = size % (4 * 1024);
                int mid = Math.Max(1, (int)(size / (4 * 1024)) / 2) * _clusterSize;
                duplicatesWithSameHash = duplicatesWithSameHash.SelectMany(g => FilterByHash(g, mid, 4 * 1024, reportProgress)).ToList();

                if (!reportProgress)
                {
                    // Files up to 12 KB stop after the tail stage.
                    reportProgress = size <= 12 * 1024;
                    long end = size - endSize;
                    duplicatesWithSameHash = duplicatesWithSameHash.SelectMany(g => FilterByHash(g, end, endSize, reportProgress)).ToList();

                    if (!reportProgress)
                    {
                        // Larger files finish with a hash of the whole content, taken only for
                        // files that matched every sample.
                        duplicatesWithSameHash = duplicatesWithSameHash.SelectMany(g => FilterByHash(g, 0, size, true)).ToList();
                    }
                }
            }
            return duplicatesWithSameHash;
        }

        /// <summary>
        /// Splits a group by the hash of one sample and keeps only subgroups with two or more
        /// files. A null hash (missing, unreadable or cancelled) drops the file.
        /// </summary>
        private List<List<BasicInfo>> FilterByHash(List<BasicInfo> group, long start, long size, bool reportProgress)
        {
            var sameHash = group.GroupBy(f => GetFileHash(f, start, size, reportProgress)).Where(g => g.Key != null).Select(g => g.ToList()).ToList();
            // Before the last stage, a file left alone will never reach the stage that counts it,
            // so its size is counted here.
            if (!reportProgress)
            {
                //update the file size that are processed
                long filesProcessed = sameHash.Where(g => g.Count == 1).Sum(f => f.First().Size);
                System.Threading.Interlocked.Add(ref _processedFileSize, filesProcessed);
                UpdateScanProgress();
            }
            sameHash = sameHash.Where(g => g.Count > 1).ToList();
            return sameHash;
        }

        /// <summary>
        /// Returns null for a file that cannot be compared. The sample is read in chunks of up to 4
        /// KB, each folded into the running hash.
        /// </summary>
        private long? GetFileHash(BasicInfo file, long start, long size, bool reportProgress)
        {
            if (_cancelled)
            {
                return null;
            }

            int hash = 0;
            try
            {
                // The buffer is 4 KB at most; a smaller sample gets an exactly sized buffer, so a
                // 3000-byte sample reads into 3000 bytes.
                byte[] content = new byte[Math.Min(1024 * 4, size)];
                string sFile = file.Path;
                if (!File.Exists(sFile))
                {
                    // A vanished file still counts as processed, so the progress can reach its
                    // end.
                    System.Threading.Interlocked.Add(ref _processedFileSize, file.Size);
                    UpdateScanProgress();
                    return null;
                }
                // The stream starts at the start offset, and reading stops
                // after at least size bytes or at end of file.
                using (FileStream fs = new FileStream(sFile, FileMode.Open, FileAccess.Read))
                {
                    fs.Seek(start, SeekOrigin.Begin);
                    long readBytes = 0;
                    while (readBytes < size)
                    {
                        var length = fs.Read(content, 0, content.Length);
                        if (length == 0)
                        {
                            break;
                        }
                        readBytes += length;
                        hash = GetHashCode(content, hash);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(LogModule.DuplicateFinder, "Error getting file hash: " + e.Message);
                System.Threading.Interlocked.Add(ref _processedFileSize, file.Size);
                UpdateScanProgress();
                return null;
            }
            // Only the last stage counts surviving files, so each file's size is added once.
            if (reportProgress)
            {
                System.Threading.Interlocked.Add(ref _processedFileSize, file.Size);
                UpdateScanProgress();
            }

            return hash;
        }

        /// <summary>
        /// Multiplies the running value by 33, since (h &lt;&lt; 5) + h equals h * 33, and XORs in
        /// each 32-bit word in machine byte order; overflow wraps. Example: prevHash 1 and word 2
        /// give 33 ^ 2 = 35. Chaining prevHash across calls makes chunk order matter.
        /// </summary>
        private unsafe int GetHashCode(byte[] toHash, int prevHash)
        {
            fixed (byte* ptr = toHash)
            {
                int* ptr2 = (int*)ptr;
                int num = toHash.Length / 4;
                for (int i = 0; i < num; i++)
                {
                    prevHash = (prevHash << 5) + prevHash ^ *ptr2;
                    ptr2++;
                }
                // The 1 to 3 leftover bytes are packed with the earliest byte highest: 0x01, 0x02,
                // 0x03 become 0x010203.
                switch (toHash.Length % 4)
                {
                    case 1:
                        prevHash = (prevHash << 5) + prevHash ^ toHash[toHash.Length - 1];
                        break;
                    case 2:
                        prevHash = (prevHash << 5) + prevHash ^ ((toHash[toHash.Length - 2] << 8) + toHash[toHash.Length - 1]);
                        break;
                    case 3:
                        prevHash = (prevHash << 5) + prevHash ^ ((toHash[toHash.Length - 3] << 16) + (toHash[toHash.Length - 2] << 8) + toHash[toHash.Length - 1]);
                        break;
                }
                return prevHash;
            }
        }

        /// <summary>
        /// Keeps only the entries the session user may read, checking directories and files with
        /// their own info type. Groups left empty are removed, while a group left with one file
        /// remains.
        /// </summary>
        private List<List<BasicInfo>> IsAccessibleByUser(List<List<BasicInfo>> duplicateFilesGrouped, UserSecurity userSecurity)
        {
            return duplicateFilesGrouped
                .Select(duplicateFileGroup => duplicateFileGroup.Where(duplicateFile => (duplicateFile.IsDirectory
                                                                                         && userSecurity.HasAccess(new DirectoryInfo(duplicateFile.Path), FileSystemRights.Read))
                                                                                        || (!duplicateFile.IsDirectory
                                                                                            && userSecurity.HasAccess(new FileInfo(duplicateFile.Path), FileSystemRights.Read))).ToList())
                .Where(accessibleDuplicateFiles => accessibleDuplicateFiles.Any())
                .ToList();
        }

        /// <summary>
        /// Maps settled bytes onto the 20 to 100 range: 50 MB of 200 MB gives 20 + 0.25 × 80 = 40.
        /// The lock serializes writers from the parallel workers and the load callback.
        /// </summary>
        private void UpdateScanProgress()
        {
            //report only a part of the progress here since this would be the task of the virtual filesystem loader
            lock (this)
            {
                _progress = Math.Min(99.99, 20 + _processedFileSize / (double)_totalFileSize * 80);
            }
        }

        /// <summary>
        /// Each scan builds a new file system. The handler is detached in finally even when Load
        /// throws, and Load's result decides whether detection runs.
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

        /// <summary>
        /// The load fills 0 to 20: a 50 percent load shows 10.
        /// </summary>
        private void OnMfsProgress(double percentage)
        {
            lock (this)
            {
                _progress = Math.Min(20, percentage * 0.2);
            }
        }

        /// <summary>
        /// Reading the result resets the progress to 0. NOK means some location failed to load, but
        /// the duplicates found are still returned.
        /// </summary>
        public DuplicateFileFinderScanResultResponse QueryScanResult()
        {
            _progress = 0;
            return new DuplicateFileFinderScanResultResponse
            {
                Response = _allLocationsSucceeded ? EResponse.Response_OK : EResponse.Response_NOK,
                DuplicateFiles = _duplicateFiles ?? new List<DuplicateFile>()
            };
        }

        /// <summary>
        /// NotInitialized before any scan; NOK when the id is unknown or the item has no WinApi
        /// information.
        /// </summary>
        public FetchDuplicateItemInfosResponse FetchDuplicateItemInfos(FetchDuplicateItemInfosArgs args)
        {
            if (_mfs == null)
            {
                return new FetchDuplicateItemInfosResponse
                {
                    Response = EResponse.Response_NOK_NotInitialized
                };
            }
            var fsi = _mfs.Fetch(args.FileId)?.WinApi;
            if (fsi == null)
            {
                return new FetchDuplicateItemInfosResponse
                {
                    Response = EResponse.Response_NOK
                };
            }

            return new FetchDuplicateItemInfosResponse
            {
                Response = EResponse.Response_OK,
                Path = fsi.FullName,
                FileName = fsi.Name,
                ModifiedDate = fsi.LastWriteTime
            };
        }

        /// <summary>
        /// Sums free space on fixed, ready drives. An exception stops the sum where it happened and
        /// still answers OK. CleanedSize reflects the last clean.
        /// </summary>
        public DuplicateFileFinderCleanResultResponse QueryCleanResult()
        {
            long freeSpace = 0;
            try
            {
                foreach (DriveInfo info in DriveInfo.GetDrives())
                {
                    if (info.DriveType == DriveType.Fixed && info.IsReady)
                    {
                        freeSpace += info.TotalFreeSpace;
                    }
                }
            }
            catch(Exception e)
            {
                Log.Warning(LogModule.DuplicateFinder, e.Message);
            }
            return new DuplicateFileFinderCleanResultResponse
            {
                Response = EResponse.Response_OK,
                CleanedSize = _deletedFileSize,
                TotalAvailableSize = freeSpace,
            };
        }

        /// <summary>
        /// The stored format is "path&gt;bool|path&gt;bool|": "C:\Users&gt;True|D:\Data&gt;False|"
        /// gives two entries. The empty piece after the last '|' and any path containing '&gt;'
        /// fail the two-part check and are skipped.
        /// </summary>
        public FileFinderUserPathSelectionResponse GetUserPathSelection()
        {
            Dictionary<string, bool> pathSelection = new Dictionary<string, bool>();
            try
            {
                if (RegistryBackend.ValueExists(Path.Combine(GlobalDefinitions.RegKey, "Tools"), "DuplicateFinderUserPaths", false))
                {
                    var paths = RegistryBackend.GetValue(Path.Combine(GlobalDefinitions.RegKey, "Tools"), "DuplicateFinderUserPaths", "", false).ToString().Split('|');
                    foreach (var path in paths)
                    { //separator between the path and the selection checkbox state is ">"
                        var keyValue = path.Split(new char[] { '>' });
                        if (keyValue.Length == 2)
                        {
                            // A repeated path or a value that is not a boolean throws; the catch
                            // logs it and keeps the entries read so far.
                            pathSelection.Add(keyValue.First(), Convert.ToBoolean(keyValue.LastOrDefault()));
                        }
                    }               
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.DuplicateFinder, "Error getting user paths from registry: " + e.Message);
            }

            return new FileFinderUserPathSelectionResponse
            {
                Response = EResponse.Response_OK,
                UserPathSelection = pathSelection.Any() ? pathSelection : null,
            };
        }

        /// <summary>
        /// Writes each entry with a trailing '|', which the reader skips. The answer is OK even
        /// when the write fails, which is only logged.
        /// </summary>
        public DefaultResponse SaveUserPathSelection(FileFinderUserPathSelectionArgs args)
        {
            string paths = "";
            try
            {
                foreach (var kp in args.UserPathSelection)
                {   //format "path>is checked" separated by | 
                    paths = paths + $"{kp.Key}>{kp.Value}|";
                }
                RegistryBackend.SetValue(Path.Combine(GlobalDefinitions.RegKey, "Tools"), "DuplicateFinderUserPaths", paths, RegistryValueKind.String, false);
            }
            catch (Exception e)
            {
                Log.Error(LogModule.DuplicateFinder, "Error saving user paths to registry: " + e.Message);
            }
            return new DefaultResponse
            {
                Response = EResponse.Response_OK
            };
        }
    }
}
