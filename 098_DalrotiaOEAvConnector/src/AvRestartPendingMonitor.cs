/*
 * Tracks whether an antivirus restart is pending by watching a config directory for a
 * rebootpending.txt file. After StartFileWatcher runs, creating that file sets the cached state to
 * true and deleting it sets the state to false. Each of these changes raises RestartRequired with
 * the new value. Until a change is seen, IsRebootPending asks AvProductInfo instead, and Dispose
 * releases the watcher.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.AvConnector
{
    public class AvRestartPendingMonitor : IDisposable
    {
        private readonly string avConfigDirectory;
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        private readonly FileSystemWatcher fileWatcher = new FileSystemWatcher();

        /// <summary>
        /// Null until the watcher reports a create or delete. From then on it takes precedence over
        /// AvProductInfo.
        /// </summary>
        private bool? isRebootPending;
        private bool disposed;

        public AvRestartPendingMonitor(string avConfigDirectory)
        {
            this.avConfigDirectory = avConfigDirectory;
        }

        public event EventHandler<EventArgs<bool>> RestartRequired;

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        public void StartFileWatcher()
        {
            // The directory must exist, because FileSystemWatcher throws when Path is set to an
            // invalid directory.
            this.fileWatcher.Path = this.avConfigDirectory;
            this.fileWatcher.Filter = "rebootpending.txt";

            // Only Created and Deleted are handled, so edits to the file or renames of it leave
            // the state unchanged.
            this.fileWatcher.Created += this.RestartPendingChanged;
            this.fileWatcher.Deleted += this.RestartPendingChanged;

            this.fileWatcher.IncludeSubdirectories = false;
            // Events arrive only after this is enabled, and they are raised on thread pool
            // threads.
            this.fileWatcher.EnableRaisingEvents = true;
            
            this.logger.Value.Debug("File watcher started. Path: {0}, filter: {1}", this.fileWatcher.Path, this.fileWatcher.Filter);
        }

        public bool IsRebootPending()
        {
            if (this.isRebootPending.HasValue)
            {
                return this.isRebootPending.Value;
            }

            return AvProductInfo.IsRebootPending();
        }

        /// <summary>
        /// Each handled event updates the cache before notifying, so handlers that call
        /// IsRebootPending see the new value.
        /// </summary>
        private void RestartPendingChanged(object sender, FileSystemEventArgs e)
        {
            if (e.ChangeType == WatcherChangeTypes.Created)
            {
                this.isRebootPending = true;
                this.logger.Value.Debug("RestartRequired state was entered.");
                this.OnRestartRequired(new EventArgs<bool>(true));
            }

            if (e.ChangeType == WatcherChangeTypes.Deleted)
            {
                this.isRebootPending = false;
                this.logger.Value.Debug("RestartRequired state was exited.");
                this.OnRestartRequired(new EventArgs<bool>(false));
            }
        }

        protected virtual void OnRestartRequired(EventArgs<bool> e)
        {
            if (this.RestartRequired != null)
            {
                this.RestartRequired(this, e);
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes every Dispose call after the first do nothing.
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (this.fileWatcher != null)
                    {
                        this.fileWatcher.Dispose();
                    }
                }

                this.disposed = true;
            }
        }
    }
}
