/*
 * Protects the folder of the executing assembly against unexpected DLLs and narrows the native DLL
 * search path to that folder. The static constructor runs before any member is first used, so even
 * a call to SecureOrder first scans the top-level *.dll files. Any file that has no accepted
 * vendor prefix and is not on the allow list causes ExitIfInWrongLocation to log the problem and
 * end the process. SecureOrder then sets the DLL directory and ignores any failure.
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
    /// <summary>
    /// Interface for securing application DLL search order, against preloader attacks (CVE-2015-0096)
    /// </summary>
    public static class StartupDllSearchPath
    {
        // EXTERNAL INTERFACES ------------------------------------------------------

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool SetDllDirectory(string lpPathName);


        // STATIC CONSTRUCTOR -------------------------------------------------------

        static StartupDllSearchPath()
        {
            // The scan runs once, during type initialization, so the process can end here before
            // the member that triggered it executes.
            CheckDlls();
        }


        // CONSTANTS ----------------------------------------------------------------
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
            "Speedup.dll"
        };


        /// <summary>
        /// The Windows API call for securing the application DLL search order
        /// see https://msdn.microsoft.com/en-us/library/windows/desktop/ms686203(v=vs.85).aspx).
        /// </summary>
        public static void SecureOrder()
        {
            try
            {
                // The bool result is not checked and any exception is swallowed, so startup
                // continues whatever the outcome.
                SetDllDirectory(GetModuleDir());
            }
            catch
            {
                // ignored
            }
        }


        /// <summary>
        /// Check if specified DLL exists in directory of the specified APPLICATION. if it exist, report back in eventlog
        /// and exit the application.
        /// </summary>
        public static void ExitIfInWrongLocation(string dllName, string appName = "")
        {
            // Only the module folder is checked. appName only selects the event log source, and an
            // empty value falls back to the fixed default below.
            string targetFile = Path.Combine(GetModuleDir(), dllName);
            if (File.Exists(targetFile))
            {
                EventLog.WriteEntry(string.IsNullOrEmpty(appName) ? "Dalrotia" : appName,
                    $"Installation is corrupted ({dllName})", EventLogEntryType.Error);
                // The process ends here with this exit code, so no later checks or callers run.
                Environment.Exit(-4242);
            }
        }


        // HELPERS ============================================================

        /// <summary>
        /// Checks all DLLs in folder and will exit the process if a DLL is found that is neither a vendor DLL nor allowed.
        /// </summary>
        private static void CheckDlls()
        {
            // Only the top directory is scanned; DLLs in subfolders such as x86 are never looked
            // at.
            string[] files = Directory.GetFiles(GetModuleDir(), "*.dll", SearchOption.TopDirectoryOnly);
            foreach (var file in files)
            {
                var fileName = Path.GetFileName(file);
                if (!string.IsNullOrWhiteSpace(fileName) &&
                    !IsVendorDll(fileName, "Dalrotia") && 
                    !IsVendorDll(fileName, "System") && 
                    !IsVendorDll(fileName, "Microsoft") &&
                    !AllowedDlls.Any(i => i.Equals(fileName, StringComparison.InvariantCultureIgnoreCase)))
                {
                    // The file is known to exist, so this always logs and exits at the first
                    // rejected DLL, and the remaining files are not examined.
                    ExitIfInWrongLocation(fileName);
                }
            }
        }

        private static bool IsVendorDll(string fileName, string vendor)
        {
            // The prefix must include the dot. For example, "System.Data.SQLite.dll" matches
            // vendor "System", but "SystemX.dll" does not.
            return fileName.StartsWith($"{vendor}.", true, CultureInfo.InvariantCulture) &&
                   Path.GetExtension(fileName).Equals(".dll", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// This derives the folder the same way StartupAssemblyLoadVerifier does, so both classes
        /// inspect the same directory.
        /// </summary>
        private static string GetModuleDir()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }
    }
}
