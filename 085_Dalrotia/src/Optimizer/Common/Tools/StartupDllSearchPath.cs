/*
 * Stops the process when the directory of the assembly holding this class contains a DLL that is
 * neither vendor-prefixed nor allow-listed, and narrows the DLL search path to that directory. The
 * static constructor does the scan once, before any member runs, so the first call to SecureOrder
 * or ExitIfInWrongLocation scans first.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;

namespace Dalrotia.Optimizer.Common.Tools
{
    public static class StartupDllSearchPath
    {
        // ReSharper disable InconsistentNaming

        static readonly string[] AllowedDlls =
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
        // ReSharper restore InconsistentNaming

        static StartupDllSearchPath()
        {
            var modulDir = GetModuleDir();

            // Only the top level of the module directory is scanned; DLLs in subfolders are never
            // checked.
            foreach (var file in Directory.GetFiles(modulDir, "*.dll", SearchOption.TopDirectoryOnly))
            {
                var dllName = Path.GetFileName(file);
                if(string.IsNullOrWhiteSpace(dllName))
                    continue;

                // DLLs with the Dalrotia., System. or Microsoft. prefix, or listed in AllowedDlls,
                // are accepted. Name matching ignores case.
                if(IsVendorDll(dllName, "Dalrotia")
                || IsVendorDll(dllName, "System")
                || IsVendorDll(dllName, "Microsoft")
                || Array.Exists(AllowedDlls, i => i.Equals(dllName, StringComparison.InvariantCultureIgnoreCase)))
                   continue;

                // The name came from a listing of the module directory, and the check inside looks
                // in that same directory, so the process normally exits at the first unlisted DLL.
                ExitIfInWrongLocation(dllName);
            }
        }

        /// <summary>
        /// Needs a case-insensitive "vendor." prefix plus a .dll extension: "system.data.DLL"
        /// passes for System, while "SystemX.dll" or "Dalrotia.pdb" does not.
        /// </summary>
        private static bool IsVendorDll(string fileName, string vendor)
        {
            return fileName.StartsWith(vendor + ".", true, System.Globalization.CultureInfo.InvariantCulture)
                && Path.GetExtension(fileName).Equals(".dll", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// This is the directory of the assembly containing this class, which need not be the
        /// directory of the started executable.
        /// </summary>
        private static string GetModuleDir()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Changes the search order for application DLLs.
        /// </summary>
        public static void SecureOrder()
        {
            try
            {
                // SetDllDirectory adds this directory to the DLL search order and drops the
                // current directory from it; its false return is ignored and any exception is
                // swallowed, so startup continues either way.
                SetDllDirectory(GetModuleDir());
            }
            catch
            {
            }

        }

        /// <summary>
        /// If the file is located in the wrong folder (that is, in the working folder) then log and exit.
        /// </summary>
        public static void ExitIfInWrongLocation(string dllName, string appName = "")
        {
            // When the file exists, an error entry goes to the event log under appName, or
            // "Dalrotia" when appName is null or empty, and the process exits with code -4242.
            if (File.Exists(Path.Combine(GetModuleDir(), dllName)))
            {
                var application = string.IsNullOrEmpty(appName) ? "Dalrotia" : appName;
                var message = $"Installation is corrupted ({dllName})";
                EventLog.WriteEntry(application, message, EventLogEntryType.Error);
                Environment.Exit(-4242);
            }
        }
    }
}
