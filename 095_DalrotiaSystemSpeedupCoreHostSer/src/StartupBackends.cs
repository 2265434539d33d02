// The startup optimizer's backends that no first-commit SystemSpeedup file implements (IBootScanBackend,
// IFileSystemBackend, IScheduledStartupBackend, 131), after the Optimizer host's (030) over 095's StartupSearchHelper,
// System.IO and ScheduledStartup.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Services.Startup;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    /// <summary>The four kinds of startup entries, as StartupSearchHelper finds them; a failing search gives none.</summary>
    public class BootScanBackend : IBootScanBackend
    {
        /// <summary>
        /// Unity fills this property by injection after construction. If it stays null, each Find
        /// catches the resulting exception and returns an empty list.
        /// </summary>
        [Dependency]
        public StartupSearchHelper StartupSearchHelper { get; set; }

        /// <summary>
        /// Every search goes through this wrapper. An exception is logged under BootOptimizer with
        /// the kind and its message, and the caller gets an empty list instead of the exception.
        /// </summary>
        private static List<T> Find<T>(string kind, Func<List<T>> find)
        {
            try { return find(); }
            catch (Exception e)
            {
                Log.Error(LogModule.BootOptimizer, "Error getting " + kind + " startup items: " + e.Message);
                return new List<T>();
            }
        }

        public List<IFileStartupItem> GetFileStartup(int sessionId) => Find("file", () => StartupSearchHelper.FindFileItems(sessionId));

        public List<IRegistryStartupItem> GetRegistryStartup(int sessionId) => Find("registry", () => StartupSearchHelper.FindRegistryItems(sessionId));

        public List<IServiceStartupItem> GetServiceStartup(int sessionId) => Find("service", () => StartupSearchHelper.FindServiceItems(sessionId));

        /// <summary>
        /// The scheduler search takes no session, so sessionId is ignored here.
        /// </summary>
        public List<ISchedulerStartupItem> GetSchedulerStartup(int sessionId) => Find("scheduler", () => StartupSearchHelper.FindSchedulerItems());
    }

    /// <summary>
    /// Only some members go through Try. ReadAllText, DeleteFile, GetFiles, GetDirectories,
    /// GetFileSize, GetAttributes and GenerateStreamReader let exceptions reach the caller.
    /// </summary>
    public class FileSystemBackend : IFileSystemBackend
    {
        public string View => Environment.Is64BitOperatingSystem ? "64" : "32";

        /// <summary>
        /// Turns an action into a success flag and logs the failure message as a warning.
        /// </summary>
        private static bool Try(Action action)
        {
            try { action(); return true; }
            catch (Exception ex) { Log.Warning(LogModule.General, "FileSystemBackend: " + ex.Message); return false; }
        }

        public bool WriteAllText(string path, string contents) => Try(() => File.WriteAllText(path, contents));

        public string ReadAllText(string path) => File.ReadAllText(path);

        public bool FileExists(string path) => File.Exists(path);

        /// <summary>With environment variables expanded; checkRedir also tries the 64-bit system folder behind System32's redirection.</summary>
        public bool FileExistsEnv(string path, bool checkRedir)
        {
            if (string.IsNullOrEmpty(path)) return false;
            var p = Environment.ExpandEnvironmentVariables(path);
            // The replacement is case-sensitive and needs a backslash on both sides.
            // "%windir%\System32\a.exe", once expanded to "C:\Windows\System32\a.exe", is retried
            // as "C:\Windows\Sysnative\a.exe", but "\system32\" in lower case is not retried. The
            // Sysnative alias is visible only to 32-bit processes.
            return File.Exists(p) || (checkRedir && File.Exists(p.Replace(@"\System32\", @"\Sysnative\")));
        }

        public void DeleteFile(string path) => File.Delete(path);

        public bool CopyFile(string sourceFileName, string destFileName, bool overwrite = true) => Try(() => File.Copy(sourceFileName, destFileName, overwrite));

        public bool MoveFile(string sourceFileName, string destFileName, bool overwrite = false) => Try(() =>
        {
            // With overwrite, an existing destination is deleted first. If the move then fails,
            // that file is already gone.
            if (overwrite && File.Exists(destFileName)) File.Delete(destFileName);
            File.Move(sourceFileName, destFileName);
        });

        public bool DirectoryExists(string directoryName) => Directory.Exists(directoryName);

        /// <summary>
        /// CreateDirectory builds any missing parents and succeeds on a folder that already exists,
        /// so an existing path also gives true.
        /// </summary>
        public bool ForceDirectories(string directoryName) => Try(() => Directory.CreateDirectory(directoryName));

        /// <summary>A folder that is not there counts as deleted (callers delete snapshot folders that may never have been made).</summary>
        public void DeleteDirectory(string path) { if (Directory.Exists(path)) Directory.Delete(path, true); }

        /// <summary>Resolves a .lnk through the WScript.Shell COM object (Windows only); "" when it can't.</summary>
        public string GetShortcutTarget(string shortcutPath, int sessionId, out string arguments)
        {
            // Set before the try so the out parameter has a value even when resolving fails.
            arguments = string.Empty;
            try
            {
                // With throwOnError set to true, a missing ProgID throws and ends in "". sessionId
                // is not used.
                dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell", true));
                // CreateShortcut loads an existing .lnk here; nothing is saved back to disk.
                dynamic link = shell.CreateShortcut(shortcutPath);
                arguments = link.Arguments;
                return link.TargetPath;
            }
            catch (Exception) { return string.Empty; }
        }

        /// <summary>
        /// A folder that does not exist throws DirectoryNotFoundException to the caller.
        /// </summary>
        public List<FileInfo> GetFiles(string directoryName, string searchPattern, SearchOption opt) => new DirectoryInfo(directoryName).GetFiles(searchPattern, opt).ToList();

        public List<DirectoryInfo> GetDirectories(string directoryName) => new DirectoryInfo(directoryName).GetDirectories().ToList();

        public string[] GetDirectories(string path, string searchPattern) => Directory.GetDirectories(path, searchPattern);

        public StreamReader GenerateStreamReader(string path) => new StreamReader(path);

        public FileInfo[] GetFiles(DirectoryInfo directoryInfo, string searchPattern, SearchOption searchOption) => directoryInfo.GetFiles(searchPattern, searchOption);

        public long GetFileSize(string file) => new FileInfo(file).Length;

        /// <summary>
        /// Returns the FileAttributes flags as an int, so callers test individual bits. A missing
        /// path throws.
        /// </summary>
        public int GetAttributes(string path) => (int)File.GetAttributes(path);

        public string GetFilePublisher(string fileName) => FileUtils.GetFilePublisher(fileName);
    }

    /// <summary>Delayed startup entries are Task Scheduler tasks (ScheduledStartup).</summary>
    public class ScheduledStartupBackend : IScheduledStartupBackend
    {
        /// <summary>
        /// All three members pass straight through to ScheduledStartup and return its results
        /// unchanged.
        /// </summary>
        public bool Update(List<IStartupItemBase> items) => ScheduledStartup.Update(items);

        public bool RemoveInvalidEntries() => ScheduledStartup.RemoveInvalidEntries();

        public bool Clear() => ScheduledStartup.Clear();
    }
}

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    using System.Runtime.InteropServices;

    /// <summary>The service control manager's API (advapi32), as ServicesBackend calls it; Windows only.</summary>
    public static class SCManager
    {
        /// <summary>
        /// Access rights for OpenSCManager; they can be combined with a bitwise OR.
        /// </summary>
        public const uint SC_MANAGER_CONNECT = 0x0001, SC_MANAGER_CREATE_SERVICE = 0x0002, SC_MANAGER_ENUMERATE_SERVICE = 0x0004,
            SC_MANAGER_LOCK = 0x0008, SC_MANAGER_QUERY_LOCK_STATUS = 0x0010, SC_MANAGER_MODIFY_BOOT_CONFIG = 0x0020;
        /// <summary>
        /// Passing SERVICE_NO_CHANGE to ChangeServiceConfig for a field leaves that field as it is.
        /// </summary>
        public const uint SERVICE_QUERY_CONFIG = 0x0001, SERVICE_CHANGE_CONFIG = 0x0002, SERVICE_NO_CHANGE = 0xFFFFFFFF;
        /// <summary>
        /// This info level makes ChangeServiceConfig2 read its info pointer as a delayed auto-start
        /// structure.
        /// </summary>
        public const uint SERVICE_CONFIG_DELAYED_AUTO_START_INFO = 3;
        /// <summary>
        /// QueryServiceConfig fails with this code when the buffer is too small and reports the
        /// size it needs in bytesNeeded.
        /// </summary>
        public const int ERROR_INSUFFICIENT_BUFFER = 122;

        /// <summary>
        /// Field order and types must match the native QUERY_SERVICE_CONFIG layout, because
        /// marshalling maps the fields one by one in sequence.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class QUERY_SERVICE_CONFIG
        {
            public uint dwServiceType, dwStartType, dwErrorControl;
            [MarshalAs(UnmanagedType.LPWStr)] public string lpBinaryPathName, lpLoadOrderGroup;
            public uint dwTagId;
            [MarshalAs(UnmanagedType.LPWStr)] public string lpDependencies, lpServiceStartName, lpDisplayName;
        }

        /// <summary>
        /// Returns raw handles. Every non-zero handle from OpenSCManager or OpenService must be
        /// passed to CloseServiceHandle. Zero means failure, and SetLastError keeps the error code
        /// readable through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr OpenSCManager(string machineName, string databaseName, uint access);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr OpenService(IntPtr scManager, string serviceName, uint access);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CloseServiceHandle(IntPtr handle);

        /// <summary>
        /// tagId is an IntPtr so that IntPtr.Zero can be passed to skip it.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool ChangeServiceConfig(IntPtr service, uint serviceType, uint startType, uint errorControl, string binaryPathName,
            string loadOrderGroup, IntPtr tagId, string dependencies, string serviceStartName, string password, string displayName);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool ChangeServiceConfig2(IntPtr service, uint infoLevel, IntPtr info);

        /// <summary>
        /// The config is a raw buffer. A caller first calls with size 0 to learn bytesNeeded,
        /// allocates that much, calls again, then marshals the buffer into QUERY_SERVICE_CONFIG,
        /// whose strings point into that same buffer.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "QueryServiceConfigW")]
        public static extern bool QueryServiceConfig(IntPtr service, IntPtr config, int bufSize, out int bytesNeeded);
    }
}

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    using System.IO;

    /// <summary>A folder's display name and icon come from the Windows shell (a host part); here the folder's own name.</summary>
    public static class ShFolder
    {
        /// <summary>
        /// "C:\Tools\Cache" gives "Cache". A root such as "C:\" has no parent and is returned
        /// whole, and null or empty input comes back unchanged.
        /// </summary>
        public static string GetDisplayName(string path) =>
            string.IsNullOrEmpty(path) ? path : (new DirectoryInfo(path).Parent == null ? path : new DirectoryInfo(path).Name);
    }

    /// <summary>The shell's icon bitmap of a folder (Windows host part): none here.</summary>
    public static class ShellIcon
    {
        public static byte[] GetIconBitmapBits(string path, int size) => null;
    }
}

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    using Dalrotia.SystemSpeedup.Core.Host.Interfaces;

    /// <summary>The half of InternetProxySettingsService the first commit lacks: the backend its GetBackend caches.</summary>
    partial class InternetProxySettingsService
    {
        private IInternetProxySettingsBackend _backend;
    }
}

namespace Dalrotia.SystemSpeedup.Core.Host.Interfaces.BackendInterfaces
{
    /// <summary>The product update backend's int results (the updater's: 0 done / no update, 1 update available).</summary>
    public static class ManualProductUpdateResult
    {
        public const int DOWNLOAD_COMPLETED = 0;
        public const int UPDATE_AVAILABLE = 1;
    }
}

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Dalrotia.SystemSpeedup.Core.Host.Domain.Business;
    using Dalrotia.SystemSpeedup.Core.Services.Interface;

    /// <summary>
    /// DeleteRange relies on Except, which is a set difference. It removes matches without regard
    /// to case, drops duplicates among the remaining entries and keeps first-seen order; for
    /// example, ["A","b","A"] minus ["B"] gives ["A"]. Entries that are not in the list are
    /// ignored, and the result is Save's return value.
    /// </summary>
    internal static class ExclusionListExtensions
    {
        /// <summary>Removes the given entries from an exclusion list (066's ExclusionList keeps whole lists: Get, then Save the rest).</summary>
        public static bool DeleteRange(this ExclusionList exclusionList, ExclusionType exclusionType, IEnumerable<string> list) =>
            exclusionList.Save(exclusionType, exclusionList.Get(exclusionType, -1).Except(list, StringComparer.OrdinalIgnoreCase).ToList());
    }
}
