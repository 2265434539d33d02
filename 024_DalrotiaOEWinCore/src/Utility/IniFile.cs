/*
 * Writes single key/value pairs into an INI file through the Win32 WritePrivateProfileString call,
 * rejecting an empty section or key first and turning a failed write into a Win32Exception that
 * carries the error code.
 */
#define CODE_ANALYSIS

using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Dalrotia.OE.WinCore.Interface.Utility;

namespace Dalrotia.OE.WinCore.Utility
{
    public class IniFile : IIniFile
    {
        public IniFile(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        public void Write(string section, string key, string value)
        {
            if (string.IsNullOrEmpty(section))
            {
                throw new ArgumentException("The argument should not be empty", "section");
            }

            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("The argument should not be empty", "key");
            }

            // The value is passed unchecked; per the Win32 API a null value deletes the key rather
            // than writing an empty entry.
            bool success = NativeMethods.WritePrivateProfileString(section, key, value, this.Path);
            if (!success)
            {
                // Read right after the call, which the import's SetLastError makes possible.
                var lastError = Marshal.GetLastWin32Error();
                throw new System.ComponentModel.Win32Exception(lastError, "Writing to ini file failed.");
            }
        }

        private static class NativeMethods
        {
            [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern bool WritePrivateProfileString(string section, string key, string value, string filePath);
        }
    }
}
