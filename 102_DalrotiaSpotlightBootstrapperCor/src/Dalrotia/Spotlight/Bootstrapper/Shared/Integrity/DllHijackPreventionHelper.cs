/*
 * Restricts the process's default DLL search to System32. It loads kernel32 from the system
 * directory, looks up SetDefaultDllDirectories there and calls it with the System32 search flag. A
 * failed load or a failed call writes an error to the Windows event log under the process name,
 * then ends the process with the ApiCallFailed exit code. A missing export only logs a warning and
 * lets the process go on.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace Dalrotia.Spotlight.Bootstrapper.Shared.Integrity
{
    internal static class DllHijackPreventionHelper
    {
        /// <summary>
        /// Forces the application to load dll's only from system.
        /// Doing so will prevent DLL hijacking attacks.
        /// </summary>
        public static void PreventDllHijacking()
        {
            // kernel32 is loaded by its full system-directory path with no flags, and the handle
            // is used only for the export lookup.
            IntPtr mHd = NativeMethods.LoadLibraryEx(Path.Combine(Environment.SystemDirectory, "kernel32.dll"),
                IntPtr.Zero, 0);
            if (mHd == IntPtr.Zero)
            {
                var error = Marshal.GetLastWin32Error();
                EventLog.WriteEntry(Process.GetCurrentProcess().ProcessName,
                    $"Error loading kernel32.dll: {error}", EventLogEntryType.Error);
                Environment.Exit((int)ExitCode.ApiCallFailed);
            }

            // The export is resolved at run time rather than through a DllImport call, so a
            // kernel32 without it reaches the warning branch instead of failing with
            // EntryPointNotFoundException.
            IntPtr functionAddr = NativeMethods.GetProcAddress(mHd, "SetDefaultDllDirectories");
            // The error is read at once because any later P/Invoke with SetLastError would
            // overwrite it; it is used only in the warning branch.
            var lastError = Marshal.GetLastWin32Error();
            if (functionAddr != IntPtr.Zero)
            {
                // A zero return is the failure case, after which the error is read and the process
                // exits.
                if (NativeMethods.SetDefaultDllDirectories(NativeMethods.LoadLibraryFlags.LOAD_LIBRARY_SEARCH_SYSTEM32) == IntPtr.Zero)
                {
                    int error = Marshal.GetLastWin32Error();
                    EventLog.WriteEntry(Process.GetCurrentProcess().ProcessName,
                        $"Unable to SetDefaultDllDirectories: {error}", EventLogEntryType.Error);
                    Environment.Exit((int)ExitCode.ApiCallFailed);
                }
            }
            else
            {
                EventLog.WriteEntry(Process.GetCurrentProcess().ProcessName,
                    $"Unable get address of SetDefaultDllDirectories: {lastError}", EventLogEntryType.Warning);
            }
        }

        /// <summary>
        /// https://learn.microsoft.com/en-us/windows/win32/debug/system-error-codes--0-499-
        /// </summary>
        internal enum ExitCode
        {
            /// <summary>
            /// The literal is above int.MaxValue, so unchecked keeps its bits and yields a negative
            /// int for Environment.Exit.
            /// </summary>
            ApiCallFailed = unchecked((int)0xFFFFFFD5),
        }

        private static class NativeMethods
        {
            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hReservedNull,
                LoadLibraryFlags dwFlags);


            [Flags]
            internal enum LoadLibraryFlags : uint
            {
                /// <summary>
                /// The only declared flag; it is the value passed to SetDefaultDllDirectories.
                /// </summary>
                LOAD_LIBRARY_SEARCH_SYSTEM32 = 0x00000800,
            }

            /// <summary>
            /// GetProcAddress takes procedure names as ANSI strings, hence the Ansi charset, exact
            /// spelling and a throw on characters with no ANSI form.
            /// </summary>
            [DllImport("kernel32.dll", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true,
                BestFitMapping = false, ThrowOnUnmappableChar = true)]
            internal static extern IntPtr GetProcAddress(IntPtr hModule,
                [MarshalAs(UnmanagedType.LPStr)] string procName);

            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
            internal static extern IntPtr SetDefaultDllDirectories(LoadLibraryFlags dwFlags);
        }
    }
}
