// Reads and writes one registry value (RegistryHelper is missing from the first commit).
using Microsoft.Win32;

namespace Dalrotia.GameBooster.Core.CommonUtils
{
    public static class RegistryHelper
    {
        /// <summary>The value, or null when the key or value is missing.</summary>
        public static object Read(RegistryKey root, string path, string name)
        {
            using (var key = root.OpenSubKey(path))
                return key?.GetValue(name);
        }

        /// <summary>Writes a DWORD, creating the key when needed.</summary>
        public static void Write(RegistryKey root, string path, string name, int value)
        {
            using (var key = root.CreateSubKey(path))
                key.SetValue(name, value, RegistryValueKind.DWord);
        }
    }
}
