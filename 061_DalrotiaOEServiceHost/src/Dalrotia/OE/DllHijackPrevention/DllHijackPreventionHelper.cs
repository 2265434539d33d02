/*
 * Limits the directories Windows searches when this process later loads DLLs by name to System32
 * and the application's own directory. PreventDllHijacking looks up SetDefaultDllDirectories in
 * kernel32 at run time and calls it with both search flags. If kernel32 cannot be loaded or the
 * call fails, it writes an error to the event log and ends the process with exit code 1. If the
 * function does not exist, it logs a warning and the process keeps the default search order.
 */
using Dalrotia.OE.Shared;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Dalrotia.OE.DllHijackPrevention
{
    /// <summary>
    /// <para>Helper class to prevent DLL Hijacking vulnerability. This class must be referenced within the first statements of the main method.</para>
    /// <para>Example:</para>
    /// <para>class Program</para>
    /// <para>{</para>
    /// <para>    static void Main(string[] args)</para>
    /// <para>    {</para>
    /// <para>        DllHijackPreventionHelper.PreventDllHijacking();</para>
    /// <para>        .....</para>
    /// <para>    }</para>
    /// <para>}</para>
    /// </summary>
    public static class DllHijackPreventionHelper
    {
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        public static void PreventDllHijacking()
        {
            // Kernel32 is loaded as a handle so the export can be checked by name first. On a
            // system without SetDefaultDllDirectories, calling the P/Invoke declaration directly
            // would throw EntryPointNotFoundException.
            var kernel32 = NativeMethods.LoadLibraryEx("kernel32.dll", IntPtr.Zero, 0);
            if (kernel32 == IntPtr.Zero)
            {
                var errorCodeCreate = Marshal.GetLastWin32Error();
                EventLog.WriteEntry(Assembly.GetExecutingAssembly().FullName, String.Format("Error loading kernel32.dll: {0}", errorCodeCreate), EventLogEntryType.Error);
                Environment.Exit(1);
            }

            var setDefaultDllDirectoriesAddress = NativeMethods.GetProcAddress(kernel32, "SetDefaultDllDirectories");
            // The last error is read right after GetProcAddress, before any other call can
            // overwrite it. It is used only in the warning below.
            var dwLastError = Marshal.GetLastWin32Error();
            if (setDefaultDllDirectoriesAddress != IntPtr.Zero)
            {
                // The flags combine to 0x800 | 0x200 = 0xA00. The native function returns a BOOL,
                // read here as IntPtr, so zero means failure.
                if (NativeMethods.SetDefaultDllDirectories(NativeMethods.LoadLibraryFlags.LOAD_LIBRARY_SEARCH_SYSTEM32 | NativeMethods.LoadLibraryFlags.LOAD_LIBRARY_SEARCH_APPLICATION_DIR) == IntPtr.Zero)
                {
                    var errorCodeSetDefaultDirectories = Marshal.GetLastWin32Error();
                    EventLog.WriteEntry(Assembly.GetExecutingAssembly().FullName, String.Format("Unable to SetDefaultDllDirectories: {0}", errorCodeSetDefaultDirectories), EventLogEntryType.Error);
                    Environment.Exit(1);
                }
            }
            else
            {
                EventLog.WriteEntry(Assembly.GetExecutingAssembly().FullName, String.Format("Unable get address of SetDefaultDllDirectories: {0}", dwLastError), EventLogEntryType.Warning);
            }
        }

        private static class NativeMethods
        {
            [Flags]
            internal enum LoadLibraryFlags : uint
            {
                LOAD_LIBRARY_SEARCH_SYSTEM32 = 0x00000800,
                LOAD_LIBRARY_SEARCH_APPLICATION_DIR = 0x00000200
            }

            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hReservedNull, LoadLibraryFlags dwFlags);

            /// <summary>
            /// Ansi marshalling is used because GetProcAddress accepts export names only as
            /// single-byte strings. ThrowOnUnmappableChar rejects a name that cannot be represented
            /// instead of replacing characters with a best-fit match.
            /// </summary>
            [DllImport("kernel32", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            internal static extern IntPtr GetProcAddress(IntPtr hModule, [MarshalAs(UnmanagedType.LPStr)] string procName);

            [DllImport("kernel32", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
            internal static extern IntPtr SetDefaultDllDirectories(LoadLibraryFlags dwFlags);
        }
    }
}
