using System.IO;

namespace Dalrotia.SystemSpeedup.Core.Common.Library
{
    /// <summary>
    /// Represents an watcher instance
    /// </summary>
    public class AppStartWatcher
    {
        private string _fileName;

        /// <summary>
        /// Events are raised on a thread-pool thread, so the handler passed in must not assume the
        /// caller's thread.
        /// </summary>
        private readonly FileSystemWatcher _watcher = new FileSystemWatcher();

        /// <summary>
        /// Creates the instance of a filewatcher.
        /// </summary>
        /// <param name="cmdLineFile">File name to watch for</param>
        /// <param name="OnChanged">Change event handler</param>
        public AppStartWatcher(string cmdLineFile, FileSystemEventHandler OnChanged)
        {
            _fileName = cmdLineFile;

            // Make sure the session directory exists and watch it for LastWrite changes.
            if (!Directory.Exists(UserModeHelper.FullSessionDir))
            {
                Directory.CreateDirectory(UserModeHelper.FullSessionDir);
            }
            _watcher.Path = UserModeHelper.FullSessionDir;
            // Only LastWrite is watched, so creating, renaming or deleting the file raises
            // nothing; a single rewrite can still raise Changed more than once.
            _watcher.NotifyFilter = NotifyFilters.LastWrite;

            // Only watch for the specified filename.
            _watcher.Filter = _fileName;

            // Add event handlers.
            _watcher.Changed += OnChanged;

            // Begin watching.
            _watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Stop watching
        /// </summary>
        public void Stop()
        {
            _watcher.EnableRaisingEvents = false;
        }

        /// <summary>
        /// The finalizer runs only when the collector gets to it, so events keep arriving until
        /// Stop is called or the object is collected.
        /// </summary>
        ~AppStartWatcher()
        {
            Stop();
        }
    }
}
