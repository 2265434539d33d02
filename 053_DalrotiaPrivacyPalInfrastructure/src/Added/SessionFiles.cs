// Added: PrivacyPal's session folder and its file watcher (Core.CommonUtils is missing from the first commit),
// written from their callers: the host writes "license.inf" there after a validation, the apps watch it.
using System;
using System.IO;

namespace Dalrotia.PrivacyPal.Core.CommonUtils
{
    public static class UserModeHelper
    {
        public static string FullSessionDir
        {
            get
            {
                var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dalrotia", "PrivacyPal", "Session");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }

    /// <summary>Calls the handler whenever the named file in the session folder is created, changed or deleted.</summary>
    public sealed class SessionFileWatcher : IDisposable
    {
        private readonly FileSystemWatcher _watcher;

        public SessionFileWatcher(string fileName, FileSystemEventHandler handler)
        {
            _watcher = new FileSystemWatcher(UserModeHelper.FullSessionDir, fileName) { NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.Size };
            _watcher.Changed += handler;
            _watcher.Created += handler;
            _watcher.Deleted += handler;
            _watcher.EnableRaisingEvents = true;
        }

        public void Stop()
        {
            _watcher.EnableRaisingEvents = false;
        }

        public void Dispose()
        {
            _watcher.Dispose();
        }
    }
}
