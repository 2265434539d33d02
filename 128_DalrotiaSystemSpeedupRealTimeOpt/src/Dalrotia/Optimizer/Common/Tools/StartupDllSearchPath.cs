/*
 * Guards DLL loading at startup. The first use of the class runs its static constructor, which
 * scans this assembly's directory and ends the process through ExitIfInWrongLocation for any DLL
 * that is neither vendor-prefixed nor allow-listed. SecureOrder then makes that directory the
 * native DLL search directory.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Dalrotia.Optimizer.Common.Tools
{
    public static class StartupDllSearchPath
    {

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool SetDllDirectory(string lpPathName);



        /// <summary>
        /// Exact file names, compared ignoring case, tolerated beside vendor-prefixed DLLs.
        /// </summary>
        private static readonly string[] AllowedDlls = new[]
        {
            // native dependencies that can be loaded before SetDllDirectory call
            @"AARKRFA.dll",
            @"CommonServiceLocator.dll",
            @"Dia2Lib.dll",
            @"msvcp120.dll",
            @"msvcr120.dll",
            @"msvcp140.dll",
            @"vcruntime140.dll",
            @"Newtonsoft.Json.dll",
            @"OSExtensions.dll",
            @"ServiceStack.Text.dll",
            @"SharpRaven.dll",
            @"SharpShell.dll",
            @"ToggleSwitch.dll",
            @"TraceReloggerLib.dll",
            @"NtfsReader.dll",
            @"RegHelper.dll",
            @"Speedup.dll"
        };

        static StartupDllSearchPath()
        {
            // Only the top directory is scanned; DLLs in subfolders are not checked.
            foreach (var file in Directory.GetFiles(GetModuleDir(), "*.dll", SearchOption.TopDirectoryOnly))
            {
                var fileName = Path.GetFileName(file);

                if (String.IsNullOrWhiteSpace(fileName)) continue;

                // Files starting with "Dalrotia.", "System." or "Microsoft." pass by prefix alone,
                // so any DLL with those prefixes is accepted.
                if (IsVendorDll(fileName, "Dalrotia") || IsVendorDll(fileName, "System") || IsVendorDll(fileName, "Microsoft") || AllowedDlls.Any(i => i.Equals(fileName, StringComparison.InvariantCultureIgnoreCase))) continue;
                // The name came from an existing file, so this call normally logs an error and
                // exits with -4242.
                ExitIfInWrongLocation(fileName);
            }
        }

        /// <summary>
        /// Needs the vendor name plus a dot as a case-insensitive prefix, and a .dll extension:
        /// "system.data.dll" passes for System, "SystemTools.dll" does not.
        /// </summary>
        private static bool IsVendorDll(string fileName, string vendor)
        {
            return fileName.StartsWith(vendor + ".", true, CultureInfo.InvariantCulture) && Path.GetExtension(fileName).Equals(".dll", StringComparison.InvariantCultureIgnoreCase);
        }

        private static string GetModuleDir()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }



        /// <summary>
        /// The bool result of SetDllDirectory is ignored and exceptions are swallowed, so a failure
        /// leaves the search order unchanged with no report.
        /// </summary>
        public static void SecureOrder()
        {
            try
            {
                SetDllDirectory(GetModuleDir());
            }
            catch
            {
            }
        }


        /// <summary>
        /// Logs to the event log under "Dalrotia" unless appName is given, then exits with code
        /// -4242.
        /// </summary>
        public static void ExitIfInWrongLocation(string dllName, string appName = "")
        {
            // When the file is absent, the method returns and the caller carries on.
            if (File.Exists(Path.Combine(GetModuleDir(), dllName)))
            {
                EventLog.WriteEntry(String.IsNullOrEmpty(appName) ? "Dalrotia" : appName, "Installation is corrupted (" + dllName + ")", EventLogEntryType.Error);
                // ReSharper disable once LocalizableElement
                Environment.Exit(-4242);
            }
        }
    }
}
