/*
 * Resolves a well-known user folder for a given session to a path, reports its display name and
 * icon, and computes folder sizes in the background for later polling. RequestFolderSize records a
 * per-folder entry in the shared _inProgress dictionary, marks it busy and starts a task that
 * fills in the size. GetStatus reads that same entry under the same lock. A caller must therefore
 * call RequestFolderSize before GetStatus for a folder, or GetStatus answers ArgumentError.
 * GetFolder sets the helper's SessionId before every lookup, so each path is resolved for the
 * requesting session.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using System;
using System.Collections.Generic;
using System.IO;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public partial class DiskExplorerService : HostBaseService
    {
        #region Imports directly, set in HostUnityConfig


        /// <summary>
        /// GetFolder overwrites SessionId on this shared helper on every call, so it always holds
        /// the session of the most recent lookup.
        /// </summary>
        public IUserModeHelperBackend UserModeHelperBackend { get; set; }

        #endregion


        public DiskExplorerFolderInfoResponse GetFolderInfo(DiskExplorerFolderInfoArgs args)
        {
            // An unmapped folder kind yields an empty path, which Directory.Exists rejects, so the
            // method returns Failed.
            string folder = GetFolder(args);

            if (!Directory.Exists(folder))
            {
                return new DiskExplorerFolderInfoResponse
                {
                    Response = EResponse.Failed
                };
            }

            // Folder echoes the requested kind, while Path is the session-specific location it
            // resolved to.
            var res = new DiskExplorerFolderInfoResponse()
            {
                Response = EResponse.Completed,
                Folder = args.Folder,
                Path = folder,
                DisplayName = ShFolder.GetDisplayName(folder),
                Icon = ShellIcon.GetIconBitmapBits(folder),
            };

            // The icon size is logged as 0 when no bitmap bytes were returned.
            Log.Info(LogModule.ServiceHost, "GetFolderInfo " + args.Folder + " -> " + res.Path + " -> " + res.DisplayName + " iconsize: "+ (res.Icon == null ? 0 : res.Icon.Length));

            return res;
        }


        public DefaultResponse RequestFolderSize(DiskExplorerFolderInfoArgs args)
        {
            Log.Verbose(LogModule.ServiceHost, "RequestFolderSize " + args.Folder);
            // Creating the entry, checking its busy flag and setting it happen under one lock, so
            // two concurrent requests for the same folder cannot both start a task; the second one
            // gets Limited.
            lock (_inProgress)
            {
                if (!_inProgress.ContainsKey(args.Folder))
                {
                    // At most one entry exists per folder kind; this code reuses it and never
                    // removes it.
                    _inProgress[args.Folder] = new Ongoing();
                }
                var info = _inProgress[args.Folder];

                if (info.InProgress)
                {
                    Log.Warning(LogModule.ServiceHost, "Busy " + args.Folder);
                    return new DefaultResponse()
                    {
                        Response = EResponse.Limited
                    };
                }

                // The flag is set before the task is queued, so a GetStatus call made straight
                // after this returns InProgress rather than a stale size.
                info.InProgress = true;
                TaskFactory.Start("RequestFolderSize", () =>
                {
                    info.Folder = args.Folder;
                    // GetFolder runs on the worker thread, so the path and SessionId are resolved
                    // when the task runs, not when the request arrives.
                    info.Size = DirectorySize(new DirectoryInfo(GetFolder(args)));
                    // InProgress is cleared only after Size has been assigned.
                    info.InProgress = false;
                });
                return new DefaultResponse
                {
                    Response = EResponse.Completed
                };
            }
        }


        /// <summary>
        /// Returns ArgumentError if the folder was never requested, InProgress while its task runs,
        /// and otherwise Completed with the most recently computed size, which stays the same until
        /// a new request finishes.
        /// </summary>
        public DiskExplorerFolderSizeResponse GetStatus(DiskExplorerFolderInfoArgs args)
        {
            lock (_inProgress)
            {
                if (!_inProgress.ContainsKey(args.Folder))
                {
                    Log.Warning(LogModule.ServiceHost, "GetStatus not requested " + args.Folder);
                    return new DiskExplorerFolderSizeResponse()
                    {
                        Response = EResponse.ArgumentError
                    };
                }
                var info = _inProgress[args.Folder];
                if (info.InProgress)
                {
                    Log.Spam(LogModule.ServiceHost, "GetStatus in progress " + args.Folder);
                    return new DiskExplorerFolderSizeResponse()
                    {
                        Response = EResponse.InProgress
                    };
                }
                else
                {
                    var res = new DiskExplorerFolderSizeResponse()
                    {
                        Response = EResponse.Completed,
                        Folder = info.Folder,
                        Size = info.Size
                    };

                    Log.Info(LogModule.ServiceHost, "GetStatus " + args.Folder + " -> " + res.Size);
                    return res;

                }
            }
        }

        /// <summary>
        /// Per-folder record shared between the sizing task and GetStatus.
        /// </summary>
        private class Ongoing
        {
            public bool InProgress;
            public DiskExplorerFolder Folder;
            public long Size;
        }

        /// <summary>
        /// Keyed by folder kind only, not by session, so requests for the same kind from different
        /// sessions share one entry.
        /// </summary>
        private Dictionary<DiskExplorerFolder, Ongoing> _inProgress = new Dictionary<DiskExplorerFolder, Ongoing>();
        /// <summary>
        /// Maps a folder kind to a path: the five media and desktop kinds go through GetShlVar with
        /// the matching special folder, Downloads through GetEnvironmentVar("%downloads%"), and any
        /// other value gives an empty string.
        /// </summary>
        private string GetFolder(DiskExplorerFolderInfoArgs args)
        {
            UserModeHelperBackend.SessionId = args.SessionId;
            switch (args.Folder)
            {
                case DiskExplorerFolder.Documents:
                    return UserModeHelperBackend.GetShlVar(Environment.SpecialFolder.MyDocuments);

                case DiskExplorerFolder.Pictures:
                    return UserModeHelperBackend.GetShlVar(Environment.SpecialFolder.MyPictures);

                case DiskExplorerFolder.Videos:
                    return UserModeHelperBackend.GetShlVar(Environment.SpecialFolder.MyVideos);

                case DiskExplorerFolder.Music:
                    return UserModeHelperBackend.GetShlVar(Environment.SpecialFolder.MyMusic);

                case DiskExplorerFolder.Desktop:
                    return UserModeHelperBackend.GetShlVar(Environment.SpecialFolder.Desktop);

                case DiskExplorerFolder.Downloads:
                    return UserModeHelperBackend.GetEnvironmentVar("%downloads%");

                default:
                    return "";

            }
        }

        static long GetFileLength(FileInfo file)
        {
            // FileInfo.Length throws when the file does not exist.
            return file.Length;
        }

        static long GetSubdirectorySize(DirectoryInfo dir)
        {
            return DirectorySize(dir, true);
        }
    }
}
