/*
 * Lists the display names of programs registered under the machine-wide Uninstall keys.
 * CollectSoftwareFromRegistry walks the native Uninstall key and, on a 64-bit OS, also the
 * WOW6432Node one; for each subkey name from EnumRegKeys it asks GetStringValue for DisplayName
 * and keeps only non-empty names. Win32Api supplies the native registry calls, opening keys with
 * the 64-bit view so that a 32-bit process sees the same keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace Dalrotia.SystemSpeedup.Analyzer.SoftwareDetector
{
 
    /// <summary>
    /// RegistryReader fills only Name; because the result is a HashSet and struct equality compares
    /// all fields, two subkeys with the same display name yield one entry.
    /// </summary>
    public struct SoftwareModel
    {
        public string Name;
        public string Publisher;
        public string Version;
    }

    public static class RegistryReader
    {
        private const string _uninstallRegPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
        private const string _uninstallWOWRegPath = "SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall";

        public static IEnumerable<SoftwareModel> CollectSoftwareFromRegistry()
        {
            bool is64Bit = SystemInfo.IsOS64Bit();
            IntPtr wow64State = IntPtr.Zero;

            var searchPaths = new List<string>()
            {
                _uninstallRegPath
            };

            if (is64Bit)
            {
                searchPaths.Add(_uninstallWOWRegPath);
                // wow64State receives the value that Wow64RevertWow64FsRedirection needs; the
                // finally block passes it back, so the revert runs even if enumeration throws.
                Win32Api.Wow64DisableWow64FsRedirection(ref wow64State);
            }

            var result = new HashSet<SoftwareModel>();
            try
            {
                foreach (var path in searchPaths)
                {
                    List<String> keyNames = Win32Api.EnumRegKeys(RegistryHive.LocalMachine, path);

                    foreach (var key in keyNames)
                    {
                        var app = new SoftwareModel();

                        // GetStringValue returns an empty string rather than null when the value
                        // cannot be read, so such subkeys are skipped below.
                        app.Name = Win32Api.GetStringValue(path, key, "DisplayName");

                        if (!string.IsNullOrEmpty(app.Name))
                        {
                            result.Add(app);
                        }
                    }
                }
            }
            finally
            {
                if (is64Bit)
                    Win32Api.Wow64RevertWow64FsRedirection(wow64State);
            }

            return result;
        }
    }

    public static class Win32Api
    {
        private const int KEY_READ = 0x20019; //0x20019 = Read

        /// <summary>
        /// Restricts RegGetValue to values of type REG_SZ.
        /// </summary>
        private const UInt32 RRF_RT_REG_SZ = 2;

        //This is used to allow a 32 bit app to access 64 bit registry keys.
        private const int KEY_WOW64_64KEY = 0x0100;

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool Wow64RevertWow64FsRedirection(IntPtr ptr);

        [DllImport("advapi32.dll", EntryPoint = "RegOpenKeyEx", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern int RegOpenKeyEx(uint hKey, string subKey, int ulOptions, int samDesired,
            out UIntPtr hkResult);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern int RegCloseKey(UIntPtr hKey);

        [DllImport("advapi32.dll")]
        private static extern int RegEnumKeyEx(
            UIntPtr hkey,
            uint index,
            StringBuilder lpName,
            ref uint lpcbName,
            IntPtr reserved,
            IntPtr lpClass,
            IntPtr lpcbClass,
            out long lpftLastWriteTime
            );

        [DllImport("Advapi32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true)]
        internal static extern long RegGetValue(uint hkey, string lpSubKey, string lpValue, uint dwFlags,
            out uint pdwType, StringBuilder value, ref uint pcbData);

        public static List<string> EnumRegKeys(RegistryHive rootKey, string keyPath)
        {
            List<String> _keyNames = new List<String>();

            UIntPtr hResult;

            // A zero return is ERROR_SUCCESS; when opening fails, the method returns an empty list
            // without logging.
            if (RegOpenKeyEx((uint)rootKey, keyPath, 0, KEY_READ | KEY_WOW64_64KEY, out hResult) == 0)
            {
                // maxKeyLength is both input and output: on entry it gives the buffer size in
                // characters, and on return it holds the length of the name written.
                uint maxKeyLength = 512;
                StringBuilder keyName = new StringBuilder((int)maxKeyLength);

                // The loop stops at the first nonzero result, normally when keyIndex passes the
                // last subkey, but any failing index also ends enumeration.
                uint keyIndex = 0;
                long lastWriteTime;
                while (RegEnumKeyEx(hResult, keyIndex++, keyName, ref maxKeyLength, IntPtr.Zero, IntPtr.Zero,
                    IntPtr.Zero, out lastWriteTime) == 0)
                {
                    // The previous call shrank maxKeyLength to the last name's length; without
                    // this reset, a longer next name would not fit and would end the loop early.
                    maxKeyLength = 512;
                    _keyNames.Add(keyName.ToString());
                }

                RegCloseKey(hResult);
            }

            return _keyNames;
        }

        /// <summary>
        /// Tries the managed API first on HKEY_LOCAL_MACHINE\keyPath\keyName, then falls back to
        /// RegGetValue through the 64-bit view; an empty or missing value gives an empty string
        /// either way.
        /// </summary>
        public static string GetStringValue(string keyPath, string keyName, string valueName)
        {
            // Path.Combine joins the parts with backslashes; GetValue yields null for a missing
            // key and the empty default for a missing value, and both lead to the native fallback.
            var result = (string) Registry.GetValue(Path.Combine("HKEY_LOCAL_MACHINE", Path.Combine(keyPath, keyName)), valueName, "");

            if (!string.IsNullOrEmpty(result))
            {
                return result;
            }

            UIntPtr hResult;
            if (RegOpenKeyEx(unchecked((uint) RegistryHive.LocalMachine), keyPath, 0,
                KEY_READ | KEY_WOW64_64KEY, out hResult) == 0)
            {
                uint maxKeyLength = 1024;
                StringBuilder stringValue = new StringBuilder((int) maxKeyLength);
                uint pdKeyType;
                // The parent keyPath is opened and keyName is passed as the subkey; RegGetValue's
                // return code is not checked, so the buffer contents alone decide the result.
                RegGetValue(hResult.ToUInt32(), keyName, valueName, RRF_RT_REG_SZ, out pdKeyType, stringValue,
                    ref maxKeyLength);
                if (string.IsNullOrEmpty(stringValue.ToString()))
                {
                    RegCloseKey(hResult);
                    return "";
                }
                else
                {
                    RegCloseKey(hResult);
                    return stringValue.ToString();
                }
            }
            // Reached only when the parent key could not be opened.
            Log.Add(keyName + "Error opening key", false);
            return "";
        }
    }
}
