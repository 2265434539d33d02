// The installed-programs backend (IUninstallerBackend), implemented nowhere; written from its callers (the host's
// HostUninstallerService lists and removes entries, the device optimization worker (123) runs the uninstallers): the
// programs are the Uninstall keys of the machine and of the user, Windows updates those with a parent key or update type.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Win32;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    /// <summary>
    /// Nothing here catches exceptions. A registry value that cannot be converted, or an
    /// uninstaller that fails to start, throws to the caller.
    /// </summary>
    public class UninstallerBackend : IUninstallerBackend
    {
        private const string Uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        public List<ApplicationItem> GetApplicationItems(ApplicationType applicationType, string userSecurityId)
        {
            var items = new List<ApplicationItem>();
            // HKLM is opened in the process's default view. The user's root is added only when a
            // SID is given, and it is found only if that hive is loaded under HKEY_USERS. A
            // missing key is null; using accepts null, and the loop then sees no names.
            var roots = new List<KeyValuePair<string, RegistryKey>> { new KeyValuePair<string, RegistryKey>(@"HKEY_LOCAL_MACHINE\" + Uninstall, Registry.LocalMachine.OpenSubKey(Uninstall)) };
            if (!string.IsNullOrEmpty(userSecurityId))
                roots.Add(new KeyValuePair<string, RegistryKey>(@"HKEY_USERS\" + userSecurityId + @"\" + Uninstall, Registry.Users.OpenSubKey(userSecurityId + @"\" + Uninstall)));
            foreach (var root in roots)
                using (var key = root.Value)
                    foreach (var name in key?.GetSubKeyNames() ?? new string[0])
                        using (var entry = key.OpenSubKey(name))
                        {
                            // A subkey that cannot be opened gives a null title and is skipped.
                            var title = entry?.GetValue("DisplayName") as string;
                            // Entries without a display name, and those with SystemComponent set
                            // to 1, are hidden.
                            if (string.IsNullOrWhiteSpace(title) || Convert.ToInt32(entry.GetValue("SystemComponent", 0)) == 1)
                                continue;
                            // An entry counts as a Windows update if it has a ParentKeyName or if
                            // its ReleaseType contains "Update" (case-sensitive), as in "Security
                            // Update". Otherwise it is an application.
                            var type = entry.GetValue("ParentKeyName") != null || ((entry.GetValue("ReleaseType") as string) ?? "").Contains("Update")
                                ? ApplicationType.WindowsUpdate : ApplicationType.Application;
                            if (type != applicationType)
                                continue;
                            // Id is the number of items already added, so ids run 0, 1, 2 across
                            // both roots within one call and can change between calls. Size
                            // converts EstimatedSize from kilobytes to bytes, so 2048 gives
                            // 2097152. NoModify and NoRepair allow modify and repair when they are
                            // absent or 0.
                            var item = new ApplicationItem
                            {
                                Id = (uint)items.Count, Name = title, ApplicationType = type, RegistryLocation = root.Key + @"\" + name,
                                Version = entry.GetValue("DisplayVersion") as string ?? "", Publisher = entry.GetValue("Publisher") as string ?? "",
                                InstallPath = entry.GetValue("InstallLocation") as string ?? "", UninstallString = entry.GetValue("UninstallString") as string ?? "",
                                HelpLink = entry.GetValue("HelpLink") as string ?? "", Size = Convert.ToInt64(entry.GetValue("EstimatedSize", 0)) * 1024,
                                ModifyPath = entry.GetValue("ModifyPath") as string ?? "", IsModify = Convert.ToInt32(entry.GetValue("NoModify", 0)) == 0,
                                IsRepair = Convert.ToInt32(entry.GetValue("NoRepair", 0)) == 0,
                            };
                            // Only an 8-digit yyyyMMdd string is parsed; anything else leaves
                            // InstallDate at its default.
                            if (DateTime.TryParseExact(entry.GetValue("InstallDate") as string, "yyyyMMdd", null, System.Globalization.DateTimeStyles.None, out var date))
                                item.InstallDate = date;
                            // The spaces stay even when the version or publisher is empty.
                            item.FullName = item.Name + " " + item.Version + " " + item.Publisher;
                            items.Add(item);
                        }
            return items;
        }

        /// <summary>Runs the uninstall command line and waits for it; its exit code.</summary>
        public int RunUninstaller(string uninstallString)
        {
            // The whole command is wrapped in quotes after /c. The call waits with no timeout and
            // returns the process exit code.
            using (var process = Process.Start(new ProcessStartInfo("cmd.exe", "/c \"" + uninstallString + "\"") { UseShellExecute = false, CreateNoWindow = true }))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>
        /// Runs PowerShell through the same cmd route, and exit code 0 counts as removed.
        /// </summary>
        public bool UninstallWindowsStoreApp(string packageFullName) =>
            RunUninstaller("powershell.exe -NoProfile -Command Remove-AppxPackage -Package " + packageFullName) == 0;

        /// <summary>The program the uninstall string starts (quoted, or up to ".exe") is on the disk.</summary>
        public bool UninstallerOfItemExists(ApplicationItem item)
        {
            var command = (item.UninstallString ?? "").Trim();
            var path = command.StartsWith("\"") ? command.Substring(1, Math.Max(0, command.IndexOf('"', 1) - 1))
                : command.IndexOf(".exe", StringComparison.OrdinalIgnoreCase) is int end && end > 0 ? command.Substring(0, end + 4) : command;
            return File.Exists(path);
        }
    }
}
