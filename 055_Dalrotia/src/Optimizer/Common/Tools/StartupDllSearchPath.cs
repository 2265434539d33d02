/*
 * Stops the process at startup when an unexpected DLL sits beside this assembly, and lets callers
 * point the native DLL search directory at that same folder. The static constructor runs once, on
 * the first use of the class, so the folder is scanned before any member such as SecureOrder takes
 * effect.
 */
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
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern Boolean SetDllDirectory(String lpPathName);

        /// <summary>
        /// File names, compared ignoring case, that may sit in the folder even though they carry
        /// none of the accepted vendor prefixes.
        /// </summary>
        private static readonly string[] AllowedDlls = new string[]
                                                       {
                                                           "7z.dll",
                                                           "SevenZipSharp.dll",
                                                           "Newtonsoft.Json.dll",
                                                           "ServiceStack.Text.dll",
                                                           "SharpRaven.dll",
                                                           "ToggleSwitch.dll",
                                                           "CommonServiceLocator.dll"
                                                       };

        static StartupDllSearchPath()
        {
            // Only the top level of the folder is scanned; DLLs in subfolders are not checked.
            var dlls = Directory.GetFiles( GetModuleDir(), "*.dll", SearchOption.TopDirectoryOnly );
            foreach ( var dll in dlls )
            {
                var dllName = Path.GetFileName( dll );
                if ( string.IsNullOrWhiteSpace( dllName ) )
                {
                    continue;
                }

                // For example "System.Data.dll" passes by prefix and "newtonsoft.json.dll" by the
                // list, while "helper.dll" falls through and ends the process.
                if ( IsVendorDll( dllName, "Dalrotia" ) ||
                     IsVendorDll( dllName, "System" ) ||
                     IsVendorDll( dllName, "Microsoft" ) ||
                     AllowedDlls.Any( i => i.Equals( dllName, StringComparison.InvariantCultureIgnoreCase ) ) )
                {
                    continue;
                }
                ExitIfInWrongLocation( dllName );
            }
        }

        private static bool IsVendorDll( string fileName, string vendor )
        {
            // The dot is part of the prefix, so "Dalrotia.X.dll" matches the vendor "Dalrotia" but
            // "DalrotiaX.dll" does not.
            return fileName.StartsWith( vendor + ".", true, System.Globalization.CultureInfo.InvariantCulture )
                   && Path.GetExtension( fileName ).Equals( ".dll", StringComparison.InvariantCultureIgnoreCase );
        }

        private static string GetModuleDir()
        {
            return Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location );
        }

        public static void SecureOrder()
        {
            // The result of SetDllDirectory is not checked.
            SetDllDirectory( GetModuleDir() );
        }

        public static void ExitIfInWrongLocation( string dllName, string appName = "" )
        {
            // When called from the scan, the file was just listed, so the check normally holds and
            // the process ends here.
            var dllPath = Path.Combine( GetModuleDir(), dllName );
            if ( File.Exists( dllPath ) )
            {
                EventLog.WriteEntry( string.IsNullOrEmpty( appName ) ? "Dalrotia" : appName, string.Concat( "Installation is corrupted (", dllName, ")" ), EventLogEntryType.Error );
                // Writes to the event log, then exits with -4242. When appName is empty, "Dalrotia"
                // is used as the event source.
                Environment.Exit( -4242 );
            }
        }
    }
}
