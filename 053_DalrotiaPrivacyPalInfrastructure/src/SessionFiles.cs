// PrivacyPal's session folder and its file watcher (Core.CommonUtils is missing from the first commit),
// written from their callers: the host writes "license.inf" there after a validation, the apps watch it.
using System;
using System.IO;

namespace Dalrotia.PrivacyPal.Core.CommonUtils
{
    /// <summary>The session folder; an instance reads the environment of a user session from its session file
    /// ("&lt;session&gt;.usp", "name=value" lines written by the tool's -umh run in that session).</summary>
    public class UserModeHelper
    {
        private readonly System.Collections.Generic.Dictionary<string, string> _vars = new System.Collections.Generic.Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public UserModeHelper(int sessionId)
        {
            var file = Path.Combine(FullSessionDir, sessionId + ".usp");
            if (!File.Exists(file))
                return;
            foreach (var line in File.ReadAllLines(file))
            {
                var split = line.IndexOf('=');
                if (split > 0)
                    _vars[line.Substring(0, split)] = line.Substring(split + 1);
            }
        }

        /// <summary>"%appdata%" gives that variable of the session; an unknown one gives "".</summary>
        public string GetEnvironmentVar(string name)
        {
            string value;
            return _vars.TryGetValue(name.Trim('%'), out value) ? value : string.Empty;
        }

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
