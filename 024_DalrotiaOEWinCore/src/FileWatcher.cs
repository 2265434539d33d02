namespace Dalrotia.OE.WinCore
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;

    using Interface;

    using Utility;

    /// <summary>
    /// Provides methods and events used to watch the file system and notifies the sender when a file event occurs.
    /// </summary>
    public class FileWatcher : IFileWatcher
    {
        /// <summary>
        /// Turned off whenever no aggregator is supplied, since checksum checks only run for
        /// batched events.
        /// </summary>
        private readonly bool verifyChecksum;
        private readonly ListenFileEnum subscribeFlags;
        private readonly IEventAggregator<FileSystemEventArgs> eventAggregator;
        /// <summary>
        /// Lazy so the logger is only created on first use.
        /// </summary>
        private readonly Lazy<ILogger> logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        private string filePath;

        // Fallback watching directory isn't mandatory so this may be null, keep in mind when using
        private string defaultWatchingDirectory;

        private FileSystemWatcher fileWatcher;
        private bool disposed;

        /// <summary>
        /// Last CRC32 seen for the watched file; null until the first check or when the file could
        /// not be read.
        /// </summary>
        private uint? fileChecksum;



        /// <summary>
        /// Initializes a new instance of the <see cref="FileWatcher"/> class with a <see cref="ListenFileEnum"/> mask and
        /// enables checking for file changes by checksum
        /// </summary>
        /// <param name="eventAggregator">
        /// The event collector.
        /// </param>
        /// <param name="subscribeFlags">
        /// A mask which specifies file changes to listen for.
        /// </param>
        public FileWatcher(IEventAggregator<FileSystemEventArgs> eventAggregator, ListenFileEnum subscribeFlags = ListenFileEnum.All)
            : this(eventAggregator, subscribeFlags, eventAggregator != null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileWatcher" /> class with a <see cref="ListenFileEnum" /> mask and a boolean whether to verify
        /// changed filesize with CRC-checksums
        /// </summary>
        /// <param name="eventAggregator">
        /// The event collector.
        /// </param>
        /// <param name="subscribeFlags">
        /// A mask which specifies file changes to listen for.
        /// </param>
        /// <param name="verifyChecksum">
        /// A bool which specifies whether to verify changed filesize with CRC-checksums
        /// </param>
        public FileWatcher(IEventAggregator<FileSystemEventArgs> eventAggregator, ListenFileEnum subscribeFlags, bool verifyChecksum)
        {
            this.eventAggregator = eventAggregator;
            this.verifyChecksum = verifyChecksum;
            this.subscribeFlags = subscribeFlags;

            if (this.eventAggregator != null)
            {
                this.eventAggregator.Event += this.HandleEventsCollection;
            }
            else
            {
                // Forced off without an aggregator even if the caller asked for it.
                this.verifyChecksum = false;
            }
        }

        /// <summary>
        /// This event is raised when the FileSystemWatcher service is enabled and has found a file in a directory that was specified.
        /// </summary>
        public event EventHandler<EventArgs<string>> FileFound;

        /// <summary>
        /// This event is raised when the FileSystemWatcher service is enabled and detects a change to a file or subdirectory within a directory that was specified.
        /// </summary>
        public event EventHandler<FileSystemEventArgs> FileChanged;

        /// <summary>
        /// Gets the watched path.
        /// </summary>
        public string WatchedPath
        {
            [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
            get
            {
                return this.fileWatcher == null ? string.Empty : this.fileWatcher.Path;
            }
        }

        /// <summary>
        /// Gets watcher filter.
        /// </summary>
        public string WatchedFilter
        {
            [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
            get
            {
                return this.fileWatcher == null ? string.Empty : this.fileWatcher.Filter;
            }

            [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
            private set
            {
                if (this.fileWatcher != null)
                {
                    this.fileWatcher.Filter = value;
                }
            }
        }

        /// <summary>
        /// Starts watching the file system.
        /// </summary>
        /// <param name="watchedFilePath">File path to be watched</param>
        /// <param name="fallbackWatchingDirectory">The default watching directory, if the given file path is current not found</param>
        /// <returns>true, if watching can be started; otherwise false</returns>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        public bool Start(string watchedFilePath, string fallbackWatchingDirectory)
        {
            this.filePath = watchedFilePath;
            this.defaultWatchingDirectory = fallbackWatchingDirectory;

            // A second Start replaces the previous watcher; the old one's handlers go with the
            // disposed instance.
            this.fileWatcher?.Dispose();

            string expandedFilePath = Environment.ExpandEnvironmentVariables(this.filePath);
            // The file or its directories may not exist yet, so the nearest existing parent is
            // watched and the filter keeps the file name.
            string watchingDirectory = this.SelectWatchingDirectory(expandedFilePath, this.defaultWatchingDirectory);
            if (watchingDirectory == null)
            {
                return false;
            }

            this.fileWatcher = new FileSystemWatcher
                                   {
                                       Path = watchingDirectory,
                                       Filter = Path.GetFileName(expandedFilePath),

                                       NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite
                                   };

            // Handlers are attached before EnableRaisingEvents so no early event is lost.
            this.SubscribeFileEvents();

            // we should include subdirectories, because it is very probable that parent directories may be deleted/renamed.
            this.fileWatcher.IncludeSubdirectories = true;
            // from this point, the defined filesystem watcher is turned on
            this.fileWatcher.EnableRaisingEvents = true;

            // Runs after watching starts, so a file created in between may be reported both as
            // found and as changed.
            this.TriggerFileFoundForExistingFiles();

            return true;
        }

        /// <summary>
        /// Stops listening to file system events, releases underlying <see cref="FileSystemWatcher"/>
        /// </summary>
        /// <returns>
        /// True, if success; false otherwise
        /// </returns>
        public bool Stop()
        {
            // Must run before Dispose while fileWatcher is still set; UnsubscribeEvents does
            // nothing once it is null.
            this.UnsubscribeEvents();

            this.fileWatcher?.Dispose();
            this.fileWatcher = null;

            this.eventAggregator?.Stop();

            return true;
        }

        /// <summary>
        /// Stops and starts watching the file system.
        /// </summary>
        public void Restart()
        {
            this.fileWatcher?.Dispose();
            this.fileWatcher = null;

            // Reuses the path and fallback from the last Start; the result of Start is ignored
            // here.
            this.Start(this.filePath, this.defaultWatchingDirectory);
        }

        /// <summary>
        /// Changes the FileSystemWatcher filter.
        /// </summary>
        /// <param name="fileName">New filename</param>
        public void ChangeFilter(string fileName)
        {
            // Has no effect while no watcher exists, and the next Start sets the filter from the
            // file path again.
            this.WatchedFilter = fileName;
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        private void SubscribeFileEvents()
        {
            this.SubscribeChangeEvents();

            if ((this.subscribeFlags & ListenFileEnum.Create) != 0)
            {
                this.fileWatcher.Created += this.GetEventHandler();
            }

            if ((this.subscribeFlags & ListenFileEnum.Delete) != 0)
            {
                this.fileWatcher.Deleted += this.GetEventHandler();
                // A rename away counts as a deletion, so renames are only watched when Delete is
                // requested.
                this.fileWatcher.Renamed += this.HandleRenameEvent;
            }
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        private void SubscribeChangeEvents()
        {
            if ((this.subscribeFlags & ListenFileEnum.Change) == 0)
            {
                return;
            }

            this.fileWatcher.Changed += this.GetEventHandler();
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        private void UnsubscribeEvents()
        {
            if (this.fileWatcher != null)
            {
                if (this.eventAggregator != null)
                {
                    // Removes both possible handlers because GetEventHandler chose one of them at
                    // subscribe time.
                    this.fileWatcher.Created -= this.eventAggregator.AggregateEvent;
                    this.fileWatcher.Deleted -= this.eventAggregator.AggregateEvent;
                    this.fileWatcher.Changed -= this.eventAggregator.AggregateEvent;
                }

                this.fileWatcher.Created -= this.HandleEvent;
                this.fileWatcher.Deleted -= this.HandleEvent;
                this.fileWatcher.Changed -= this.HandleEvent;
                this.fileWatcher.Renamed -= this.HandleRenameEvent;
            }
        }

        private FileSystemEventHandler GetEventHandler()
        {
            if (this.eventAggregator != null)
            {
                return this.eventAggregator.AggregateEvent;
            }

            return this.HandleEvent;
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        private void HandleEvent(object sender, FileSystemEventArgs args)
        {
            // When the file turns up in a different directory than the one watched, the watcher
            // moves to that directory and the change is reported without a checksum check.
            if (SystemIOWrapper.Instance.FileExists(args.FullPath)
                && string.CompareOrdinal(this.fileWatcher.Path, Path.GetDirectoryName(args.FullPath)) != 0)
            {
                this.fileWatcher.Path = Path.GetDirectoryName(args.FullPath);
                this.FileChanged.SafeInvoke(this, args);
                return;
            }

            // With checksum verification, a change is reported only when the content CRC differs
            // from the last one seen.
            if (!this.verifyChecksum || this.FileChecksumChanged(args.FullPath))
            {
                this.FileChanged.SafeInvoke(this, args);
            }
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        private void HandleRenameEvent(object sender, RenamedEventArgs renamedEventArgs)
        {
            // A file renamed onto the watched name (as an atomic save does) is reported as a change
            // of the new name, so that file is read; any other rename is reported as a deletion of
            // the old name, built from the directory of the old full path.
            FileSystemEventArgs fileSystemEventArgs = string.Equals(Path.GetFileName(renamedEventArgs.Name), this.WatchedFilter, StringComparison.OrdinalIgnoreCase)
                ? new FileSystemEventArgs(WatcherChangeTypes.Changed, Path.GetDirectoryName(renamedEventArgs.FullPath) ?? string.Empty, Path.GetFileName(renamedEventArgs.Name))
                : new FileSystemEventArgs(WatcherChangeTypes.Deleted, Path.GetDirectoryName(renamedEventArgs.OldFullPath) ?? string.Empty, Path.GetFileName(renamedEventArgs.OldName));
            this.HandleEvent(sender, fileSystemEventArgs);
        }

        private void HandleEventsCollection(object sender, EventArgs<IEnumerable<FileSystemEventArgs>> args)
        {
            foreach (FileSystemEventArgs fileSystemEventArgs in args.Value)
            {
                // Handles each item of an aggregated batch on the aggregator's timer callback.
                this.HandleEvent(null, fileSystemEventArgs);
            }
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        private void TriggerFileFoundForExistingFiles()
        {
            string[] files;
            try
            {
                // Any failure while listing files means no FileFound events are raised; watching
                // stays active.
                files = Directory.GetFiles(this.fileWatcher.Path, this.fileWatcher.Filter, SearchOption.AllDirectories);
            }
            catch
            {
                return;
            }

            foreach (string file in files)
            {
                this.FileFound.SafeInvoke(this, new EventArgs<string>(file));
            }
        }

        private bool FileChecksumChanged(string fullpath)
        {
            var newChecksum = SystemIOWrapper.Instance.SafeGetFileCrc32(fullpath);
            // An unreadable file yields null, which never matches, so it is always treated as
            // changed and resets the stored checksum.
            if (this.fileChecksum.HasValue && newChecksum.HasValue && this.fileChecksum == newChecksum)
            {
                return false;
            }

            this.fileChecksum = newChecksum;
            return true;
        }

        private string SelectWatchingDirectory(string watchingDirectory, string fallbackWatchingDirectory)
        {
            var existingParentDir = SystemIOWrapper.Instance.FindExistingParentDirectory(watchingDirectory);
            if (!string.IsNullOrEmpty(existingParentDir))
            {
                return existingParentDir;
            }

            // The fallback is used only when it names an existing directory; null means Start
            // fails.
            if (!string.IsNullOrEmpty(fallbackWatchingDirectory) && Directory.Exists(fallbackWatchingDirectory))
            {
                return fallbackWatchingDirectory;
            }

            return null;
        }

        /// <summary>
        /// Releases underlying file system watcher object
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            if (disposing)
            {
                this.UnsubscribeEvents();

                this.fileWatcher?.Dispose();
                this.fileWatcher = null;

                // The aggregator is disposed along with this watcher, so it must not be shared
                // with other owners.
                this.eventAggregator?.Dispose();
            }

            this.disposed = true;
        }
    }
}
