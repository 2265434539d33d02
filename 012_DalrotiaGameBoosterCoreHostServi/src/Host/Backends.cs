// The registry and file-system backends the host services resolve (no implementation in the first commit).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalrotia.GameBooster.Core.BackendInterfaces;
using Dalrotia.GameBooster.Core.Service.Interface;
using Microsoft.Win32;

namespace Dalrotia.GameBooster.Core.Host.Services
{
    /// <summary>Microsoft.Win32 registry; the signed-in user's view is the current user's hive here.</summary>
    public class RegistryBackend : IRegistryBackend
    {
        /// <summary>
        /// Joins root and subkey, then splits the path at its first backslash: the part before it
        /// names the hive, in full or short form and matched case-insensitively, and the rest is
        /// opened read-only under that hive. For "HKLM" plus "Software\X" the hive is
        /// Registry.LocalMachine and the subkey opened is "Software\X". An unknown hive gives null,
        /// and so does a missing subkey. A path with no backslash returns the hive root itself.
        /// </summary>
        private static RegistryKey Open(string rootKeyName, string subKeyName)
        {
            // With an empty root, the subkey name must already start with the hive, and GetValue
            // relies on this.
            var path = string.IsNullOrEmpty(rootKeyName) ? subKeyName : Path.Combine(rootKeyName, subKeyName);
            var cut = path.IndexOf('\\');
            var hive = cut < 0 ? path : path.Substring(0, cut);
            RegistryKey root;
            switch (hive.ToUpperInvariant())
            {
                case "HKEY_LOCAL_MACHINE": case "HKLM": root = Registry.LocalMachine; break;
                case "HKEY_CURRENT_USER": case "HKCU": root = Registry.CurrentUser; break;
                case "HKEY_CLASSES_ROOT": case "HKCR": root = Registry.ClassesRoot; break;
                case "HKEY_USERS": case "HKU": root = Registry.Users; break;
                default: return null;
            }
            return cut < 0 ? root : root.OpenSubKey(path.Substring(cut + 1));
        }

        public bool KeyExists(string rootKeyName, string subKeyName, bool isUserSpecific = false)
        {
            // True when the key opens; the using block releases the handle at once.
            using (var key = Open(rootKeyName, subKeyName)) return key != null;
        }

        public List<string> GetSubKeyNames(string rootKeyName, string subKeyName, bool isUserSpecific = false)
        {
            // A key that cannot be opened yields an empty list rather than null, so callers can
            // enumerate without checks.
            using (var key = Open(rootKeyName, subKeyName)) return key?.GetSubKeyNames().ToList() ?? new List<string>();
        }

        public List<string> GetValueNames(string rootKeyName, string subKeyName, bool isUserSpecific = false)
        {
            using (var key = Open(rootKeyName, subKeyName)) return key?.GetValueNames().ToList() ?? new List<string>();
        }

        /// <summary>
        /// keyName is a full path that starts with the hive. A missing key, or a value that is
        /// absent, both give defaultValue back.
        /// </summary>
        public object GetValue(string keyName, string valueName, object defaultValue, bool isUserSpecific = false)
        {
            using (var key = Open("", keyName)) return key?.GetValue(valueName, defaultValue) ?? defaultValue;
        }
    }

    /// <summary>
    /// Passes calls straight to System.IO, so errors such as a missing directory surface as the
    /// framework's own exceptions.
    /// </summary>
    public class FileSystemBackend : IFileSystemBackend
    {
        public bool FileExists(string path) => File.Exists(path);
        public bool DirectoryExists(string directoryName) => Directory.Exists(directoryName);
        public string ReadAllText(string path) => File.ReadAllText(path);
        public StreamReader GenerateStreamReader(string path) => new StreamReader(path);
        public List<FileInfo> GetFiles(string directoryName, string searchPattern, SearchOption opt) => new DirectoryInfo(directoryName).GetFiles(searchPattern, opt).ToList();
        public List<DirectoryInfo> GetDirectories(string directoryName) => new DirectoryInfo(directoryName).GetDirectories().ToList();
        /// <summary>
        /// Sums the byte lengths of every file in the tree, subdirectories included; an empty tree
        /// gives 0.
        /// </summary>
        public long GetDirectorySize(string directoryName) => new DirectoryInfo(directoryName).GetFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
    }
}
