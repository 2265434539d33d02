// The msconfig side of the startup manager (MsconfigStartup) and the services backend's unsupported
// install/uninstall (as in the later version of this backend), which the host calls and no Optimizer file declares.
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using Microsoft.Win32;

namespace Dalrotia.Optimizer.Core.Host.Services
{
    public partial class ServicesBackend
    {
        public bool InstallService(string serviceName, ServiceStartMode startMode) => throw new NotSupportedException();

        public bool UninstallService(string serviceName) => throw new NotSupportedException();
    }
}

namespace Dalrotia.Optimizer.Core.Host.Services.Startup
{
    /// <summary>
    /// Enables and disables startup entries the way msconfig / Task Manager do: links and Run values through the
    /// StartupApproved records (first byte 2 enabled, 3 disabled), services through their Start value, with the former
    /// start type kept under MSConfig\services.
    /// </summary>
    public class MsconfigStartup
    {
        /// <summary>
        /// The StartupApproved base path: ApprovedKey appends StartupFolder, Run or Run32 to it,
        /// and Root picks the hive it is opened under.
        /// </summary>
        private const string Approved = @"Software\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\";
        /// <summary>
        /// This key holds one DWORD per disabled service, named after the service, with the Start
        /// value it had before DisableEntry. Its presence is what IsEntryDisabled checks for
        /// services.
        /// </summary>
        private const string ServicesBackup = @"SOFTWARE\Microsoft\Shared Tools\MSConfig\services";
        private readonly bool _isWin8OrHigher;

        public MsconfigStartup(bool isWin8OrHigher) { _isWin8OrHigher = isWin8OrHigher; }

        public int SessionId { get; set; }

        /// <summary>
        /// An empty or null UserName means a machine-wide entry under HKEY_LOCAL_MACHINE. Any other
        /// name selects HKEY_CURRENT_USER of the running process; the name itself is not looked up.
        /// </summary>
        private static RegistryKey Root(MsconfigItemInfo item) => string.IsNullOrEmpty(item.UserName) ? Registry.LocalMachine : Registry.CurrentUser;

        /// <summary>
        /// Example: a user's 32-bit Run value maps to HKCU plus StartupApproved\Run32, and a common
        /// startup-folder link maps to HKLM plus StartupApproved\StartupFolder. IsWow64 is ignored
        /// for links.
        /// </summary>
        private static string ApprovedKey(MsconfigItemInfo item) =>
            Approved + (item.EntityType == MscEntityType.Link ? "StartupFolder" : item.IsWow64 ? "Run32" : "Run");

        private static void SetApproved(MsconfigItemInfo item, bool enabled)
        {
            using (var key = Root(item).CreateSubKey(ApprovedKey(item)))
            {
                var value = new byte[12];
                value[0] = (byte)(enabled ? 2 : 3);
                // Bytes 1 to 3 always stay zero. A disabled record also carries the current time
                // as a FILETIME in bytes 4 to 11, while enabling writes zeros there.
                if (!enabled) BitConverter.GetBytes(DateTime.Now.ToFileTime()).CopyTo(value, 4);
                key.SetValue(item.Name, value, RegistryValueKind.Binary);
            }
        }

        private static void SetService(MsconfigItemInfo item, bool enabled)
        {
            // The backup key is created before the null check below, so it exists afterwards even
            // when no such service is registered.
            using (var service = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + item.Name, true))
            using (var backup = Registry.LocalMachine.CreateSubKey(ServicesBackup))
            {
                if (service == null) return;
                if (enabled)
                {
                    // This restores the saved start type, or 2 (automatic) when none was saved,
                    // then drops the backup so the service no longer counts as disabled. Example:
                    // a service with Start 3 before disabling comes back as 3.
                    service.SetValue("Start", backup.GetValue(item.Name, 2), RegistryValueKind.DWord);
                    backup.DeleteValue(item.Name, false);
                }
                else
                {
                    backup.SetValue(item.Name, service.GetValue("Start", 2), RegistryValueKind.DWord);
                    // 4 is the disabled start type. The previous value (2 if Start was absent) is
                    // kept first so EnableEntry can restore it.
                    service.SetValue("Start", 4, RegistryValueKind.DWord);
                }
            }
        }

        public void EnableEntry(MsconfigItemInfo item)
        {
            if (item.EntityType == MscEntityType.Service) SetService(item, true);
            else SetApproved(item, true);
        }

        public void DisableEntry(MsconfigItemInfo item)
        {
            if (item.EntityType == MscEntityType.Service) SetService(item, false);
            else SetApproved(item, false);
        }

        /// <summary>Links of the startup folder and Run values that StartupApproved marks disabled (first byte 3), per user or machine.</summary>
        public List<MsconfigItemInfo> GetDisabledItemsList(MscEntityType type, string userName)
        {
            var result = new List<MsconfigItemInfo>();
            var probe = new MsconfigItemInfo { EntityType = type, UserName = userName };
            var folder = Environment.GetFolderPath(string.IsNullOrEmpty(userName) ? Environment.SpecialFolder.CommonStartup : Environment.SpecialFolder.Startup);
            // Links have one approved key. Run values are read twice: first the native Run record,
            // then Run32 for 32-bit entries.
            foreach (var wow in type == MscEntityType.Link ? new[] { false } : new[] { false, true })
            {
                probe.IsWow64 = wow;
                using (var key = Root(probe).OpenSubKey(ApprovedKey(probe)))
                    foreach (var name in key?.GetValueNames() ?? new string[0])
                    {
                        // Only binary records whose first byte is 3 count; empty, non-binary or
                        // enabled (2) records are skipped.
                        if (!(key.GetValue(name) is byte[] value) || value.Length == 0 || value[0] != 3) continue;
                        var item = new MsconfigItemInfo { EntityType = type, Name = name, UserName = userName, IsWow64 = wow };
                        // A link's command and path are its file in the common or user startup
                        // folder. A Run entry's command is the string under the matching Run key
                        // (Wow6432Node for the 32-bit pass), or null when that value is gone or
                        // not a string.
                        if (type == MscEntityType.Link)
                            item.Command = item.Path = System.IO.Path.Combine(folder, name);
                        else
                            using (var run = Root(probe).OpenSubKey(@"Software\" + (wow ? @"Wow6432Node\" : "") + @"Microsoft\Windows\CurrentVersion\Run"))
                                item.Command = run?.GetValue(name) as string;
                        result.Add(item);
                    }
            }
            return result;
        }

        public bool IsEntryDisabled(MsconfigItemInfo item)
        {
            // A service counts as disabled only while MSConfig\services holds a value for it; its
            // current Start value is not read.
            if (item.EntityType == MscEntityType.Service)
                using (var backup = Registry.LocalMachine.OpenSubKey(ServicesBackup))
                    return backup?.GetValue(item.Name) != null;
            // A missing key or value, or one that is not a non-empty byte array, reads as enabled.
            using (var key = Root(item).OpenSubKey(ApprovedKey(item)))
                return key?.GetValue(item.Name) is byte[] value && value.Length > 0 && value[0] == 3;
        }
    }
}
