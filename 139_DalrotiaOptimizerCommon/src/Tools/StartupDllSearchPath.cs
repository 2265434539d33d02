using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Dalrotia.Optimizer.Common.Tools
{
    public static class StartupDllSearchPath
    {
        #region Import kernel32.dll

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool SetDllDirectory(string lpPathName);

        #endregion

        private static readonly String[] AllowedDlls;

        static StartupDllSearchPath()
        {
            /*
             Deployment dll's
            */
            AllowedDlls = new [] {"AARKRFA.dll",               "CommonServiceLocator.dll",
                                  "Dia2Lib.dll",                "msvcp120.dll",            "msvcr120.dll",
                                  "msvcp140.dll",              "vcruntime140.dll",         "Newtonsoft.Json.dll",
                                  "OSExtensions.dll",           "ServiceStack.Text.dll",   "SharpRaven.dll",           "SharpShell.dll",
                                  "ToggleSwitch.dll",           "TraceReloggerLib.dll",    "NtfsReader.dll",           "RegHelper.dll",
                                  "Speedup.dll"};
            // Scans only the module directory; DLLs matched by the vendor prefixes or the allow
            // list are skipped.
            var files = Directory.GetFiles(GetModuleDir(), "*.dll", SearchOption.TopDirectoryOnly);
            foreach (var file in files)
            {
                var fileName = Path.GetFileName(file);

                if (string.IsNullOrWhiteSpace(fileName) ||
                    IsVendorDll(fileName, "Dalrotia") ||
                    IsVendorDll(fileName, "System") ||
                    IsVendorDll(fileName, "Microsoft") ||
                    AllowedDlls.Any(i => i.Equals(fileName, StringComparison.InvariantCultureIgnoreCase)))
                {
                    continue;
                }

                // Any other DLL found terminates the process with code -4242.
                ExitIfInWrongLocation(fileName);
            }
        }

        private static bool IsVendorDll(string fileName, string vendor)
        {
            // Needs the vendor name followed by a dot, so "SystemX.dll" does not match "System".
            return fileName.StartsWith(vendor + ".", true, System.Globalization.CultureInfo.InvariantCulture) &&
                   Path.GetExtension(fileName).Equals(".dll", StringComparison.InvariantCultureIgnoreCase);
        }

        private static string GetModuleDir()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        ///     Hardens the DLL lookup order by putting the module directory into the search path in place of the current directory.
        /// </summary>
        public static void SecureOrder()
        {
            try
            {
                SetDllDirectory(GetModuleDir());
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        ///  Terminate the app if the specified assembly exists.
        /// </summary>
        /// <param name="dllName">
        ///  The name of the assembly to check for, including the .dll extension.
        ///  If the assembly exists then the module is run from a corrupted deployment and must terminate.
        /// </param>
        /// <param name="appName">
        ///  The name of the terminating application used for event logging.
        /// </param>
        /// <remarks>
        ///  This method is useful to detect modified deployments with assemblies that belong to other installation sets.
        /// </remarks>
        public static void ExitIfInWrongLocation(string dllName, string appName = "")
        {
            if (!File.Exists(Path.Combine(GetModuleDir(), dllName)))
                return;
            EventLog.WriteEntry(string.IsNullOrEmpty(appName) ? "Dalrotia" : appName, "Installation is corrupted (" + dllName + ")", EventLogEntryType.Error);
            Environment.Exit(-4242);
        }
    }
}
