// The backends that Core.Host.Module registers and the first commit lacks, written from their interfaces and
// callers. Registry: Microsoft.Win32 (Mono keeps a file-backed registry); services: ServiceController; tasks: the
// TaskScheduler package; rules: the product's definition file through the definition loader.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.ServiceProcess;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.BackendInterfaces;
using Microsoft.Practices.Unity;
using Microsoft.Win32;

namespace Dalrotia.PrivacyPal.Core.Host.Backends
{
    /// <summary>Key names are full paths ("HKEY_USERS\S-1-...\Software\X"); wow64 picks the 32-bit view.</summary>
    public class RegistryBackend : IRegistryBackend
    {
        /// <summary>
        /// Depends only on the operating system, so a 32-bit process on a 64-bit system still
        /// reports "64".
        /// </summary>
        public string View => Environment.Is64BitOperatingSystem ? "64" : "32";

        private static RegistryKey Open(string keyName, bool wow64, bool writable, bool create = false)
        {
            keyName = keyName.Replace('/', '\\'); // Path.Combine joins with / on Mono
            // Split at the first backslash: "HKCU\Software\X" gives root "HKCU" and sub
            // "Software\X", with backslashes trimmed from both ends of sub.
            var split = keyName.IndexOf('\\');
            var rootName = split < 0 ? keyName : keyName.Substring(0, split);
            var sub = split < 0 ? "" : keyName.Substring(split + 1).Trim('\\');
            RegistryHive hive;
            switch (rootName.ToUpperInvariant())
            {
                case "HKEY_CLASSES_ROOT": case "HKCR": hive = RegistryHive.ClassesRoot; break;
                case "HKEY_CURRENT_USER": case "HKCU": hive = RegistryHive.CurrentUser; break;
                case "HKEY_USERS": case "HKU": hive = RegistryHive.Users; break;
                case "HKEY_CURRENT_CONFIG": hive = RegistryHive.CurrentConfig; break;
                // Any other root, including HKEY_LOCAL_MACHINE, HKLM or a name with no recognised
                // root, opens LocalMachine.
                default: hive = RegistryHive.LocalMachine; break;
            }
            // wow64 true opens the 32-bit view, otherwise the process's default view.
            var root = RegistryKey.OpenBaseKey(hive, wow64 ? RegistryView.Registry32 : RegistryView.Default);
            // A bare root name returns the base key itself.
            if (sub.Length == 0)
                return root;
            // With create the key is opened writable and made if missing; otherwise OpenSubKey
            // gives null for a missing key, which the callers treat as absent.
            return create ? root.CreateSubKey(sub) : root.OpenSubKey(sub, writable);
        }

        /// <summary>
        /// "HKEY_USERS\" joined with "\Software\" gives "HKEY_USERS\Software"; an empty or null sub
        /// returns root unchanged.
        /// </summary>
        private static string Join(string root, string sub) => string.IsNullOrEmpty(sub) ? root : root.TrimEnd('\\') + "\\" + sub.Trim('\\');

        /// <summary>
        /// Any exception is logged at verbose level and replaced with the failed value, so the
        /// public methods return false, empty or a default instead of throwing.
        /// </summary>
        private static T Try<T>(Func<T> action, T failed)
        {
            try { return action(); }
            catch (Exception e) { Log.Verbose(LogModule.PrivacyProfile, "Registry: " + e.Message); return failed; }
        }

        /// <summary>
        /// The key is made and at once closed; true unless an exception occurs.
        /// </summary>
        public bool CreateKey(string rootKeyName, string subKeyName, bool wow64 = false) => Try(() => { using (Open(Join(rootKeyName, subKeyName), wow64, true, true)) return true; }, false);

        public bool KeyExists(string rootKeyName, string subKeyName, bool wow64 = false) => Try(() => { using (var key = Open(Join(rootKeyName, subKeyName), wow64, false)) return key != null; }, false);

        /// <summary>
        /// The parent is opened writable and the last segment is deleted with its whole tree; a
        /// missing parent or child still counts as success, while a name without a backslash makes
        /// Substring throw and gives false.
        /// </summary>
        public bool DeleteKey(string rootKeyName, string subKeyName, bool wow64 = false) => Try(() =>
        {
            var full = Join(rootKeyName, subKeyName);
            var split = full.LastIndexOf('\\');
            using (var parent = Open(full.Substring(0, split), wow64, true))
                parent?.DeleteSubKeyTree(full.Substring(split + 1), false);
            return true;
        }, false);

        public List<string> GetSubKeyNames(string rootKeyName, string subKeyName, bool tryWow64 = false) =>
            Try(() => { using (var key = Open(Join(rootKeyName, subKeyName), tryWow64, false)) return key?.GetSubKeyNames().ToList() ?? new List<string>(); }, new List<string>());

        public List<string> GetValueNames(string rootKeyName, string subKeyName, bool wow64 = false) =>
            Try(() => { using (var key = Open(Join(rootKeyName, subKeyName), wow64, false)) return key?.GetValueNames().ToList() ?? new List<string>(); }, new List<string>());

        /// <summary>
        /// Expandable strings come back with their environment names unexpanded; a missing key or
        /// value gives defaultValue.
        /// </summary>
        public object GetValue(string keyName, string valueName, object defaultValue, bool tryWow64 = false) =>
            Try(() => { using (var key = Open(keyName, tryWow64, false)) return key == null ? defaultValue : key.GetValue(valueName, defaultValue, RegistryValueOptions.DoNotExpandEnvironmentNames); }, defaultValue);

        public RegistryValueKind GetValueKind(string keyName, string valueName, bool tryWow64 = false) =>
            Try(() => { using (var key = Open(keyName, tryWow64, false)) return key?.GetValueKind(valueName) ?? RegistryValueKind.Unknown; }, RegistryValueKind.Unknown);

        /// <summary>
        /// A missing key is created before the value is written; an exception gives false.
        /// </summary>
        public bool SetValue(string keyName, string valueName, object value, RegistryValueKind valueKind, bool tryWow64 = false) =>
            Try(() => { using (var key = Open(keyName, tryWow64, true, true)) key.SetValue(valueName, value, valueKind); return true; }, false);

        /// <summary>
        /// A missing key or value still returns true.
        /// </summary>
        public bool DeleteValue(string keyName, string valueName, bool tryWow64 = false) =>
            Try(() => { using (var key = Open(keyName, tryWow64, true)) key?.DeleteValue(valueName, false); return true; }, false);

        /// <summary>
        /// Value names are matched ignoring case.
        /// </summary>
        public bool ValueExists(string keyName, string valueName, bool wow64 = false) =>
            Try(() => { using (var key = Open(keyName, wow64, false)) return key != null && key.GetValueNames().Contains(valueName, StringComparer.OrdinalIgnoreCase); }, false);

        public int ReadInteger(string keyName, string valueName, int defaultValue)
        {
            int result;
            var value = GetValue(keyName, valueName, defaultValue);
            // Reads the default view; an int is returned as is, other values are parsed from their
            // text, so "15" gives 15 and "abc" or a missing value gives defaultValue.
            return value is int ? (int)value : int.TryParse(Convert.ToString(value), out result) ? result : defaultValue;
        }

        public bool MoveValue(string sourcePath, string destPath, string valueName, bool wow64)
        {
            if (!ValueExists(sourcePath, valueName, wow64))
                return false;
            // The value is copied with its kind before the source is deleted, so a failed write
            // keeps the source.
            return SetValue(destPath, valueName, GetValue(sourcePath, valueName, null, wow64), GetValueKind(sourcePath, valueName, wow64), wow64) && DeleteValue(sourcePath, valueName, wow64);
        }

        /// <summary>
        /// key64 and newKey64 are negated into wow64 flags, so true means the default view. Values
        /// are copied first, the destination key is then created so an empty key still arrives,
        /// subkeys move recursively with keepOriginalKey true, and only the top call deletes the
        /// source tree; a failure returns false with the destination partly written and the source
        /// intact.
        /// </summary>
        public bool MoveKey(string keyName, bool key64, string newKeyName, bool newKey64, bool keepOriginalKey)
        {
            if (!KeyExists(keyName, "", !key64))
                return false;
            foreach (var name in GetValueNames(keyName, "", !key64))
                if (!SetValue(newKeyName, name, GetValue(keyName, name, null, !key64), GetValueKind(keyName, name, !key64), !newKey64))
                    return false;
            CreateKey(newKeyName, "", !newKey64);
            foreach (var sub in GetSubKeyNames(keyName, "", !key64))
                if (!MoveKey(Join(keyName, sub), key64, Join(newKeyName, sub), newKey64, true))
                    return false;
            return keepOriginalKey || DeleteKey(keyName, "", !key64);
        }

        /// <summary>
        /// Keeps HKEY_USERS subkeys starting with "S-1-5-21-" and drops the companion keys ending
        /// in "_Classes".
        /// </summary>
        public List<string> GetAllUserSids() => GetSubKeyNames("HKEY_USERS", "").Where(s => s.StartsWith("S-1-5-21-") && !s.EndsWith("_Classes")).ToList();

        /// <summary>
        /// A name that can't be translated gives an empty string through Try.
        /// </summary>
        public string GetSidByUserName(string userName) => Try(() => ((SecurityIdentifier)new NTAccount(userName).Translate(typeof(SecurityIdentifier))).Value, string.Empty);

        public string GetUserNameBySid(string userSid) => Try(() => ((NTAccount)new SecurityIdentifier(userSid).Translate(typeof(NTAccount))).Value, string.Empty);

        /// <summary>
        /// Only builds the path; the key is not checked.
        /// </summary>
        public string GetUserProfileKeyBySid(string userSid) => Join(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList", userSid);
    }

    /// <summary>Services through ServiceController; start modes and the delayed flag in the service's registry key.</summary>
    public class ServicesBackend : IServicesBackend
    {
        /// <summary>
        /// Ends with a backslash so a service name can be appended directly.
        /// </summary>
        private const string ServicesKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\";
        private readonly RegistryBackend _registry = new RegistryBackend();

        /// <summary>
        /// While empty, GetServices reports no service as shadow-protected.
        /// </summary>
        public string ShadowSuffix { get; set; } = "";

        /// <summary>
        /// The controller is disposed after the action; any exception, such as an unknown service
        /// or a wait that runs out, logs a warning and returns false.
        /// </summary>
        private static bool Control(string serviceName, Action<ServiceController> action)
        {
            try
            {
                using (var service = new ServiceController(serviceName)) action(service);
                return true;
            }
            catch (Exception e)
            {
                Log.Warning(LogModule.PrivacyProfile, "Service " + serviceName + ": " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Waits up to 30 seconds for Running; a timeout throws inside Control, so false is
        /// returned though the service may still be starting.
        /// </summary>
        public bool StartService(string serviceName) => Control(serviceName, s => { s.Start(); s.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30)); });

        public bool StopService(string serviceName) => Control(serviceName, s => { s.Stop(); s.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30)); });

        public bool GetServiceStatus(string serviceName, out ServiceControllerStatus serviceStatus)
        {
            var status = ServiceControllerStatus.Stopped;
            // status stays Stopped when reading it failed.
            var ok = Control(serviceName, s => status = s.Status);
            serviceStatus = status;
            return ok;
        }

        /// <summary>Start values of the service key: 2 automatic, 3 manual, 4 disabled.</summary>
        public bool SetServiceStartMode(string serviceName, ServiceStartMode startMode) =>
            _registry.KeyExists(ServicesKey + serviceName, "") && _registry.SetValue(ServicesKey + serviceName, "Start", (int)startMode, RegistryValueKind.DWord);

        /// <summary>
        /// A Start value that is missing or not an int gives false with Disabled; any other number
        /// is cast to the enum unchecked.
        /// </summary>
        public bool GetServiceStartMode(string serviceName, out ServiceStartMode startMode)
        {
            startMode = ServiceStartMode.Disabled;
            var value = _registry.GetValue(ServicesKey + serviceName, "Start", null);
            if (!(value is int))
                return false;
            startMode = (ServiceStartMode)(int)value;
            return true;
        }

        /// <summary>
        /// Writes only for services whose key exists; DelayedAutostart becomes 1 or 0.
        /// </summary>
        public bool DelayService(string serviceName, bool delayed) =>
            _registry.KeyExists(ServicesKey + serviceName, "") && _registry.SetValue(ServicesKey + serviceName, "DelayedAutostart", delayed ? 1 : 0, RegistryValueKind.DWord);

        /// <summary>A shadow copy of the service key (name + ShadowSuffix) is kept to restore it.</summary>
        public bool InstallService(string serviceName, ServiceStartMode startMode) =>
            _registry.MoveKey(ServicesKey + serviceName + ShadowSuffix, true, ServicesKey + serviceName, true, false) && SetServiceStartMode(serviceName, startMode);

        /// <summary>
        /// Moves the live key under the shadow name and deletes the original; InstallService moves
        /// it back and then sets the start mode. Both pass true for the 64 flags, so the default
        /// view is used.
        /// </summary>
        public bool UninstallService(string serviceName) =>
            _registry.MoveKey(ServicesKey + serviceName, true, ServicesKey + serviceName + ShadowSuffix, true, false);

        public List<ServiceInfo> GetServices()
        {
            try
            {
                // A service is marked protected when a key with its name plus ShadowSuffix exists.
                return ServiceController.GetServices().Select(s => new ServiceInfo
                {
                    Name = s.ServiceName, DisplayName = s.DisplayName,
                    IsShadowCopyProtected = !string.IsNullOrEmpty(ShadowSuffix) && _registry.KeyExists(ServicesKey + s.ServiceName + ShadowSuffix, "")
                }).ToList();
            }
            catch (Exception e)
            {
                // Any failure while listing gives an empty list.
                Log.Warning(LogModule.PrivacyProfile, "Services: " + e.Message);
                return new List<ServiceInfo>();
            }
        }
    }

    /// <summary>Scheduled tasks by folder path and name.</summary>
    public class SchedulerBackend : ISchedulerBackend
    {
        private static Microsoft.Win32.TaskScheduler.Task Find(string taskName, string taskPath)
        {
            try
            {
                // taskPath "Folder\Sub\" with name "T" gives "\Folder\Sub\T"; a lookup that throws
                // is logged and yields null.
                return Microsoft.Win32.TaskScheduler.TaskService.Instance.GetTask("\\" + taskPath.Trim('\\') + "\\" + taskName);
            }
            catch (Exception e)
            {
                Log.Warning(LogModule.PrivacyProfile, "Task " + taskName + ": " + e.Message);
                return null;
            }
        }

        public bool TaskExists(string taskName, string taskPath) => Find(taskName, taskPath) != null;

        public bool EnableTask(string taskName, string taskPath, bool isEnabled)
        {
            var task = Find(taskName, taskPath);
            if (task == null)
                return false;
            // Sets Enabled on the task object that was found.
            task.Enabled = isEnabled;
            return true;
        }

        public bool IsTaskEnabled(string taskName, string taskPath, out bool isEnabled)
        {
            var task = Find(taskName, taskPath);
            // isEnabled is false for a missing task; the return value tells whether it was found.
            isEnabled = task != null && task.Enabled;
            return task != null;
        }
    }

    /// <summary>The rule lines of the privacy profile, from the product's definition file.</summary>
    public class PrivacyProfileBackend : IPrivacyProfileBackend
    {
        [Dependency]
        public IUnityContainer Container { get; set; }

        public List<string> LoadRules()
        {
            try
            {
                var content = "";
                // A registered loader is preferred, otherwise a new DefinitionFileLoaderBackend is
                // used; a null Container throws inside the try and ends in the empty list.
                var loader = Container.IsRegistered<IDefinitionFileLoaderBackend>() ? Container.Resolve<IDefinitionFileLoaderBackend>() : new DefinitionFileLoaderBackend();
                // CR is removed before splitting on LF, so CRLF and LF files both give one entry
                // per line; a trailing newline leaves a final empty entry.
                if (loader.Load(ref content, "sdf\\privacyprofile.sdf", ""))
                    return content.Replace("\r", "").Split('\n').ToList();
            }
            catch (Exception e)
            {
                Log.Error(LogModule.PrivacyProfile, "Cannot load the privacy rules: " + e.Message);
            }
            // Reached when Load fails or an exception was logged: no rules.
            return new List<string>();
        }
    }
}
