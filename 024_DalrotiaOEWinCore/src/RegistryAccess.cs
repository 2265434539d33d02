// Registry access through Microsoft.Win32 (first commit lacks the class; Mono keeps its own registry).
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.OE.WinCore.Interface;
using Microsoft.Win32;
using RegistryView = Dalrotia.OE.WinCore.Interface.RegistryView;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Exported for MEF; each instance keeps its own RegistryHive.
    /// </summary>
    [System.ComponentModel.Composition.Export(typeof(IRegistryAccess))]
    public class RegistryAccess : IRegistryAccess
    {
        /// <summary>
        /// Only full hive names are recognised, in any letter case; an abbreviation such as HKLM is
        /// treated as a subkey of RegistryHive.
        /// </summary>
        private static readonly Dictionary<string, RegistryHive> Hives = new Dictionary<string, RegistryHive>(StringComparer.OrdinalIgnoreCase)
        {
            { "HKEY_LOCAL_MACHINE", RegistryHive.LocalMachine }, { "HKEY_CURRENT_USER", RegistryHive.CurrentUser },
            { "HKEY_USERS", RegistryHive.Users }, { "HKEY_CLASSES_ROOT", RegistryHive.ClassesRoot }
        };

        /// <summary>
        /// Used for paths that do not begin with a hive name.
        /// </summary>
        public RegistryHive RegistryHive { get; set; } = RegistryHive.LocalMachine;

        public string GetValue(string keyPath, string valueName, RegistryView registryView) => Read(keyPath, valueName, registryView);

        public string GetValue(string keyPath, string valueName) => Read(keyPath, valueName, RegistryView.Default);

        private string Read(string keyPath, string valueName, RegistryView registryView)
        {
            // A missing key or value gives null; other value kinds go through ToString, so a DWORD
            // 1 gives "1" and a multi-string value gives "System.String[]".
            using (var key = Open(keyPath, registryView, false, false))
                return key?.GetValue(valueName)?.ToString();
        }

        public void SetValue(string keyPath, string valueName, object value, RegistryView registryView)
        {
            // Opened with create, so missing keys along the path are made first;
            // RegistryKey.SetValue picks the registry type from the .NET type, int becoming DWORD
            // and string becoming String.
            using (var key = Open(keyPath, registryView, true, true))
                key.SetValue(valueName, value);
        }

        public void DeleteValue(string keyPath, string valueName)
        {
            // A missing key or value is ignored, and the default view is always used.
            using (var key = Open(keyPath, RegistryView.Default, true, false))
                key?.DeleteValue(valueName, false);
        }

        public bool KeyExists(string keyPath, RegistryView registryView)
        {
            using (var key = Open(keyPath, registryView, false, false))
                return key != null;
        }

        /// <summary>
        /// CreateSubKey also opens a key that already exists, so repeated calls are harmless; the
        /// handle is released at once.
        /// </summary>
        public void CreateKey(string keyPath, RegistryView registryView) => Open(keyPath, registryView, true, true)?.Dispose();

        public void CreatePath(string keyPath, RegistryView registryView) => CreateKey(keyPath, registryView);

        public string[] GetSubKeys(string keyPath, RegistryView registryView)
        {
            using (var key = Open(keyPath, registryView, false, false))
                return key?.GetSubKeyNames() ?? new string[0];
        }

        public IEnumerable<string> GetSubKeyPaths(string keyPath, RegistryView registryView)
        {
            // The parent path is kept as given: "HKEY_LOCAL_MACHINE\SOFTWARE\X\" with subkey "A"
            // gives "HKEY_LOCAL_MACHINE\SOFTWARE\X\A".
            return GetSubKeys(keyPath, registryView).Select(name => keyPath.TrimEnd('\\') + "\\" + name).ToList();
        }

        private RegistryKey Open(string keyPath, RegistryView registryView, bool writable, bool create)
        {
            var hive = RegistryHive;
            // Splits at the first backslash only, so "HKEY_CURRENT_USER\Software\X" gives the hive
            // name and "Software\X".
            var parts = keyPath.Split(new[] { '\\' }, 2);
            if (Hives.TryGetValue(parts[0], out var named))
            {
                hive = named;
                keyPath = parts.Length > 1 ? parts[1] : string.Empty;
            }
            // Maps this library's view onto Microsoft.Win32's; any value other than Registry32 or
            // Registry64 means Default.
            var view = registryView == RegistryView.Registry32 ? Microsoft.Win32.RegistryView.Registry32
                : registryView == RegistryView.Registry64 ? Microsoft.Win32.RegistryView.Registry64 : Microsoft.Win32.RegistryView.Default;
            // Only the base key is disposed here; the returned subkey is a separate handle the
            // caller disposes, and OpenSubKey returns null when the key is missing.
            using (var root = RegistryKey.OpenBaseKey(hive, view))
                return create ? root.CreateSubKey(keyPath) : root.OpenSubKey(keyPath, writable);
        }
    }
}
