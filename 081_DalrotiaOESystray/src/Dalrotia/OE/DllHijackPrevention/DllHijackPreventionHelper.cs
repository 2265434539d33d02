/*
 * Restricts the process's default DLL search path to System32 and the application directory when
 * SetDefaultDllDirectories is available. It loads kernel32.dll, looks up that export and calls it
 * with the two flags. If kernel32 fails to load or the setting cannot be applied, the error goes
 * to the event log and the process exits with code 1. A missing export only logs a warning and
 * lets startup continue.
 */
using System;
using System.Runtime.InteropServices;
using Dalrotia.OE.WinCore;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;

namespace Dalrotia.OE.DllHijackPrevention
{
    public static class DllHijackPreventionHelper
    {
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands",
            Justification = "This call site is trusted.")]
        public static void PreventDllHijacking()
        {
            // A flags value of 0 gives a plain load; a zero handle is treated as fatal.
            IntPtr venKernel32 = NativeMethods.LoadLibraryEx(
                "kernel32.dll", IntPtr.Zero, 0);
            if (venKernel32 == IntPtr.Zero)
            {
                var errorLoadingLibrary = Marshal.GetLastWin32Error();
                // The event log source is the executing assembly's full name.
                EventLog.WriteEntry(System.Reflection.Assembly.GetExecutingAssembly().FullName,
                    string.Format("Error loading kernel32.dll: {0}", errorLoadingLibrary), EventLogEntryType.Error);
                Environment.Exit(1);
                return;
            }

            IntPtr setDefaultDllDirectoriesPtr = NativeMethods.GetProcAddress(venKernel32, "SetDefaultDllDirectories");
            // The error code is captured right after GetProcAddress, before any other call can
            // overwrite it, and is used only in the warning branch.
            int getAddressError = Marshal.GetLastWin32Error();
            if (setDefaultDllDirectoriesPtr != IntPtr.Zero)
            {
                const NativeMethods.LoadLibraryFlags flags = NativeMethods.LoadLibraryFlags.LOAD_LIBRARY_SEARCH_SYSTEM32 |
                                                             NativeMethods.LoadLibraryFlags.LOAD_LIBRARY_SEARCH_APPLICATION_DIR;
                // SetDefaultDllDirectories reports failure with a zero return, checked here as
                // IntPtr.Zero.
                if (NativeMethods.SetDefaultDllDirectories(flags) == IntPtr.Zero)
                {
                    var setDefaultDllDirectoriesError = Marshal.GetLastWin32Error();
                    EventLog.WriteEntry(System.Reflection.Assembly.GetExecutingAssembly().FullName,
                        string.Format("Unable to SetDefaultDllDirectories: {0}", setDefaultDllDirectoriesError), EventLogEntryType.Error);
                    Environment.Exit(1);
                    return;
                }
            }
            else
            {
                // When the export is absent, the default search order is left unchanged and
                // execution continues.
                EventLog.WriteEntry(System.Reflection.Assembly.GetExecutingAssembly().FullName,
                string.Format("Unable get address of SetDefaultDllDirectories: {0}", getAddressError), EventLogEntryType.Warning);
            }
        }

        private static class NativeMethods
        {
            [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "LoadLibraryEx")]
            internal static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hReservedNull,
                LoadLibraryFlags dwFlags);

            /// <summary>
            /// Ansi marshaling matches GetProcAddress, which takes only narrow export names.
            /// </summary>
            [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true,
                BestFitMapping = false, ThrowOnUnmappableChar = true)]
            internal static extern IntPtr GetProcAddress(IntPtr hModule,
                [MarshalAs(UnmanagedType.LPStr)] string procName);

            [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true)]
            internal static extern IntPtr SetDefaultDllDirectories(LoadLibraryFlags dwFlags);

            [Flags]
            internal enum LoadLibraryFlags : uint
            {
                // see http://msdn.microsoft.com/en-us/library/windows/desktop/ms684179(v=vs.85).aspx
                LOAD_LIBRARY_SEARCH_SYSTEM32 = 0x00000800,
                LOAD_LIBRARY_SEARCH_APPLICATION_DIR = 0x00000200,
            }
        }
    }
}
