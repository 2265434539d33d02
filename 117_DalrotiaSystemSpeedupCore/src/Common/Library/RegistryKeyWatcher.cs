// The registry key watcher the tray (080) and the real-time optimizer (128) start, declared nowhere in
// SystemSpeedup. The key's values and its subkeys' are compared once a second; RegChanged is raised when they differ.
using System;
using System.Linq;
using System.Threading;
using Microsoft.Win32;

namespace Dalrotia.SystemSpeedup.Core.Common.Library
{
    [Flags]
    public enum RegChangeNotifyFilter { Key = 1, Attribute = 2, Value = 4, Security = 8 }

    public class RegistryKeyWatcher : IDisposable
    {
        private readonly string _key;
        private Timer _timer;
        private string _last;

        public event EventHandler RegChanged;

        /// <summary>key is a full path, e.g. HKEY_LOCAL_MACHINE\Software\Dalrotia\Speedup\BootOptimizer.</summary>
        public RegistryKeyWatcher(string key, RegChangeNotifyFilter filter) { _key = key; }

        private string Snapshot()
        {
            var i = _key.IndexOf('\\');
            var root = _key.StartsWith("HKEY_CURRENT_USER", StringComparison.OrdinalIgnoreCase) ? Registry.CurrentUser : Registry.LocalMachine;
            using (var k = root.OpenSubKey(_key.Substring(i + 1).TrimEnd('\\')))
                return Values(k);
        }

        private static string Values(RegistryKey k) => k == null ? string.Empty : string.Join("\n", k.GetValueNames().Select(n => n + "=" + k.GetValue(n))
            .Concat(k.GetSubKeyNames().Select(s => { using (var sub = k.OpenSubKey(s)) return s + "\\{" + Values(sub) + "}"; })));

        public void Start()
        {
            _last = Snapshot();
            _timer = new Timer(_ =>
            {
                var now = Snapshot();
                if (now == _last) return;
                _last = now;
                RegChanged?.Invoke(this, EventArgs.Empty);
            }, null, 1000, 1000);
        }

        public void Stop() => _timer?.Dispose();

        public void Dispose() => Stop();
    }
}
