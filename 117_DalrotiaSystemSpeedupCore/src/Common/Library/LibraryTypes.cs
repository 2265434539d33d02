// Types the Core.Common.Library callers use that no first-commit file declares.
using System;
using System.IO;
using Microsoft.Win32.SafeHandles;

namespace Dalrotia.SystemSpeedup.Core.Common.Library
{
    /// <summary>Whether a log line is also sent as a Mixpanel event (Log.Info overload).</summary>
    public enum EmitMixpanelEvent { False, True }

    public enum ComLibraryState { Unknown, NotFound, NotRegistered, Registered }

    public enum WinVersion { XP, Vista, Win7, Win8, Win81, Win10, Unknown = 100 }

    public enum AppStartPage
    {
        None, Default, Home, Dashboard, Cleanup, BootOptimizer, PcMaintenance, Settings, SilentMode,
        StartupSecurity, UpdatersCleanup, License_Information_Support,
        // pages the shell menu (116) and the launcher's callers open: -FileSearch, -DesktopCleanerDescription, -LargeFileFinder
        FileSearch, DesktopCleanerDescription, LargeFileFinder
    }

    /// <summary>Holds a file open so that it can't be swapped while in use; disposing releases it.</summary>
    public sealed class FileLockHandle : IDisposable
    {
        private readonly FileStream _stream;

        private FileLockHandle(FileStream stream) { _stream = stream; }

        public SafeFileHandle Handle => _stream.SafeFileHandle;

        /// <summary>Opens the file for reading; others may read but not write or delete it.</summary>
        public static FileLockHandle CreateWithReadAccess(string path) =>
            new FileLockHandle(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read));

        public static FileLockHandle CreateFileAndSetWithReadAccess(string path) => CreateWithReadAccess(path);

        /// <summary>Opens the file so that it can be deleted or renamed while the lock is held.</summary>
        public static FileLockHandle SetDeleteAccess(string path) =>
            new FileLockHandle(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete));

        public void Release() => _stream.Dispose();

        public void Dispose() => _stream.Dispose();
    }
}

namespace Dalrotia.SystemSpeedup.Core.Common.Library
{
    public enum RegAction { Create, Delete, SetValue, DeleteValue }

    /// <summary>One registry change as the registry-watch driver reports it.</summary>
    public struct TKeyInfo
    {
        public RegAction action;
        public string KeyName;
        public string ValueName;
        public string OldKeyName;
        public string OldValueName;
    }

    /// <summary>
    /// Stand-in for the connector to the product's registry-watch kernel driver
    /// (Dalrotia.SystemSpeedup.Core.IPBBConnector.dll, a Windows host part): no driver answers here.
    /// </summary>
    public sealed class IPBBConnector : IDisposable
    {
        public event Action<TKeyInfo> OnNewRegistryEvent;

        public IPBBConnector(System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> locations) =>
            throw new InvalidOperationException("The registry-watch driver is not installed");

        public static bool CanConnect() => false;

        public void Dispose() { }
    }
}
