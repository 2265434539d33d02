/*
 * Reports file creations, deletions, writes and renames under one directory or across every ready
 * fixed or removable drive, and passes each one as a FileChangeEventArgs to the handler given to
 * the constructor. The Enabled setter drives everything: true rebuilds the FileSystemWatcher array
 * from Path (empty means all drives) and starts it, while false only stops it. Setting Path while
 * enabled toggles Enabled so the array is rebuilt for the new location.
 */
using System;
using System.IO;
using System.Linq;

namespace Dalrotia.SystemSpeedup.Core.Common.Library
{
	public class FileChangesWatcher : ISystemChangesWatcher
	{
        public delegate void FileChangeEventHandler(object sender, FileChangeEventArgs e);
        private event FileChangeEventHandler FileChange;

        /// <summary>
        /// A larger internal buffer lets more notifications queue up before FileSystemWatcher
        /// overflows during bursts of drive-wide activity.
        /// </summary>
        private const int WatcherBufferSize = 16*1024; // 16K.

	    /// <summary>
	    /// Null until Enabled is first set to true; it is replaced by a new array on each rebuild
	    /// and is empty when nothing can be watched.
	    /// </summary>
	    private FileSystemWatcher[] _watchers; //watches for changes in the current dir
		private string _path;

        public WatcherType Type { get; set; }
		public FileChangesWatcher(FileChangeEventHandler OnChanged, bool enabled)
        {
            Type = WatcherType.File;
            FileChange += OnChanged;
			Enabled = enabled;
		}

        ~FileChangesWatcher()
        {
			Enabled = false;
		}

		private void OnFileChange(object sender, FileSystemEventArgs e)
		{
            // Locking the array makes watchers of the same array deliver their callbacks to the
            // handler one at a time.
            lock (_watchers)
            {
                // Any PathTooLongException thrown inside, including one from the handler, drops
                // this notification without rethrowing.
                try
                {
                    var changeHandlingSync = FileChange;
					string fileName = GlobalFunctions.GetFileName(e.Name);
                    var eventArgs = new FileChangeEventArgs()
                    {
                        ChangeType = e.ChangeType,
                        FullPath = e.FullPath,
                        Name = fileName
                    };

                    if (null != changeHandlingSync)
                    {
                        changeHandlingSync(this, eventArgs);
                    }
                }
                catch (PathTooLongException)
                {
                    // ignore too long exception and let the caller care about rename
                }
            }
		}

		private void OnFileRename(object sender, RenamedEventArgs e)
		{
            lock (_watchers)
            {
                try
                {
                    var changeHandlingSync = FileChange;
                    string fileName = GlobalFunctions.GetFileName(e.Name);
                    string oldFileName = GlobalFunctions.GetFileName(e.OldName);
                    var eventArgs = new FileChangeEventArgs()
                    {
                        ChangeType = e.ChangeType,
                        FullPath = e.FullPath,
                        Name = fileName,
						OldName = oldFileName,
                        OldFullPath = e.OldFullPath
                    };

                    if (null != changeHandlingSync)
                    {
                        changeHandlingSync(this, eventArgs);
                    }
                }
                catch (PathTooLongException)
                {
                    // ignore too long exception and let the caller care about rename
                }
            }
		}

        /// <summary>
        /// Makes each watcher of the current array include subdirectories and sends Created,
        /// Deleted and Changed to OnFileChange and Renamed to OnFileRename; it does not start them,
        /// which the Enabled setter does afterwards.
        /// </summary>
        private void InitWatchers()
        {
            foreach (var watcher in _watchers)
            {
                watcher.InternalBufferSize = WatcherBufferSize;
                watcher.IncludeSubdirectories = true;
                watcher.Created += OnFileChange;
                watcher.Deleted += OnFileChange;
                watcher.Changed += OnFileChange;
                watcher.Renamed += OnFileRename;

                watcher.NotifyFilter = NotifyFilters.FileName | 
                    NotifyFilters.DirectoryName | 
                    NotifyFilters.Size | 
                    NotifyFilters.LastWrite;
            }
        }

        /// <summary>
        /// Disables the old array, then creates one watcher for each drive root that is ready,
        /// fixed or removable, and whose root directory exists; for example, drives C:\ and D:\
        /// give two watchers.
        /// </summary>
        private void WatchAllDrives()
        {
            WatchersEnabled(false);
            Log.Verbose(LogModule.General, "File watching all drives");

            DriveInfo[] drives = DriveInfo.GetDrives();
            var watchedDrives = drives.Where(x => x.IsReady && (x.DriveType == DriveType.Fixed || x.DriveType == DriveType.Removable))
                                .Where(drive => Directory.Exists(drive.Name))
                                .Select(drive => drive.Name)
                                .ToList();

            // With no drive to watch, the previous watchers are stopped and dropped.
            if (watchedDrives.Count == 0)
            {
                _watchers = new FileSystemWatcher[0];
                return;
            }
            
            _watchers = new FileSystemWatcher[watchedDrives.Count];
            for (int i = 0; i < watchedDrives.Count; ++i)
            {
                _watchers[i] = new FileSystemWatcher();
                try
                {
                    _watchers[i].Path = watchedDrives[i];
                    Log.Verbose(LogModule.General, "Including drive " + watchedDrives[i]);
                }
                catch (Exception e)
                {
                    // A drive whose Path cannot be set keeps a watcher with a null Path, which
                    // WatchersEnabled skips, so the remaining drives still work.
                    _watchers[i].Path = null;
                    Log.Error(LogModule.General, "Unable to file watch drive " + watchedDrives[i] + ": " + e.Message);
                }
            }

            InitWatchers();
        }

		/// <summary>
		/// Disables the old array and builds a single watcher for Path when that directory exists.
		/// </summary>
		private void WatchPath()
		{
            WatchersEnabled(false);
            // A missing directory drops the previous watchers, so Enabled then reads
            // false.
            if (!Directory.Exists(Path))
            {
                _watchers = new FileSystemWatcher[0];
                return;
            }
            
            _watchers = new FileSystemWatcher[1];
            _watchers[0] = new FileSystemWatcher {Path = _path};
            Log.Verbose(LogModule.General, "File watching path: " + _path);
            InitWatchers();
		}

        private void WatchersEnabled(bool enabled)
        {
            if (_watchers == null)
                return;

            foreach (var watcher in _watchers)
            {
                if (!String.IsNullOrEmpty(watcher.Path))
                {
                    watcher.EnableRaisingEvents = enabled;
                }
            }
        }

		public bool Enabled
        {
            get
            {
                if (_watchers == null)
                    return false;

                // True when at least one watcher is raising events, so a partly failed drive list
                // still reads as enabled.
                return _watchers.Any(watcher => watcher.EnableRaisingEvents);
            }

			set
            {
				// Enabling always rebuilds the array, so setting true again re-reads the drive
				// list and Path; disabling only stops the current watchers and keeps the array.
				if (value)
                {
					if (string.IsNullOrEmpty(Path))
						WatchAllDrives();
					else
						WatchPath();
				}

				WatchersEnabled(value);
			}
		}

		public string Path
        {
			get { return _path; }
			set
            {
				// Only an enabled watcher is refreshed; when it is disabled, the new Path takes
				// effect at the next Enabled = true.
				_path = value;
                // refresh
                if (Enabled)
                {
                    Enabled = false;
                    Enabled = true;
                }
            }
        }
    }
}
