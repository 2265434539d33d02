// The backends Module registers and no Optimizer file holds, written from their interfaces (136) and callers.
// Native scans and the definition loader go to the product's native library; shortcut targets and drive
// settings are Windows host parts.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using Dalrotia.Optimizer.Common.Native;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Host.Domain.Business;
using Dalrotia.Optimizer.Core.Host.Interfaces;
using Dalrotia.Optimizer.Core.Host.Services.DiskOptimizer;
using Dalrotia.Optimizer.Core.Host.Services.Startup;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.DesktopCleaner;
using Microsoft.Practices.Unity;
using Microsoft.Win32;
using ApiDO = Dalrotia.Optimizer.Common.Native.ApiDeviceOptimization;

namespace Dalrotia.Optimizer.Core.Host.Services
{
    public class ExclusionListBackend : ExclusionList
    {
    }

    public class DesktopCleanerBackend : IDesktopCleanerBackend
    {
        public DesktopCleanerBackend() { DesktopCleanerFileTypes.SupportCustomTypes = true; }

        public List<string> GetExtensions(DesktopCleanerExtension extension) =>
            extension == DesktopCleanerExtension.Documents ? DesktopCleanerFileTypes.Documents : DesktopCleanerFileTypes.Images;

        public void SetExtensions(DesktopCleanerExtension extension, List<string> items)
        {
            if (extension == DesktopCleanerExtension.Documents) DesktopCleanerFileTypes.Documents = items;
            else DesktopCleanerFileTypes.Images = items;
        }
    }

    /// <summary>CPU share of each process over one second, highest first.</summary>
    public class CpuUsageBackend : ICpuUsageBackend
    {
        public List<ProcessUsage> GetProcessList(int countTopProcesses = 4)
        {
            var before = new Dictionary<int, TimeSpan>();
            foreach (var p in Process.GetProcesses())
                try { before[p.Id] = p.TotalProcessorTime; } catch (Exception) { } finally { p.Dispose(); }
            var watch = Stopwatch.StartNew();
            Thread.Sleep(1000);
            var result = new List<ProcessUsage>();
            foreach (var p in Process.GetProcesses())
                try
                {
                    if (before.TryGetValue(p.Id, out var t0))
                        result.Add(new ProcessUsage
                        {
                            ProcessId = p.Id, ProcessName = p.ProcessName,
                            Usage = (p.TotalProcessorTime - t0).TotalMilliseconds * 100 / watch.ElapsedMilliseconds / Environment.ProcessorCount,
                        });
                }
                catch (Exception) { }
                finally { p.Dispose(); }
            return result.OrderByDescending(u => u.Usage).Take(countTopProcesses).ToList();
        }
    }

    public class RegistryCleanerBackend : CleanerBackend, ICleanerBackend
    {
        private ICleanerScanCallback _callback;

        public RegistryCleanerBackend() { CleanerName = CleanerName.Registry; }

        public int CancelScan()
        {
            ApiDO.RegistryV1CancelScan();
            return 0;
        }

        public int FinishRepair()
        {
            NoMoreItems = true;
            WaitForResult();
            return 0;
        }

        public int RepairItem(ICleanerItem item) => CleanItem(item) ? 0 : 1;

        public int ScanForItems(ICleanerScanCallback callback, int sessionId, MasterScannerMode mode)
        {
            _callback = callback;
            _scanMode = mode;
            ApiCommon.CommonV1SetApplication((uint)CleanerName.Host);
            return ApiDO.RegistryV1Scan(item =>
            {
                if (_scanMode == MasterScannerMode.Recommended && !item.Checked) return;
                _callback.OnNewItem(new RegistryCleanerItem(item));
            }, sessionId);
        }

        public int StartRepair(string backupfile) => StartRepair(() =>
        {
            ApiCommon.CommonV1SetApplication((uint)CleanerName.Host);
            ApiDO.RegistryV1Clean((ref ApiDO.RegistryV1ScanItem item) =>
            {
                WaitForItem();
                if (NoMoreItems) return false;
                item = _registryItem;
                return true;
            }, (item, result) => CleanResult = result);
        });
    }

    /// <summary>One item per fixed drive; repairing it defragments the drive through the defragmenter service.</summary>
    public class DefragCleanerBackend : ICleanerBackend
    {
        [Dependency]
        public IUnityContainer Container { get; set; }

        public int CancelScan() => 0;

        public int FinishRepair() => 0;

        public int StartRepair(string backupfile) => 0;

        public int ScanForItems(ICleanerScanCallback callback, int sessionId, MasterScannerMode mode)
        {
            foreach (var d in DriveInfo.GetDrives().Where(d => d.IsReady && d.DriveType == DriveType.Fixed))
                callback.OnNewItem(new FileCleanerItem
                {
                    Content = CleanerItemContent.File, RuleCategory = "STR_CAT_DEFRAG", RuleSubcategory = "STR_CAT_DEFRAG", Checked = 1,
                    FilePath = d.Name, FileName = string.Empty, Size = d.TotalSize - d.TotalFreeSpace, EntryKey = d.Name,
                });
            return 0;
        }

        public int RepairItem(ICleanerItem item)
        {
            var drive = (item as FileCleanerItem)?.FilePath;
            if (string.IsNullOrEmpty(drive)) return 1;
            return Container.Resolve<IDefragmenterServiceHost>().Start(new StartDefragmenterArgs
            {
                Requester = DefragRequester.DeviceOptimizer,
                Drives = new List<DefragmenterDrive> { new DefragmenterDrive { Drive = drive[0], Mode = Common.Library.Defragmenter.DefragmenterMode.Defrag } },
            }).Response == EResponse.Success ? 0 : 1;
        }
    }

    /// <summary>
    /// The recycle bin belongs to the signed-in user, so the worker scans it inside the user's session
    /// ("ScanRecycleBin") into recyclebin&lt;session&gt;.txt in the session folder (one "path TAB size" line per item);
    /// the host reads that file back as cleaner items and deletes what is repaired.
    /// </summary>
    public class RecycleBinCleanerBackend : ICleanerBackend
    {
        private const string Category = "STR_CAT_RECYCLE_BIN";

        [Dependency]
        public IRegistryBackend RegistryBackend { get; set; }

        public static string ResultFile(int sessionId) => Path.Combine(UserModeHelper.FullSessionDir, "recyclebin" + sessionId + ".txt");

        /// <summary>The user's recycle bin folders: "$Recycle.Bin\&lt;SID&gt;" on each fixed drive.</summary>
        public static IEnumerable<string> RecycleBinFolders()
        {
            var sid = WindowsIdentity.GetCurrent().User?.Value;
            return DriveInfo.GetDrives().Where(d => d.IsReady && d.DriveType == DriveType.Fixed)
                .Select(d => Path.Combine(d.Name, "$Recycle.Bin", sid ?? "")).Where(Directory.Exists);
        }

        /// <summary>Runs in the worker inside the user's session; false when the result can't be written.</summary>
        public bool ScanRecycleBin()
        {
            try
            {
                var lines = new List<string>();
                foreach (var folder in RecycleBinFolders())
                    foreach (var entry in new DirectoryInfo(folder).GetFileSystemInfos())
                        lines.Add(entry.FullName + "\t" + (entry is FileInfo f ? f.Length
                            : ((DirectoryInfo)entry).EnumerateFiles("*", SearchOption.AllDirectories).Sum(x => x.Length)));
                Directory.CreateDirectory(UserModeHelper.FullSessionDir);
                File.WriteAllLines(ResultFile(Process.GetCurrentProcess().SessionId), lines);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Cleaner, "Scanning the recycle bin failed: " + ex.Message);
                return false;
            }
        }

        public int ScanForItems(ICleanerScanCallback callback, int sessionId, MasterScannerMode mode)
        {
            var worker = Path.Combine(GlobalFunctions.GetModuleDir(), DeviceOptimizationBackend.WorkerExe);
            if (!File.Exists(worker) || Impersonate.StartAndWaitInSession(worker, "ScanRecycleBin", (uint)sessionId, true) != 0 || !File.Exists(ResultFile(sessionId)))
                return -1;
            // The result file lies in a folder users write to, so only entries in the session user's own
            // recycle bin folder become items (RepairItem deletes what they name).
            var sid = RegistryBackend.GetSidByUserName(new UserModeHelper(sessionId, null).GetUserName());
            foreach (var line in File.ReadAllLines(ResultFile(sessionId)))
            {
                var parts = line.Split('\t');
                if (parts.Length < 2 || !IsUserRecycleBinEntry(parts[0], sid)) continue;
                callback.OnNewItem(new FileCleanerItem
                {
                    Content = CleanerItemContent.File, RuleCategory = Category, RuleSubcategory = Category, Checked = 1,
                    FilePath = Path.GetDirectoryName(parts[0]), FileName = Path.GetFileName(parts[0]), Size = long.TryParse(parts[1], out var s) ? s : 0,
                    EntryKey = parts[0],
                });
            }
            File.Delete(ResultFile(sessionId));
            return 0;
        }

        /// <summary>A path inside "$Recycle.Bin\&lt;SID&gt;" at a drive's root for the given SID; an unknown (empty) SID accepts none.</summary>
        private static bool IsUserRecycleBinEntry(string path, string sid)
        {
            var full = Path.GetFullPath(path);
            return !string.IsNullOrEmpty(sid) && full.StartsWith(Path.Combine(Path.GetPathRoot(full), "$Recycle.Bin", sid) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Deletes the item only if it lies in a recycle bin folder.</summary>
        public int RepairItem(ICleanerItem item)
        {
            var path = (item as FileCleanerItem)?.EntryKey;
            if (string.IsNullOrEmpty(path) || path.IndexOf(@"\$Recycle.Bin\", StringComparison.OrdinalIgnoreCase) < 0) return -1;
            try
            {
                if (Directory.Exists(path)) Directory.Delete(path, true);
                else if (File.Exists(path)) File.Delete(path);
                return 0;
            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.Cleaner, "Cannot delete " + path + ": " + ex.Message);
                return -1;
            }
        }

        public int CancelScan() => 0;

        public int FinishRepair() => 0;

        public int StartRepair(string backupfile) => 0;
    }

    /// <summary>Registry access by full key name ("HKEY_LOCAL_MACHINE\..."), in the 64-bit view unless wow64 asks for the 32-bit one.</summary>
    public class RegistryBackend : IRegistryBackend
    {
        public string View => Environment.Is64BitOperatingSystem ? "64" : "32";

        private static RegistryKey Open(string keyName, bool wow64, bool write = false, bool create = false)
        {
            // Callers join key paths with Path.Combine, whose separator is '/' under Mono.
            keyName = keyName.Replace('/', '\\');
            var i = keyName.IndexOf('\\');
            var hive = (i < 0 ? keyName : keyName.Substring(0, i)).ToUpperInvariant();
            var sub = i < 0 ? string.Empty : keyName.Substring(i + 1);
            var h = hive == "HKEY_CURRENT_USER" || hive == "HKCU" ? RegistryHive.CurrentUser : hive == "HKEY_USERS" || hive == "HKU" ? RegistryHive.Users
                : hive == "HKEY_CLASSES_ROOT" || hive == "HKCR" ? RegistryHive.ClassesRoot : RegistryHive.LocalMachine;
            var root = RegistryKey.OpenBaseKey(h, wow64 ? RegistryView.Registry32 : RegistryView.Default);
            return create ? root.CreateSubKey(sub) : root.OpenSubKey(sub, write);
        }

        private static string Join(string root, string sub) => string.IsNullOrEmpty(sub) ? root : string.IsNullOrEmpty(root) ? sub : root + "\\" + sub;

        private static T Try<T>(Func<T> f, T fallback)
        {
            try { return f(); }
            catch (Exception ex) { Log.Verbose(LogModule.Host, "Registry: " + ex.Message); return fallback; }
        }

        public bool CreateKey(string rootKeyName, string subKeyName, bool wow64 = false) =>
            Try(() => { using (Open(Join(rootKeyName, subKeyName), wow64, true, true)) return true; }, false);

        public bool KeyExists(string rootKeyName, string subKeyName, bool wow64 = false) =>
            Try(() => { using (var k = Open(Join(rootKeyName, subKeyName), wow64)) return k != null; }, false);

        public bool DeleteKey(string rootKeyName, string subKeyName, bool wow64 = false) => Try(() =>
        {
            var full = Join(rootKeyName, subKeyName).Replace('/', '\\');
            var i = full.LastIndexOf('\\');
            using (var parent = Open(full.Substring(0, i), wow64, true)) parent?.DeleteSubKeyTree(full.Substring(i + 1), false);
            return true;
        }, false);

        public List<string> GetSubKeyNames(string rootKeyName, string subKeyName, bool wow64 = false) =>
            Try(() => { using (var k = Open(Join(rootKeyName, subKeyName), wow64)) return k?.GetSubKeyNames().ToList() ?? new List<string>(); }, new List<string>());

        public List<string> GetValueNames(string rootKeyName, string subKeyName, bool wow64 = false) =>
            Try(() => { using (var k = Open(Join(rootKeyName, subKeyName), wow64)) return k?.GetValueNames().ToList() ?? new List<string>(); }, new List<string>());

        public object GetValue(string keyName, string valueName, object defaultValue, bool wow64 = false) =>
            Try(() => { using (var k = Open(keyName, wow64)) return k?.GetValue(valueName, defaultValue) ?? defaultValue; }, defaultValue);

        public RegistryValueKind GetValueKind(string keyName, string valueName, bool wow64 = false) =>
            Try(() => { using (var k = Open(keyName, wow64)) return k?.GetValueKind(valueName) ?? RegistryValueKind.Unknown; }, RegistryValueKind.Unknown);

        public bool SetValue(string keyName, string valueName, object value, RegistryValueKind valueKind = RegistryValueKind.Unknown, bool wow64 = false) =>
            Try(() =>
            {
                // Unknown lets the value's type choose the kind (Windows' own rule, which Mono's registry does not take as a kind).
                using (var k = Open(keyName, wow64, true, true))
                    if (valueKind == RegistryValueKind.Unknown) k.SetValue(valueName, value); else k.SetValue(valueName, value, valueKind);
                return true;
            }, false);

        public bool DeleteValue(string keyName, string valueName, bool wow64 = false) =>
            Try(() => { using (var k = Open(keyName, wow64, true)) k?.DeleteValue(valueName, false); return true; }, false);

        public bool ValueExists(string keyName, string valueName, bool wow64 = false) => GetValue(keyName, valueName, null, wow64) != null;

        public bool MoveValue(string sourcePath, string destPath, string valueName, bool wow64)
        {
            var value = GetValue(sourcePath, valueName, null, wow64);
            return value != null && SetValue(destPath, valueName, value, GetValueKind(sourcePath, valueName, wow64), wow64) && DeleteValue(sourcePath, valueName, wow64);
        }

        public int ReadInteger(string keyName, string valueName, int defaultValue) =>
            Try(() => Convert.ToInt32(GetValue(keyName, valueName, defaultValue)), defaultValue);

        public int ReadInteger(string keyName, string valueName, string defaultValue) => ReadInteger(keyName, valueName, Convert.ToInt32(defaultValue));

        public bool MoveKey(string keyName, bool key64, string newKeyName, bool newKey64, bool keepOriginalKey)
        {
            if (!KeyExists(keyName, null, !key64)) return false;
            foreach (var v in GetValueNames(keyName, null, !key64))
                SetValue(newKeyName, v, GetValue(keyName, v, null, !key64), GetValueKind(keyName, v, !key64), !newKey64);
            foreach (var s in GetSubKeyNames(keyName, null, !key64))
                MoveKey(keyName + "\\" + s, key64, newKeyName + "\\" + s, newKey64, true);
            return keepOriginalKey || DeleteKey(keyName, null, !key64);
        }

        public string GetSidByUserName(string userName) => Try(() => ((SecurityIdentifier)new NTAccount(userName).Translate(typeof(SecurityIdentifier))).Value, string.Empty);

        public string GetUserNameBySid(string userSid) => Try(() => new SecurityIdentifier(userSid).Translate(typeof(NTAccount)).Value, string.Empty);

        public List<string> GetAllUserSids() => GetSubKeyNames("HKEY_USERS", null).Where(s => s.StartsWith("S-1-5-21-") && !s.EndsWith("_Classes")).ToList();

        public string GetUserProfileKeyBySid(string userSid) => "HKEY_USERS\\" + userSid;
    }

    public class FileSystemBackend : IFileSystemBackend
    {
        public string View => Environment.Is64BitOperatingSystem ? "64" : "32";

        public bool WriteAllText(string path, string contents)
        {
            try { File.WriteAllText(path, contents); return true; }
            catch (Exception ex) { Log.Warning(LogModule.Host, "WriteAllText " + path + ": " + ex.Message); return false; }
        }

        public string ReadAllText(string path) => File.ReadAllText(path);

        public bool FileExists(string path) => File.Exists(path);

        /// <summary>With environment variables expanded; checkRedir also tries the 64-bit system folder behind System32's redirection.</summary>
        public bool FileExistsEnv(string path, bool checkRedir)
        {
            if (string.IsNullOrEmpty(path)) return false;
            var p = Environment.ExpandEnvironmentVariables(path);
            return File.Exists(p) || (checkRedir && File.Exists(p.Replace(@"\System32\", @"\Sysnative\")));
        }

        public void DeleteFile(string path) => File.Delete(path);

        public bool CopyFile(string sourceFileName, string destFileName, bool overwrite = true)
        {
            try { File.Copy(sourceFileName, destFileName, overwrite); return true; }
            catch (Exception) { return false; }
        }

        public bool MoveFile(string sourceFileName, string destFileName, bool overwrite = false)
        {
            try
            {
                if (overwrite && File.Exists(destFileName)) File.Delete(destFileName);
                File.Move(sourceFileName, destFileName);
                return true;
            }
            catch (Exception) { return false; }
        }

        public bool DirectoryExists(string directoryName) => Directory.Exists(directoryName);

        public bool ForceDirectories(string directoryName)
        {
            try { Directory.CreateDirectory(directoryName); return true; }
            catch (Exception) { return false; }
        }

        public void DeleteDirectory(string path) { if (Directory.Exists(path)) Directory.Delete(path, true); }

        /// <summary>Resolves a .lnk through the WScript.Shell COM object (Windows only); "" when it can't.</summary>
        public string GetShortcutTarget(string shortcutPath, int sessionId, out string arguments)
        {
            arguments = string.Empty;
            try
            {
                dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell", true));
                dynamic link = shell.CreateShortcut(shortcutPath);
                arguments = link.Arguments;
                return link.TargetPath;
            }
            catch (Exception) { return string.Empty; }
        }

        public List<FileInfo> GetFiles(string directoryName, string searchPattern, SearchOption opt) =>
            new DirectoryInfo(directoryName).GetFiles(searchPattern, opt).ToList();

        public List<DirectoryInfo> GetDirectories(string directoryName) => new DirectoryInfo(directoryName).GetDirectories().ToList();

        public StreamReader GenerateStreamReader(string path) => new StreamReader(path);

        public FileInfo[] GetFiles(DirectoryInfo directoryInfo, string searchPattern, SearchOption searchOption) => directoryInfo.GetFiles(searchPattern, searchOption);

        public long GetFileSize(string file) => new FileInfo(file).Length;

        public int GetAttributes(string path) => (int)File.GetAttributes(path);

        public string GetFilePublisher(string fileName) => FileUtils.GetFilePublisher(fileName);
    }

    /// <summary>Delayed startup entries are scheduled tasks (ScheduledStartup).</summary>
    public class ScheduledStartupBackend : IScheduledStartupBackend
    {
        public bool Update(List<IStartupItemBase> items) => ScheduledStartup.Update(items);

        public bool RemoveInvalidEntries() => ScheduledStartup.RemoveInvalidEntries();

        public bool Clear() => ScheduledStartup.Clear();
    }

    /// <summary>The disk profiles and the system's current settings for hibernation and prefetch (registry).</summary>
    public class DiskOptimizerBackend : IDiskOptimizerBackend
    {
        private const string Power = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Power";
        private const string Prefetch = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Session Manager\Memory Management\PrefetchParameters";

        public Dictionary<DiskOptimizerProfileType, DiskOptimizerProfile> GetProfiles() => new Dictionary<DiskOptimizerProfileType, DiskOptimizerProfile>
        {
            { DiskOptimizerProfileType.Reliability, new DiskOptimizerHddReliabilityProfile() },
            { DiskOptimizerProfileType.Performance, new DiskOptimizerSsdHddPerformanceProfile() },
        };

        public bool ApplyProfile(DiskOptimizerProfile profile)
        {
            try
            {
                Registry.SetValue(Power, "HibernateEnabled", profile.HibernationMode ? 1 : 0, RegistryValueKind.DWord);
                Registry.SetValue(Prefetch, "EnablePrefetcher", profile.PrefetchSuperFetch ? 3 : 0, RegistryValueKind.DWord);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Host, "Applying disk profile failed: " + ex.Message);
                return false;
            }
        }

        public DiskOptimizerProfile GetSystemState() => new DiskOptimizerProfile
        {
            Type = DiskOptimizerProfileType.Custom,
            HibernationMode = RegistryHelper.ReadInteger(Power, "HibernateEnabled", 0) != 0,
            PrefetchSuperFetch = RegistryHelper.ReadInteger(Prefetch, "EnablePrefetcher", 0) != 0,
            VirtualMemory = DiskOptimizerProfileVirtualMemory.SystemManaged,
        };
    }

    /// <summary>Definition files (.sdf) are decoded and expanded by the product's native library; winapp2 files are plain text.</summary>
    public class DefinitionFileLoaderBackend : IDefinitionFileLoaderBackend
    {
        private readonly object _lock = new object();

        public bool Load(ref string content, string filename, string section = null)
        {
            lock (_lock)
            {
                if (!ApiSdfLoader.SdfLoaderV1Load(filename, section, out var ptr)) return false;
                content = Marshal.PtrToStringUni(ptr);
                ApiSdfLoader.SdfLoaderV1Unload();
                return true;
            }
        }

        public bool Expand(ref string content, int session)
        {
            lock (_lock)
            {
                var ptr = Marshal.StringToHGlobalUni(content);
                try
                {
                    if (!ApiSdfLoader.SdfLoaderV1Expand(ptr, out var outPtr, session)) return false;
                    content = Marshal.PtrToStringUni(outPtr);
                    ApiSdfLoader.SdfLoaderV1Expand(IntPtr.Zero, out outPtr, 0);
                    return true;
                }
                finally { Marshal.FreeHGlobal(ptr); }
            }
        }

        public bool LoadWinApp2(ref string content, string filename, Winapp2CleanerType cleanerType)
        {
            if (!File.Exists(filename)) return false;
            content = File.ReadAllText(filename);
            return true;
        }
    }
}
