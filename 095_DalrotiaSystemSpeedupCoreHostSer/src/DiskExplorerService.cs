/*
 * Resolves a session user's well-known folders and reports each one's path, display name and icon.
 * It also measures folder sizes on background tasks. RequestFolderSize starts one size computation
 * per folder kind and tracks it in a shared dictionary. GetStatus is then polled for the result.
 * Both methods lock that dictionary, and GetFolder sets the backend's session id before every path
 * lookup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class DiskExplorerService : HostBaseService, IDiskExplorerServiceHost
    {
        #region member variables

        /// <summary>
        /// Holds one record per folder kind. A record is created on the first request and reused
        /// afterwards; records are never removed, so the last measured size stays available. The
        /// dictionary is also the lock object for RequestFolderSize and GetStatus.
        /// </summary>
        private readonly Dictionary<DiskExplorerFolder, Ongoing> _inProgress
            = new Dictionary<DiskExplorerFolder, Ongoing>();

        #endregion

        #region Dependencies

        [Dependency]
        public IUserModeHelperBackend UserModeHelperBackend { get; set; }

        #endregion

        /// <summary>
        /// Fails when the resolved path does not exist. This includes the empty string GetFolder
        /// returns for folder kinds it does not map.
        /// </summary>
        public DiskExplorerFolderInfoResponse GetFolderInfo(DiskExplorerFolderInfoArgs args)
        {
            var folder = GetFolder(args);
            if (!Directory.Exists(folder))
            {
                return new DiskExplorerFolderInfoResponse
                {
                    Response = EResponse.Failed
                };
            }

            var response = new DiskExplorerFolderInfoResponse
            {
                Response = EResponse.Success,
                Folder = args.Folder,
                Path = folder,
                DisplayName = ShFolder.GetDisplayName(folder),
                Icon = ShellIcon.GetIconBitmapBits(folder, 72)
            };

            Log.Info(LogModule.AppHost, "GetFolderInfo " + args.Folder + " -> " + response.Path +
                                        " -> "  + response.DisplayName + " iconsize: " +
                                        (response.Icon == null ? 0 : response.Icon.Length) + "");

            return response;
        }

        public DefaultResponse RequestFolderSize(DiskExplorerFolderInfoArgs args)
        {
            Log.Verbose(LogModule.AppHost, "RequestFolderSize " + args.Folder);

            // Finding or creating the record and setting InProgress happen under one lock, so two
            // requests for the same folder cannot both start a computation.
            lock (_inProgress)
            {
                if (!_inProgress.ContainsKey(args.Folder))
                {
                    _inProgress[args.Folder] = new Ongoing();
                }
                var info = _inProgress[args.Folder];

                if (info.InProgress)
                {
                    Log.Warning(LogModule.AppHost, "Busy " + args.Folder);
                    return new DefaultResponse
                    {
                        Response = EResponse.Busy
                    };
                }

                info.InProgress = true;
                // The task runs outside the lock. It clears InProgress only after Size has been
                // written.
                TaskFactory.Start("RequestFolderSize", () =>
                {
                    info.Folder = args.Folder;
                    var folder = GetFolder(args);
                    if (Directory.Exists(folder))
                    {
                        info.Size = DirectorySize(new DirectoryInfo(folder), true);
                    }
                    else
                    {
                        // -1 marks a folder that was missing when the size was measured, which
                        // keeps it apart from an empty folder, whose size is 0.
                        info.Size = -1;
                    }

                    Log.Info(LogModule.AppHost, "RequestFolderSize " + args.Folder + " -> " + info.Size);
                    info.InProgress = false;
                });
            }
            return new DefaultResponse
            {
                Response = EResponse.Success
            };
        }
        
        /// <summary>
        /// Returns NotDone if this folder was never requested, and Ongoing while its size is being
        /// computed. Otherwise it returns Success with the last computed size, which stays valid
        /// until the next request for that folder.
        /// </summary>
        public DiskExplorerFolderSizeResponse GetStatus(DiskExplorerFolderInfoArgs args)
        {
            lock (_inProgress)
            {
                if(!_inProgress.ContainsKey(args.Folder))
                {
                    Log.Warning(LogModule.AppHost, "GetStatus not requested " + args.Folder);
                    return new DiskExplorerFolderSizeResponse
                    {
                        Response = EResponse.NotDone
                    };
                }
                var info = _inProgress[args.Folder];

                if (info.InProgress)
                {
                    Log.Spam(LogModule.AppHost, "GetStatus in progress " + args.Folder);
                    return new DiskExplorerFolderSizeResponse
                    {
                        Response = EResponse.Ongoing
                    };
                }
                var response = new DiskExplorerFolderSizeResponse
                {
                    Response = EResponse.Success,
                    Folder = info.Folder,
                    Size = info.Size,
                };

                Log.Info(LogModule.AppHost, "GetStatus " + args.Folder + " -> " + response.Size, false);
                return response;
            }
        }


        /// <summary>
        /// Per-folder state shared between the background task and the status calls.
        /// </summary>
        private class Ongoing
        {
            public bool InProgress;
            public DiskExplorerFolder Folder;
            public long Size;
        }

        /// <summary>
        /// Recursively adds file lengths at this level to the totals of all subdirectories. For
        /// example, files of 100 and 200 bytes plus a subdirectory holding 50 bytes give 350. Any
        /// exception at one level is logged, and that level returns what it has added up so far.
        /// </summary>
        static long DirectorySize(DirectoryInfo dInfo, bool includeSubDir)
        {
            long totalSize = 0;
            try
            {
                // If file enumeration throws here, this level reports 0.
                totalSize = dInfo.EnumerateFiles().Sum(file => file.Length);

                if (includeSubDir)
                {
                    // Each subdirectory catches its own errors. If listing the subdirectories
                    // throws, only the 300 bytes of files from the example above are kept.
                    totalSize += dInfo.EnumerateDirectories().Sum(dir => DirectorySize(dir, true));
                }
            }

            catch (Exception e)
            {
                Log.Warning(LogModule.AppHost, string.Format("Cannot get director size for {0}: {1}", dInfo?.Name, e.Message));
            }

            return totalSize;
        }

        /// <summary>
        /// Sets SessionId on the shared backend before each lookup, so the path is resolved for
        /// that session's user.
        /// </summary>
        private string GetFolder(DiskExplorerFolderInfoArgs args)
        {
            UserModeHelperBackend.SessionId = args.SessionId;

            switch (args.Folder)
            {
                case DiskExplorerFolder.Desktop:
                    return UserModeHelperBackend.GetShlVar(Environment.SpecialFolder.Desktop);

                case DiskExplorerFolder.Documents:
                    return UserModeHelperBackend.GetShlVar(Environment.SpecialFolder.Personal);

                case DiskExplorerFolder.Music:
                    return UserModeHelperBackend.GetShlVar(Environment.SpecialFolder.MyMusic);

                case DiskExplorerFolder.Pictures:
                    return UserModeHelperBackend.GetShlVar(Environment.SpecialFolder.MyPictures);

                case DiskExplorerFolder.Videos:
                    return UserModeHelperBackend.GetShlVar(Environment.SpecialFolder.MyVideos);

                case DiskExplorerFolder.Downloads:
                    return UserModeHelperBackend.GetEnvironmentVar("%downloads%");
            }

            // Folder kinds that are not listed above resolve to an empty string. Directory.Exists
            // is false for it, so callers report Failed or a size of -1.
            return "";
        }

    }
}
