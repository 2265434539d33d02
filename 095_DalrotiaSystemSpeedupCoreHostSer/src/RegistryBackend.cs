// The registry backend (IRegistryBackend, 131) that no first-commit file implements, over Microsoft.Win32.Registry.
// Keys are full paths ("HKEY_LOCAL_MACHINE\..."), '/' from Path.Combine counts as '\'; wow64 picks the 32-bit view.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Win32;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    /// <summary>
    /// Every public member catches its own exceptions through Try, so callers get false, an empty
    /// list, their default or Unknown, never an exception.
    /// </summary>
    public class RegistryBackend : IRegistryBackend
    {
        private const string ProfileList = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList";

        /// <summary>
        /// Reports the operating system's bitness, not the bitness of the running process.
        /// </summary>
        public string View => Environment.Is64BitOperatingSystem ? "64" : "32";

        /// <summary>
        /// Splits a full path at its first backslash into hive and subpath; for example,
        /// "HKLM/Software/Foo" gives hive HKLM and "Software\Foo". Hive names match without regard
        /// to case, and an unknown hive makes the dictionary indexer throw, which the calling Try
        /// turns into its fallback.
        /// </summary>
        private static RegistryKey Open(string keyName, bool wow64, bool write = false, bool create = false)
        {
            var path = keyName.Replace('/', '\\').Trim('\\');
            var i = path.IndexOf('\\');
            var hive = i < 0 ? path : path.Substring(0, i);
            var sub = i < 0 ? "" : path.Substring(i + 1);
            var hives = new Dictionary<string, RegistryHive>(StringComparer.OrdinalIgnoreCase)
            {
                { "HKEY_LOCAL_MACHINE", RegistryHive.LocalMachine }, { "HKLM", RegistryHive.LocalMachine },
                { "HKEY_CURRENT_USER", RegistryHive.CurrentUser }, { "HKCU", RegistryHive.CurrentUser },
                { "HKEY_USERS", RegistryHive.Users }, { "HKU", RegistryHive.Users },
                { "HKEY_CLASSES_ROOT", RegistryHive.ClassesRoot }, { "HKCR", RegistryHive.ClassesRoot },
            };
            // wow64 picks the 32-bit view; otherwise the view is Default, which is the process's
            // own view.
            var root = RegistryKey.OpenBaseKey(hives[hive], wow64 ? RegistryView.Registry32 : RegistryView.Default);
            // A bare hive name returns the base key itself, and the caller's using block disposes
            // it.
            if (sub.Length == 0) return root;
            // OpenSubKey returns null for a missing key, which is why the read paths check for
            // null. With create, CreateSubKey makes every missing level and returns the key
            // writable.
            return create ? root.CreateSubKey(sub) : root.OpenSubKey(sub, write);
        }

        /// <summary>
        /// "HKLM\Software\" and "Foo" give "HKLM\Software\Foo". Only trailing separators of the
        /// root are trimmed.
        /// </summary>
        private static string Join(string root, string sub) => root.TrimEnd('\\', '/') + "\\" + sub;

        private static T Try<T>(Func<T> f, T fallback) { try { return f(); } catch (Exception) { return fallback; } }

        public bool CreateKey(string rootKeyName, string subKeyName, bool wow64 = false) =>
            Try(() => { using (var k = Open(Join(rootKeyName, subKeyName), wow64, true, true)) return k != null; }, false);

        public bool KeyExists(string rootKeyName, string subKeyName, bool wow64 = false) =>
            Try(() => { using (var k = Open(Join(rootKeyName, subKeyName), wow64)) return k != null; }, false);

        /// <summary>
        /// A missing key and a failed read both count as empty.
        /// </summary>
        public bool IsKeyEmpty(string rootKeyName, string subKeyName, bool wow64 = false) =>
            Try(() => { using (var k = Open(Join(rootKeyName, subKeyName), wow64)) return k == null || k.SubKeyCount + k.ValueCount == 0; }, true);

        /// <summary>
        /// Opens the root writable and removes the whole subtree under it. A subtree that does not
        /// exist still gives true, while a root that cannot be opened gives false.
        /// </summary>
        public bool DeleteKey(string rootKeyName, string subKeyName, bool wow64 = false) =>
            Try(() => { using (var k = Open(rootKeyName, wow64, true)) { k.DeleteSubKeyTree(subKeyName.Replace('/', '\\'), false); return true; } }, false);

        public List<string> GetSubKeyNames(string rootKeyName, string subKeyName, bool wow64 = false) =>
            Try(() => { using (var k = Open(Join(rootKeyName, subKeyName), wow64)) return k?.GetSubKeyNames().ToList() ?? new List<string>(); }, new List<string>());

        public List<string> GetValueNames(string rootKeyName, string subKeyName, bool wow64 = false) =>
            Try(() => { using (var k = Open(Join(rootKeyName, subKeyName), wow64)) return k?.GetValueNames().ToList() ?? new List<string>(); }, new List<string>());

        public object GetValue(string keyName, string valueName, object defaultValue, bool wow64 = false) =>
            Try(() => { using (var k = Open(keyName, wow64)) return k == null ? defaultValue : k.GetValue(valueName, defaultValue); }, defaultValue);

        public RegistryValueKind GetValueKind(string keyName, string valueName, bool wow64 = false) =>
            Try(() => { using (var k = Open(keyName, wow64)) return k?.GetValueKind(valueName) ?? RegistryValueKind.Unknown; }, RegistryValueKind.Unknown);

        /// <summary>
        /// The key path is created if it is missing, so setting a value never needs a CreateKey
        /// call first.
        /// </summary>
        public bool SetValue(string keyName, string valueName, object value, RegistryValueKind valueKind, bool wow64 = false) =>
            Try(() => { using (var k = Open(keyName, wow64, true, true)) { k.SetValue(valueName, value, valueKind); return true; } }, false);

        /// <summary>
        /// Returns true whenever the key exists, even if the value was not there.
        /// </summary>
        public bool DeleteValue(string keyName, string valueName, bool wow64 = false) =>
            Try(() => { using (var k = Open(keyName, wow64, true)) { k?.DeleteValue(valueName, false); return k != null; } }, false);

        /// <summary>
        /// Passing null as the default is what separates a missing value from a present one.
        /// </summary>
        public bool ValueExists(string keyName, string valueName, bool wow64 = false) => GetValue(keyName, valueName, null, wow64) != null;

        public bool MoveValue(string sourcePath, string destPath, string valueName, bool wow64)
        {
            var value = GetValue(sourcePath, valueName, null, wow64);
            // Short-circuit order matters here. Nothing is written when the source value is
            // missing, and the source is deleted only after the destination write has succeeded,
            // so a failed write leaves the source in place. The kind is copied too; it becomes
            // Unknown if it cannot be read.
            return value != null && SetValue(destPath, valueName, value, GetValueKind(sourcePath, valueName, wow64), wow64) && DeleteValue(sourcePath, valueName, wow64);
        }

        /// <summary>
        /// Always reads in the default view. Convert accepts DWORD values and numeric strings, so
        /// "12" gives 12; anything else falls back to defaultValue.
        /// </summary>
        public int ReadInteger(string keyName, string valueName, int defaultValue) =>
            Try(() => Convert.ToInt32(GetValue(keyName, valueName, defaultValue)), defaultValue);

        /// <summary>
        /// The string default is parsed the same way, and one that cannot be parsed, such as "abc",
        /// becomes 0.
        /// </summary>
        public int ReadInteger(string keyName, string valueName, string defaultValue) =>
            ReadInteger(keyName, valueName, Try(() => Convert.ToInt32(defaultValue), 0));

        /// <summary>
        /// key64 and newKey64 mean the 64-bit view, the opposite sense of wow64, which is why Copy
        /// and DeleteKey negate them. The original is removed only after the whole copy has
        /// returned, and any exception gives false, possibly after part of the copy has been made.
        /// </summary>
        public bool MoveKey(string keyName, bool key64, string newKeyName, bool newKey64, bool keepOriginalKey) => Try(() =>
        {
            Copy(keyName, key64, newKeyName, newKey64);
            if (!keepOriginalKey)
            {
                // The key name is split at its first backslash into hive and subkey. A name
                // without a backslash makes Substring throw, so the move reports false after the
                // copy has already been made.
                var path = keyName.Replace('/', '\\');
                var i = path.IndexOf('\\');
                DeleteKey(path.Substring(0, i), path.Substring(i + 1), !key64);
            }
            return true;
        }, false);

        /// <summary>
        /// Copies depth-first. The destination key is created even when the source has no values;
        /// then the values are copied, then each subkey recursively. A missing source copies
        /// nothing and returns without error.
        /// </summary>
        private void Copy(string from, bool from64, string to, bool to64)
        {
            using (var source = Open(from, !from64))
            {
                if (source == null) return;
                using (Open(to, !to64, true, true)) { }
                foreach (var name in source.GetValueNames())
                    SetValue(to, name, source.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames), source.GetValueKind(name), !to64);
                foreach (var sub in source.GetSubKeyNames())
                    Copy(Join(from, sub), from64, Join(to, sub), to64);
            }
        }

        /// <summary>Export and import go through Windows' reg.exe.</summary>
        public bool ExportKey(string keyName, string fileName) => RunReg($"export \"{keyName}\" \"{fileName}\" /y");

        public bool ImportKey(string fileName) => RunReg($"import \"{fileName}\"");

        /// <summary>
        /// Waits for reg.exe with no timeout. Exit code 0 means success, and a failure to start
        /// gives false.
        /// </summary>
        private static bool RunReg(string arguments) => Try(() =>
        {
            using (var p = Process.Start(new ProcessStartInfo("reg.exe", arguments) { UseShellExecute = false, CreateNoWindow = true }))
            {
                p.WaitForExit();
                return p.ExitCode == 0;
            }
        }, false);

        /// <summary>
        /// An unknown account name, or a malformed or unmapped SID, makes Translate throw, and the
        /// result is "".
        /// </summary>
        public string GetSidByUserName(string userName) => Try(() => new NTAccount(userName).Translate(typeof(SecurityIdentifier)).Value, string.Empty);

        public string GetUserNameBySid(string userSid) => Try(() => new SecurityIdentifier(userSid).Translate(typeof(NTAccount)).Value, string.Empty);

        /// <summary>
        /// Reads ProfileList in the default view and keeps only SIDs beginning S-1-5-21-, the
        /// account SIDs of machine and domain users, which drops the built-in service accounts.
        /// </summary>
        public List<string> GetAllUserSids() => GetSubKeyNames("HKEY_LOCAL_MACHINE", ProfileList).Where(s => s.StartsWith("S-1-5-21-")).ToList();

        /// <summary>
        /// Only builds the path. It does not check that the user's hive is loaded.
        /// </summary>
        public string GetUserProfileKeyBySid(string userSid) => "HKEY_USERS\\" + userSid;
    }
}
