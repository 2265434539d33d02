/*
 * Watches one file name inside UserModeHelper.FullSessionDir and passes LastWrite changes of it to
 * the handler given to the constructor; watching starts at construction and ends through Stop or
 * the finalizer.
 */
using System.IO;

namespace Dalrotia.SystemSpeedup.Core.Common.Library
{
    public class BootOptimizerWatcher
    {
        private string fileName;
        private readonly FileSystemWatcher watcher=new FileSystemWatcher();

        public BootOptimizerWatcher(string watchedFileName, FileSystemEventHandler OnChanged)
        {
            fileName = watchedFileName;
            // The directory is created first because FileSystemWatcher rejects a Path that does
            // not exist.
            if (!Directory.Exists(UserModeHelper.FullSessionDir))
                Directory.CreateDirectory(UserModeHelper.FullSessionDir);
            watcher.Path = UserModeHelper.FullSessionDir;
            watcher.NotifyFilter = NotifyFilters.LastWrite;
            watcher.Filter = fileName;
            watcher.Changed += OnChanged;
            watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Call this when you want to stop watching file changes
        /// </summary>
        public void Stop()
        {
            watcher.EnableRaisingEvents = false;
        }

        ~BootOptimizerWatcher()
        {
            Stop();
        }
    }
}
