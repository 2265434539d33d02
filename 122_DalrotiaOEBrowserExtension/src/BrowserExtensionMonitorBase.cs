namespace Dalrotia.OE.BrowserExtension
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Dalrotia.Acp.Resources.ConnectServices;
    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Interface;
    using Dalrotia.OE.WinCore.Utility;

    using Browser = Dalrotia.Acp.Resources.ConnectServices.Browser;
    public abstract class BrowserExtensionMonitorBase : IBrowserExtensionMonitor
    {
        /// <summary>
        /// The logger object
        /// </summary>
        protected readonly Dalrotia.OE.WinCore.Lazy<ILogger> Logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        /// <summary>
        /// The system IO wrapper
        /// </summary>
        protected readonly ISystemIOWrapper SystemIoWrapper;

        private readonly IFileWatcher fileWatcher;

        /// <summary>
        /// Replaced as a whole on each read rather than changed in place, so ExtensionsChanged
        /// receives a copy of a complete snapshot.
        /// </summary>
        private List<BrowserExtensionInfo> browserExtensionInfos = new List<BrowserExtensionInfo>();

        /// <summary>
        /// Initializes a new instance of the <see cref="BrowserExtensionMonitorBase" /> class.
        /// </summary>
        /// <param name="fileWatcher">The file watcher.</param>
        /// <param name="systemIoWrapper">The system io wrapper.</param>
        protected BrowserExtensionMonitorBase(IFileWatcher fileWatcher, ISystemIOWrapper systemIoWrapper)
        {
            this.fileWatcher = fileWatcher;
            this.SystemIoWrapper = systemIoWrapper;
            this.fileWatcher.FileChanged += this.OnFileChanged;
            this.fileWatcher.FileFound += this.OnFileFound;
        }

        /// <summary>
        /// Occurs when [extensions changed].
        /// </summary>
        public event EventHandler<BrowserExtensionsEventArgs> ExtensionsChanged;

        /// <summary>
        /// Gets the browser ext infos.
        /// </summary>
        /// <value>
        /// The browser ext infos.
        /// </value>
        public IEnumerable<BrowserExtensionInfo> BrowserExtensionInfos
        {
            get
            {
                return this.browserExtensionInfos;
            }
        }

        /// <summary>
        /// Gets the browser.
        /// </summary>
        /// <value>
        /// The browser.
        /// </value>
        public abstract Browser Browser { get; }

        /// <summary>
        /// Starts monitoring the browser extensions.
        /// </summary>
        /// <returns>
        /// true if the monitoring was started
        /// </returns>
        public abstract bool Start();

        /// <summary>
        /// Stops monitoring the service and clears all data in lists.
        /// </summary>
        /// <returns>
        /// true if the monitoring was stopped
        /// </returns>
        public bool Stop()
        {
            // Cleared outside the watcher lock; a HandleEvent running at the same time can put in
            // a new list right after.
            this.browserExtensionInfos.Clear();

            // The watcher instance is the lock shared by Start, Stop and ChangeFilter, so these
            // calls never overlap.
            lock (this.fileWatcher)
            {
                return this.fileWatcher.Stop();
            }
        }

        /// <summary>
        /// Starts the file monitor.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="defaultWatchingDirectory">The default watching directory.</param>
        /// <returns>True if it started successfully, false if not</returns>
        protected bool Start(string filePath, string defaultWatchingDirectory)
        {
            lock (this.fileWatcher)
            {
                return this.fileWatcher.Start(filePath, defaultWatchingDirectory);
            }
        }

        /// <summary>
        /// Called when [file found].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="eventArgs">The event args.</param>
        protected void OnFileFound(object sender, EventArgs<string> eventArgs)
        {
            this.HandleEvent(eventArgs.Value);
        }

        /// <summary>
        /// Called when [file changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="FileSystemEventArgs"/> instance containing the event data.</param>
        protected void OnFileChanged(object sender, FileSystemEventArgs args)
        {
            this.HandleEvent(args.FullPath);
        }

        /// <summary>
        /// Reads the extensions.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>A collection of the info.</returns>
        protected abstract List<BrowserExtensionInfo> ReadAllExtensions(ref string filePath);

        private void HandleEvent(string filePath)
        {
            // By ref so the reader can resolve the file it actually read; that path then sets the
            // filter.
            var extensions = this.ReadAllExtensions(ref filePath);
            // Null means the read failed or found nothing usable; the previous list is kept and no
            // event fires.
            if (extensions != null)
            {
                var filteredFile = Path.GetFileName(filePath);

                // The watch is narrowed to the file that was just read, for example a profile file
                // found through the default directory.
                if (fileWatcher.WatchedFilter != filteredFile)
                {
                    lock (fileWatcher)
                    {
                        fileWatcher.ChangeFilter(filteredFile);
                    }
                }

                this.browserExtensionInfos = extensions;
                // A copy is passed so subscribers never share the list that the next event will
                // replace.
                this.ExtensionsChanged.SafeInvoke(this, new BrowserExtensionsEventArgs((this.browserExtensionInfos).ToList()));
            }
        }
    }
}
