/*
 * Scans chosen folders for zero-length files on behalf of a user session and deletes the ones the
 * caller selects, with each job running on a background task that callers poll. StartScan loads a
 * multi-disk file system into _mfs, DetectEmptyFiles filters its empty-file candidates into
 * _emptyFiles, and QueryScanResult hands them out. StartClean later resolves the chosen ids
 * through the same _mfs and deletes those files. _task serves as the busy flag, so a scan and a
 * clean cannot overlap, while _progress and _cancelled are shared between the polling calls and
 * the running task.
 */
using Dalrotia.Optimizer.Common.Native;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Common.Tools.FileAuthentication;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Threading;
using System.Threading.Tasks;
using TaskFactory = Dalrotia.SystemSpeedup.Core.Common.Library.TaskFactory;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class EmptyFileFinderServiceHost : HostBaseService, IEmptyFileFinderServiceHost
    {
        /// <summary>
        /// Set by Cancel and read between steps of a running scan or clean; each start resets it.
        /// </summary>
        private bool _cancelled;
        /// <summary>
        /// Non-null while a scan or clean runs; each job clears it when it ends, which is what lets
        /// the next start call through instead of getting Busy.
        /// </summary>
        private Task _task;
        /// <summary>
        /// Percent from 0 to 100 shown by QueryProgress: a scan maps file-system loading to 0–75
        /// and filtering to 78–100, and a clean shows the share of files deleted.
        /// </summary>
        private double _progress;
        private int _deletedFileCount;
        private IMultiFileSystem _mfs;
        private List<EmptyFile> _emptyFiles;
        /// <summary>
        /// Filled through the out parameter of the file-system load; QueryScanResult turns false
        /// into Failure while still returning any files found.
        /// </summary>
        private bool _allLocationsSucceeded;
        private const int _clusterSize = 4096;
        private readonly List<string> _excludedPaths = GetExcludedPaths().FindAll(p => p.Length > 0); // a folder this system lacks (empty path) would match every path

        [Dependency]
        public IRegistryBackend RegistryBackend { get; set; }

        [Dependency]
        public IExclusionListServiceHost ExclusionListService { get; set; }

        [Dependency]
        public IFileSystemLoaderFactory FSLoaderFactory { get; set; }

        [Dependency]
        public IFileSystemItemFactory FSItemFactory { get; set; }

        /// <summary>
        /// Any candidate whose path contains one of these folders, compared case-insensitively, is
        /// dropped in DetectEmptyFiles.
        /// </summary>
        private static List<string> GetExcludedPaths()
        {
            return new List<string>
            {
                Environment.GetFolderPath(Environment.SpecialFolder.Windows),
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                GetProgramFilesFolder()
            };
        }

        private static string GetProgramFilesFolder()
        {
            var programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

            //32bit on 64bit machine fix, Program Files returns with (x86) in the path
            if (programFiles.EndsWith("(x86)"))
            {
                // Only the space-prefixed suffix is removed, so C:\Program Files (x86) becomes
                // C:\Program Files and the 64-bit folder is excluded alongside ProgramFilesX86.
                programFiles = programFiles.Replace(" (x86)", "");
            }

            return programFiles;
        }

        /// <summary>
        /// Only raises the flag; the running task notices it at its next check, so
        /// QueryCancelStatus reports Cancelling until that task clears _task.
        /// </summary>
        public DefaultResponse Cancel()
        {
            _progress = 0;
            _cancelled = true;
            return new DefaultResponse
            {
                Response = EResponse.Success
            };
        }

        /// <summary>
        /// Reports Cancelled once no job is running, whether the job stopped through Cancel or
        /// finished normally.
        /// </summary>
        public DefaultResponse QueryCancelStatus()
        {
            return new DefaultResponse
            {
                Response = _task != null ? EResponse.Cancelling : EResponse.Cancelled
            };
        }

        /// <summary>
        /// Cancelled takes precedence over Completed, and Completed needs progress of exactly 100,
        /// which is set when a job finishes.
        /// </summary>
        public EmptyFileFinderProgressResponse QueryProgress()
        {
            return new EmptyFileFinderProgressResponse
            {
                Progress = _progress,
                Response = _cancelled ? EResponse.Cancelled : _progress == 100 ? EResponse.Completed : EResponse.None
            };
        }

        /// <summary>
        /// Needs a prior scan, because ids are resolved through the _mfs that StartScan loaded.
        /// Returns Success as soon as the task starts; the number of deleted files comes later from
        /// QueryCleanResult.
        /// </summary>
        public DefaultResponse StartClean(EmptyFileFinderStartCleanArgs args)
        {
            if (_task != null)
            {
                return new DefaultResponse
                {
                    Response = EResponse.Busy
                };
            }

            _progress = 0.0;
            _cancelled = false;
            _deletedFileCount = 0;

            // Denominator for progress. Each failed deletion lowers it, so progress measures
            // deletions against files that could be deleted. Example: with 4 ids and the first one
            // failing, progress is 0/3 after that step, then 1/3, 2/3 and 3/3.
            var totalFileCount = args.SelectedFileIds.Count;

            // Spread over the loop as 2000 / totalFileCount ms per file, so a run without failures
            // lasts about two seconds in total; for 4 files that is 500 ms each.
            const int totalSleepTime = 2000;
            _task = TaskFactory.Start(nameof(StartClean), () =>
            {
                foreach (var fileId in args.SelectedFileIds)
                {
                    var currentFileForLogging = string.Empty;

                    // A cancelled clean returns with _progress left at the 0 that Cancel set, not
                    // 100, and frees _task so a new job can start.
                    if (_cancelled)
                    {
                        Log.Info(LogModule.SUS, "Canceled empty file deletion");
                        _task = null;
                        return;
                    }

                    try
                    {
                        currentFileForLogging = _mfs.Fetch(fileId).FullName;

                        Log.Spam(LogModule.SUS, "Deleting empty file " + currentFileForLogging);

                        // The existence and exact-name checks run while the delete-access handle
                        // is held; a failing check throws, so the file is counted as failed.
                        using (FileLockHandle.SetDeleteAccess(currentFileForLogging))
                        {
                            if (!File.Exists(currentFileForLogging) || !FileSystemSecurityHelper.IsActualFileName(currentFileForLogging))
                            {
                                throw new FileNotFoundException("File not found");
                            }
                            File.Delete(currentFileForLogging);
                        }
                        ++_deletedFileCount;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(LogModule.SUS, "Error deleting empty file " + currentFileForLogging + ", exception: " + ex.Message);
                        --totalFileCount;
                    }

                    // Skipped once every file has failed, which keeps the progress division and
                    // the sleep from dividing by zero.
                    if (totalFileCount > 0)
                    {
                        // Capped below 100 so Completed is reported only after the loop ends.
                        _progress = Math.Min(99.99, (double)_deletedFileCount / (double)totalFileCount * 100.0);
                        Thread.Sleep(totalSleepTime / totalFileCount);
                    }
                }

                _progress = 100;
                _task = null;
            });

            return new DefaultResponse
            {
                Response = EResponse.Success
            };
        }

        /// <summary>
        /// Runs loading and detection on a background task as the caller's session: directly when
        /// this process already runs in args.SessionId, otherwise inside an impersonation of that
        /// session. Both branches perform the same steps.
        /// </summary>
        public DefaultResponse StartScan(EmptyFileFinderStartScanArgs args)
        {
            if (_task != null)
            {
                return new DefaultResponse
                {
                    Response = EResponse.Busy
                };
            }

            _task = TaskFactory.Start(nameof(StartScan), () =>
            {
                try
                {
	            // State is reset inside the task, so the results of a previous scan stay readable
	            // until the new task begins.
	            _cancelled = false;
                _progress = 0;
                _emptyFiles = null;
                _allLocationsSucceeded = false;
                // Built before any impersonation and passed to DetectEmptyFiles to test read
                // access for that session's user.
                var userSecurity = new UserSecurity((uint)args.SessionId);

                if(Process.GetCurrentProcess().SessionId == args.SessionId)
                {
                    var mfsLoaded = false;

                    if (!_cancelled)
                    {
                        mfsLoaded = LoadFileSystems(args.SearchPaths);
                    }

                    if (!_cancelled && mfsLoaded)
                    {
                        DetectEmptyFiles(args, userSecurity);
                    }
                }
                else
                {
                    Impersonate.RunImpersonated((uint)args.SessionId, () =>
                    {
                        var mfsLoaded = false;

                        if (!_cancelled)
                        {
                            mfsLoaded = LoadFileSystems(args.SearchPaths);
                        }

                        if (!_cancelled && mfsLoaded)
                        {
                            DetectEmptyFiles(args, userSecurity);
                        }
                    });
                }
                
                }
                finally
                {
                // Runs even if loading or detection throws, so progress reaches 100 and _task is
                // freed; QueryScanResult then returns whatever _emptyFiles and
                // _allLocationsSucceeded hold.
                _progress = 100;
                _task = null;
                }
            });

            return new DefaultResponse
            {
                Response = EResponse.Success
            };
        }

        /// <summary>
        /// Narrows the file system's empty-file candidates of the requested types to files the user
        /// can read that are not hidden or system and still have zero length on disk, and stores
        /// them in _emptyFiles sorted by name.
        /// </summary>
        private void DetectEmptyFiles(EmptyFileFinderStartScanArgs args, UserSecurity userSecurity)
        {
            if (_cancelled)
            {
                return;
            }

            var potentialEmptyFiles = _mfs.GetEmptyFilesByType(args.FileTypes);

            _progress = 78;

            var filteredEmptyFiles = new List<BasicInfo>();

            // Trailing '*' wildcards are trimmed so entries work as plain path fragments in the
            // substring test below; a null response or list skips the user exclusion check.
            var userDefinedExclusionPaths = ExclusionListService.GetList(new GetExclusionListRequest {ExclusionType = ExclusionType.EmptyFileFinder})?.List?.Select(p => p.TrimEnd('*'));

            _progress = 79;

            foreach (var potentialEmptyFile in potentialEmptyFiles)
            {
                // All three filters use case-insensitive substring matching, so a candidate is
                // kept only if its path contains some search path and none of the excluded paths.
                if (!args.SearchPaths.Any(s => potentialEmptyFile.Path.ToLower().Contains(s.ToLower())))
                {
                    continue;
                }

                if (_excludedPaths.Any(s => potentialEmptyFile.Path.ToLower().Contains(s.ToLower())))
                {
                    continue;
                }

                if (userDefinedExclusionPaths != null && userDefinedExclusionPaths.Any(s => potentialEmptyFile.Path.ToLower().Contains(s.ToLower())))
                {
                    continue;
                }

                filteredEmptyFiles.Add(potentialEmptyFile);
            }

            _progress = 80;

            int analyzedFiles1 = 0;
            int analyzedFiles2 = 0;

            if (_cancelled)
            {
                return;
            }

            // Progress rises from 80 to 90 while EmptyFile records are built and from 90 to 100
            // during the length check. For example, 50 of 200 filtered files built gives 80 +
            // 50/200*10 = 82.5.
            _emptyFiles = filteredEmptyFiles.AsParallel()
                .Where(g => !g.Item.IsDirectory && (g.Attributes & (FileAttributes.Hidden | FileAttributes.System | FileAttributes.Directory)) == 0 && g.Item.WinApi != null)
                .Where(g => IsAccessibleByUser(g, userSecurity))
                .Select(g =>
                {
                    var item = g.Item;

                    var emptyFile = new EmptyFile
                    {
                        FileName = item.Name,
                        Size = item.Size,
                        Type = g.KnownType,
                        Id = g.ItemIdWithDriveId,
                        Path = g.Path,
                        ModifiedDate = item.WinApi.LastWriteTime
                    };

                    _progress = 80 + Math.Min(10, analyzedFiles1++ / (float)filteredEmptyFiles.Count * 10);

                    return emptyFile;
                })
                .Where(f =>
                {
                    try
                    {
                        _progress = 90 + Math.Min(10, analyzedFiles2++ / (float)filteredEmptyFiles.Count * 10);
                        // Rechecks the length on disk rather than relying on the loaded entry; a
                        // file that is no longer empty or cannot be read is dropped instead of
                        // failing the scan.
                        return new FileInfo(f.Path).Length == 0;
                    }
                    catch
                    {
                        return false;
                    }
                })
                .OrderBy(g => g.FileName)
                .ToList();

            _progress = 100;
        }

        /// <summary>
        /// Picks a DirectoryInfo or a FileInfo according to the entry's kind and asks whether the
        /// session's user has Read rights on it.
        /// </summary>
        private bool IsAccessibleByUser(BasicInfo fileInfo, UserSecurity userSecurity)
        {
            return (fileInfo.IsDirectory && userSecurity.HasAccess(new DirectoryInfo(fileInfo.Path), FileSystemRights.Read)) || (!fileInfo.IsDirectory && userSecurity.HasAccess(new FileInfo(fileInfo.Path), FileSystemRights.Read));
        }

        /// <summary>
        /// Creates a fresh file system on each scan, replacing the one that StartClean and
        /// FetchEmptyItemInfos use. The progress handler is detached in finally even if Load
        /// throws, and both the return value and the out flag come straight from Load.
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
        /// Maps load progress into 0–75 of the overall scan; for example, 60% loaded gives 45.
        /// </summary>
        private void OnMfsProgress(double percentage)
        {
            lock (this)
            {
                _progress = Math.Min(75, percentage * 0.75);
            }
        }

        /// <summary>
        /// Reading the result resets progress to 0, and an empty list is returned when no scan
        /// produced one.
        /// </summary>
        public EmptyFileFinderScanResultResponse QueryScanResult()
        {
            _progress = 0;
            return new EmptyFileFinderScanResultResponse
            {
                Response = _allLocationsSucceeded ? EResponse.Success : EResponse.Failure,
                EmptyFiles = _emptyFiles ?? new List<EmptyFile>()
            };
        }

        /// <summary>
        /// Returns NotInitialized until a scan has created _mfs, and Failure for an id that _mfs
        /// cannot resolve.
        /// </summary>
        public FetchEmptyItemInfosResponse FetchEmptyItemInfos(FetchEmptyItemInfosArgs args)
        {
            if (_mfs == null)
            {
                return new FetchEmptyItemInfosResponse
                {
                    Response = EResponse.NotInitialized
                };
            }

            var fileSystemInfo = _mfs.Fetch(args.FileId)?.WinApi;
            if (fileSystemInfo == null)
            {
                //Item not found, but should be when we have a valid FileSystem, hence failure
                return new FetchEmptyItemInfosResponse
                {
                    Response = EResponse.Failure
                };
            }

            return new FetchEmptyItemInfosResponse
            {
                Response = EResponse.Success,
                Path = fileSystemInfo.FullName,
                FileName = fileSystemInfo.Name,
                ModifiedDate = fileSystemInfo.LastWriteTime
            };
        }

        public EmptyFileFinderCleanResultResponse QueryCleanResult()
        {
            return new EmptyFileFinderCleanResultResponse
            {
                Response = EResponse.Success,
                CleanedCount = _deletedFileCount
            };
        }

        /// <summary>
        /// Parses the registry string path&gt;bool|path&gt;bool|. Segments that do not split into
        /// exactly two parts, such as the empty one after the trailing '|', are skipped; for
        /// example, C:\Docs&gt;True| yields {C:\Docs: true}. A duplicate path or a non-boolean
        /// value throws, which is logged and leaves the entries read so far.
        /// </summary>
        public FileFinderUserPathSelectionResponse GetUserPathSelection()
        {
            var emptyFileFinderUserPaths = new Dictionary<string, bool>();
            try
            {
                if (RegistryBackend.ValueExists(Path.Combine(GlobalDefinitions.RegKey, "Tools"), "EmptyFileFinderUserPaths"))
                {
                    var emptyFileFinderUserPathString = RegistryBackend.GetValue(Path.Combine(GlobalDefinitions.RegKey, "Tools"), "EmptyFileFinderUserPaths", "").ToString();

                    var pathsStringList = emptyFileFinderUserPathString.Split('|');

                    foreach (var pathString in pathsStringList)
                    {
                        var split = pathString.Split('>');
                        if (split.Length == 2)
                        {
                            emptyFileFinderUserPaths.Add(split.First(), Convert.ToBoolean(split.LastOrDefault()));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.SUS, "Error getting user paths from registry: " + ex.Message);
            }

            // An empty selection is returned as null, not as an empty dictionary.
            return new FileFinderUserPathSelectionResponse
            {
                Response = EResponse.Success,
                UserPathSelection = emptyFileFinderUserPaths.Any() ? emptyFileFinderUserPaths : null
            };
        }

        /// <summary>
        /// Writes the format GetUserPathSelection reads, with each pair followed by '|' and the
        /// boolean written as True or False. A registry error is only logged, and the response is
        /// Success in every case.
        /// </summary>
        public DefaultResponse SaveUserPathSelection(FileFinderUserPathSelectionArgs args)
        {
            var emptyFileFinderUserPathString = "";
            try
            {
                foreach (var keyValuePair in args.UserPathSelection)
                {
                    emptyFileFinderUserPathString += $"{keyValuePair.Key}>{keyValuePair.Value}|";
                }
                RegistryBackend.SetValue(Path.Combine(GlobalDefinitions.RegKey, "Tools"),
                    "EmptyFileFinderUserPaths", emptyFileFinderUserPathString, RegistryValueKind.String);
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.SUS, "Error saving user paths to registry: " + ex.Message);
            }
            return new DefaultResponse
            {
                Response = EResponse.Success
            };
        }
    }
}
