/*
 * Resolves a shell folder of a user session (Desktop, Documents, Music, Pictures, Videos,
 * Downloads) to a path, reports its display name and icon, and computes folder sizes in the
 * background. RequestFolderSize creates or reuses one Ongoing entry per folder under the
 * dictionary lock, marks it busy and starts a task that walks the tree. GetStatus reads the same
 * entry under the same lock and answers NotStarted, InProgress or the finished size. Entries are
 * never removed, so the last result stays readable until the next request for that folder
 * recomputes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.Core.Host.Services
{
	public class DiskExplorerService : HostBaseService, IDiskExplorerServiceHost
	{
		[Dependency]
		public IUserModeHelperBackend UserModeHelperBackend { get; set; }

		//Items in progress
		private readonly Dictionary<DiskExplorerFolder, Ongoing> _inProgress = new Dictionary<DiskExplorerFolder, Ongoing>();

		public DiskExplorerFolderInfoResponse GetFolderInfo(DiskExplorerFolderInfoArgs args)
		{
			string folder = GetFolder(args);

			// A path that does not resolve to an existing directory fails here, before any shell
			// lookup is made.
			if (!Directory.Exists(folder))
			{
				return new DiskExplorerFolderInfoResponse {Response = EResponse.Failed};
			}

			var response = new DiskExplorerFolderInfoResponse {Response = EResponse.Ok};
			response.Folder = args.Folder;
			response.Path = folder;
			response.DisplayName = ShFolder.GetDisplayName(folder);
			response.Icon = ShellIcon.GetIconBitmapBits(folder);
			// The icon size is logged as 0 when no icon bytes were returned.
			Log.Info(LogModule.Default, "GetFolderInfo " + args.Folder + " -> " + response.Path + " -> " + response.DisplayName + " iconsize: " + (response.Icon == null ? 0 : response.Icon.Length));
			return response;
		}

		/// <summary>
		/// Per-folder size job state, written by the background task and read by GetStatus.
		/// </summary>
		private class Ongoing
		{
			public bool InProgress;
			public DiskExplorerFolder Folder;
			public long Size;
		}


		public DefaultResponse RequestFolderSize(DiskExplorerFolderInfoArgs args)
		{
			Log.Verbose(LogModule.Default, "RequestFolderSize " + args.Folder);

			lock (_inProgress) //preventing other calls while we are determining
			{
				if (! _inProgress.ContainsKey(args.Folder))
				{
					_inProgress[args.Folder] = new Ongoing();
				}
				var info = _inProgress[args.Folder];
				// A second request while the size is still being computed gets Busy. Once the job
				// is done, a new request recomputes the size and overwrites it.
				if (info.InProgress)
				{
					Log.Warning(LogModule.Default, "Busy " + args.Folder);
					return new DefaultResponse {Response = EResponse.Busy};
				}

				// The entry is marked busy inside the same lock that created it, so GetStatus can
				// never see a fresh entry as finished with a size of 0.
				info.InProgress = true;

				TaskFactory.Start("RequestFolderSize", () =>
					{
						info.Folder = args.Folder;
						string folder = GetFolder(args);
						if (Directory.Exists(folder))
						{
							info.Size = DirectorySize(new DirectoryInfo(folder), true);
						}
						else
						{
							// -1 marks a folder that was missing when the size was computed;
							// GetStatus still returns it with Ok.
							info.Size = -1;
						}
						Log.Info(LogModule.Default, "RequestFolderSize " + args.Folder + " -> " + info.Size);
						// Cleared last, so GetStatus reports Ok only after Size has been written.
						info.InProgress = false;
					});
				return new DefaultResponse {Response = EResponse.Ok};
			}
		}

		public DiskExplorerFolderSizeResponse GetStatus(DiskExplorerFolderInfoArgs args)
		{
			Ongoing info;
			lock (_inProgress)
			{
				if (!_inProgress.ContainsKey(args.Folder))
				{
					Log.Warning(LogModule.Default, "GetStatus not requested " + args.Folder);
					return new DiskExplorerFolderSizeResponse {Response = EResponse.NotStarted};
				}
				info = _inProgress[args.Folder];
				if (info.InProgress)
				{
					Log.Spam(LogModule.Default, "GetStatus in progress " + args.Folder);
					return new DiskExplorerFolderSizeResponse {Response = EResponse.InProgress};
				}
				var response = new DiskExplorerFolderSizeResponse { Response = EResponse.Ok };
				response.Folder = info.Folder;
				response.Size = info.Size;
				Log.Info(LogModule.Default, "GetStatus " + args.Folder + " -> " + response.Size);
				return response;
			}
		}


		/// <summary>
		/// Recursively sums the file lengths in this directory and adds each subdirectory's total.
		/// For example, files of 100 and 50 bytes plus a subfolder holding one 30-byte file give
		/// 180. Each level catches its own exceptions, so an unreadable subfolder adds 0 (or the
		/// part summed so far) without aborting its parent.
		/// </summary>
		private static long DirectorySize(DirectoryInfo dInfo, bool includeSubDir)
		{
			//Enumerate all the files
			long totalSize = 0;
			try
			{
				totalSize = dInfo.EnumerateFiles().Sum(file => file.Length);

				//If including subdirectories, enumerate them and sum their sizes
				if (includeSubDir)
				{
					totalSize += dInfo.EnumerateDirectories().Sum(dir => DirectorySize(dir, true));
				}
			}
			catch (Exception ex)
			{
				Log.Warning(LogModule.Default, string.Format("Cannot get director size for {0}: {1}", (dInfo != null ? dInfo.Name : string.Empty), ex.Message));
			}
			return totalSize;
		}

		private string GetFolder(DiskExplorerFolderInfoArgs args)
		{
			// The session is set on the injected backend before each lookup, so the path resolves
			// for the caller's user session.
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
					// Downloads is resolved by expanding an environment-style variable rather than
					// through a SpecialFolder value.
					return UserModeHelperBackend.GetEnvironmentVar("%downloads%");
				default:
					return "";
			}
		}
	}
}
