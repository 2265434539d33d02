/*
 * Guards the program directory against unexpected DLLs and narrows where native DLLs are loaded
 * from. The static constructor runs once, before the first use of the class, and scans the
 * top-level DLL files. Any file that lacks a vendor prefix and is not in AllowedDlls goes to
 * ExitIfInWrongLocation, which writes an event log error and ends the process. SecureOrder
 * separately makes the same module directory the DLL search directory, and both rely on
 * GetModuleDir.
 */
using System.IO;
using System.Reflection;
using static System.StringComparison;
using static System.Diagnostics.EventLogEntryType;
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace Dalrotia.Optimizer.Common.Tools
{
    public static class StartupDllSearchPath
    {
        /// <summary>
        /// Dll which can be loaded from other files then Dalrotia ones
        /// </summary>
        private static readonly string[] AllowedDlls =
        {
            "AARKRFA.dll",
            "CommonServiceLocator.dll",
            "Dia2Lib.dll",
            "msvcp120.dll",
            "msvcr120.dll",
            "msvcp140.dll",
            "vcruntime140.dll",
            "Newtonsoft.Json.dll",
            "OSExtensions.dll",
            "ServiceStack.Text.dll",
            "SharpRaven.dll",
            "SharpShell.dll",
            "ToggleSwitch.dll",
            "TraceReloggerLib.dll",
            "NtfsReader.dll",
            "RegHelper.dll",
            "Speedup.dll",
        };

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool SetDllDirectory(string lpPathName);

        /// <summary>
        /// As a static constructor, this scan runs before the first call to SecureOrder or
        /// ExitIfInWrongLocation, and an exception thrown here surfaces at that call as a
        /// TypeInitializationException.
        /// </summary>
        static StartupDllSearchPath()
        {
            foreach (string dll in Directory.GetFiles(GetModuleDir(), "*.dll", SearchOption.TopDirectoryOnly))
            {
                var fileName = Path.GetFileName(dll);
                if (string.IsNullOrWhiteSpace(fileName) ||
                    IsVendorDll(fileName, "Dalrotia") ||
                    IsVendorDll(fileName, "System") ||
                    IsVendorDll(fileName, "Microsoft") ||
                    AllowedDlls.Any(i => i.Equals(fileName, InvariantCultureIgnoreCase)))
                {
                    continue;
                }

                // The name comes straight from the directory listing, so the existence check
                // inside normally holds and the process ends at the first unexpected DLL.
                ExitIfInWrongLocation(fileName);
            }
        }

        /// <summary>
        /// The dot after the vendor name is required: "System.Data.dll" matches the vendor
        /// "System", but "SystemTools.dll" does not.
        /// </summary>
        private static bool IsVendorDll(string fileName, string vendor) =>
            fileName.StartsWith($"{vendor}.", true, CultureInfo.InvariantCulture) &&
            Path.GetExtension(fileName).Equals(".dll", InvariantCultureIgnoreCase);

        private static string GetModuleDir() =>
            Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        /// <summary>
        /// http://msdn.microsoft.com/en-us/library/dd233060.aspx
        /// </summary>
        public static void SecureOrder()
        {
            try
            {
                // Exceptions are swallowed so that startup continues with the default DLL search
                // order.
                SetDllDirectory(GetModuleDir());
            }
            catch
            {
                // ignored
            }
        }
        
        /// <summary>
        /// Exits if file exists.
        /// </summary>
        public static void ExitIfInWrongLocation(string dllName, string appName = "")
        {
            // Nothing happens when the file is absent; otherwise the entry goes to appName, or to
            // a fixed source name when appName is empty, and the process exits with -4242.
            if (File.Exists(Path.Combine(GetModuleDir(), dllName)))
            {
                System.Diagnostics.EventLog.WriteEntry(string.IsNullOrEmpty(appName) ? "Dalrotia" : appName, $"Installation is corrupted ({dllName})", Error);
                Environment.Exit(-4242);
            }
        }
    }
}
