namespace Dalrotia.Optimizer.Common.Tools
{
    using System;
    using System.Linq;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Diagnostics;

    /// <summary>
    /// Restricting the DLL search order for the application to avoid accessing of a malicious DLL that is located in the current directory (CWD) [TASK-6377]
    /// </summary>
    public static class StartupDllSearchPath
    {
       [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
       private static extern bool SetDllDirectory(string lpPathName);

       /// <summary>
       /// The DLLs the applications are using and they are not signed (signature check are not supported)
       /// </summary>
       private static readonly string[] AllowedDlls = new[]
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

       /// <summary>
       /// Runs once, before the class is first used. Any top-level DLL in the module directory that
       /// is neither vendor-prefixed nor in AllowedDlls ends the process with exit code -4242.
       /// </summary>
       static StartupDllSearchPath()
       {
            // check only dlls from the module directory
            var files = Directory.GetFiles(GetModuleDir(), "*.dll", SearchOption.TopDirectoryOnly);
            foreach (var item in files)
            {
                var fileName = Path.GetFileName(item);

                if (String.IsNullOrWhiteSpace(fileName))
                {
                    continue;
                }

                // Vendor prefixes must be followed by a dot, so "System.Core.dll" passes but
                // "SystemX.dll" does not. All name matches ignore case.
                if (IsVendorDll(fileName, "Dalrotia")
                     || IsVendorDll(fileName, "System")
                     || IsVendorDll(fileName, "Microsoft")
                     || AllowedDlls.Any(i => i.Equals(fileName, StringComparison.InvariantCultureIgnoreCase)))
                {
                    continue;
                }

                // The file was just found in this directory, so this call always exits.
                ExitIfInWrongLocation(fileName);
            }
       }

       private static bool IsVendorDll(string fileName, string vendor) =>
            fileName.StartsWith(
                vendor + ".",
                true,
                System.Globalization.CultureInfo.InvariantCulture)
            && Path.GetExtension(fileName).Equals(
                ".dll",
                StringComparison.InvariantCultureIgnoreCase);

      private static string GetModuleDir() =>
            Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

      /// <summary>
      /// Restrict the DLL search order for the current process.
      /// </summary>
      public static void SecureOrder()
      {
          try
          {
              // Puts the module directory into the DLL search order in place of the current
              // directory. A failed call is not reported.
              SetDllDirectory(GetModuleDir());
          }
          catch
          {
          }
      }

      /// <summary>
      /// Just abort the application launch if DLL file exists in the current location (CWD)
      /// </summary>
      /// <param name="dllName">File to check</param>
      /// <param name="appName">Name of EventLog category for error write</param>
      public static void ExitIfInWrongLocation(string dllName, string appName = "")
      {
           if (File.Exists(Path.Combine(GetModuleDir(), dllName)))
           {
               // An empty appName falls back to the "Dalrotia" event source.
               EventLog.WriteEntry(
                    String.IsNullOrEmpty(appName) ? "Dalrotia" : appName,
                    "Installation is corrupted (" + dllName + ")",
                    EventLogEntryType.Error);

                // Special exit code: -4242
                Environment.Exit(-4242);
           }
      }
        
    }
}
