// The watcher of one signal file in the session folder (license.inf, issues.inf, systemready.r ...)
// that the client proxies (127) and the tray (080) create, declared nowhere in SystemSpeedup.
using System;
using System.IO;

namespace Dalrotia.SystemSpeedup.Core.Common.Library
{
    /// <summary>Calls the handler for every change of the file &lt;session folder&gt;\fileName, from construction until Stop.</summary>
    public class SessionFileWatcher : IDisposable
    {
        private readonly FileSystemWatcher _watcher;

        public SessionFileWatcher(string fileName, FileSystemEventHandler handler)
        {
            Directory.CreateDirectory(UserModeHelper.FullSessionDir);
            _watcher = new FileSystemWatcher(UserModeHelper.FullSessionDir, fileName);
            _watcher.Changed += handler;
            _watcher.Created += handler;
            _watcher.Deleted += handler;
            _watcher.EnableRaisingEvents = true;
        }

        public void Stop() => _watcher.EnableRaisingEvents = false;

        public void Dispose() => _watcher.Dispose();
    }
}
