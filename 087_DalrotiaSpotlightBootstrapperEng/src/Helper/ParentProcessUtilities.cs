/*
 * Looks up the ID of the process that started a given Process by asking ntdll for its basic
 * information block and reading InheritedFromUniqueProcessId. TryGetParentProcessId first gets a
 * handle through TryGetProcessHandle. It then picks a 32-bit or 64-bit structure and native entry
 * point based on the OS bitness and on whether the current and target processes run under WoW64.
 * Any failed step returns false with parentProcId set to -1.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper
{
    public static class ParentProcessUtilities
    {
        /// <summary>
        /// Returns true only when a handle was obtained and the native query returned status 0;
        /// every other path sets parentProcId to -1.
        /// </summary>
        public static bool TryGetParentProcessId(Process process, out int parentProcId)
        {
            IntPtr processHandle;
            // A handle failure returns before any native call is made.
            if (!TryGetProcessHandle(process, out processHandle))
            {
                parentProcId = -1;
                return false;
            }

            // The target's WoW64 state is combined with the current process's state below to
            // choose the structure layout.
            var isProcWow64 = EnvironmentExtensions.IsProcessWow64(processHandle);

            //on a 32 bit OS, or when both this process and the target run in WoW64, use the 32 bit layout
            if (!EnvironmentExtensions.Is64BitOperatingSystem || EnvironmentExtensions.IsCurrentProcessWoW64 & isProcWow64)
            {
                var pbi = new Win32Native.ProcessBasicInformation32();
                int returnLength = 0;
                // Marshal.SizeOf(pbi) is 24 here (six ints), so the native call is told exactly
                // how large the buffer is.
                int status = Win32Native.NtQueryInformationProcess32(processHandle, Win32Native.ProcessInfoClass.ProcessBasicInformation, ref pbi, Marshal.SizeOf(pbi), ref returnLength);
                if (status == 0)
                {
                    parentProcId = pbi.InheritedFromUniqueProcessId;
                }
                else
                {
                    parentProcId = -1;
                }
                return status == 0;
            }
            else
            {
                // The 64-bit layout is six longs, so 48 bytes are passed as the buffer length.
                var pbi = new Win32Native.ProcessBasicInformation64();
                int returnLength = 0;
                // A WoW64 caller must use the Wow64 entry point to fill the 64-bit structure; a
                // native 64-bit caller uses the ordinary export.
                var status = EnvironmentExtensions.IsCurrentProcessWoW64
                    ? Win32Native.NtWow64QueryInformationProcess64(processHandle, Win32Native.ProcessInfoClass.ProcessBasicInformation, ref pbi, Marshal.SizeOf(pbi), ref returnLength)
                    : Win32Native.NtQueryInformationProcess64(processHandle, Win32Native.ProcessInfoClass.ProcessBasicInformation, ref pbi, Marshal.SizeOf(pbi), ref returnLength);
                if (status == 0)
                {
                    // The cast keeps only the low 32 bits of the 64-bit field.
                    parentProcId = (int)pbi.InheritedFromUniqueProcessId;
                }
                else
                {
                    parentProcId = -1;
                }
                return status == 0;
            }
        }

        /// <summary>
        /// Any exception from reading Process.Handle is swallowed and reported as false with a zero
        /// handle.
        /// </summary>
        private static bool TryGetProcessHandle(Process process, out IntPtr processHandle)
        {
            try
            {
                processHandle = process.Handle;
                return true;
            }
            catch
            {
                processHandle = IntPtr.Zero;
                return false;
            }
        }

        internal static class Win32Native
        {
            internal const string NtDll = "ntdll.dll";

            /// <summary>
            /// NtQueryInformationProcess is bound twice with different ref struct types, so each
            /// binding marshals its own layout.
            /// </summary>
            [DllImport(NtDll, EntryPoint = "NtQueryInformationProcess", SetLastError = true)]
            internal static extern int NtQueryInformationProcess64(
                IntPtr processHandle,
                ProcessInfoClass processInformationClass,
                ref ProcessBasicInformation64 processInformation,
                int processInformationLength,
                ref int returnLength);

            [DllImport(NtDll, EntryPoint = "NtQueryInformationProcess", SetLastError = true)]
            internal static extern int NtQueryInformationProcess32(
                IntPtr processHandle,
                ProcessInfoClass processInformationClass,
                ref ProcessBasicInformation32 processInformation,
                int processInformationLength,
                ref int returnLength);

            [DllImport(NtDll, EntryPoint = "NtWow64QueryInformationProcess64", SetLastError = true)]
            internal static extern int NtWow64QueryInformationProcess64(
                IntPtr processHandle,
                ProcessInfoClass processInformationClass,
                ref ProcessBasicInformation64 processInformation,
                int processInformationLength,
                ref int returnLength);

            // These members must match PROCESS_BASIC_INFORMATION
            internal struct ProcessBasicInformation32
            {
                public int ExitStatus;
                public int PebBaseAddress;
                public int AffinityMask;
                public int BasePriority;
                public int UniqueProcessId;
                public int InheritedFromUniqueProcessId;
            }

            /// <summary>
            /// Fields are laid out in declaration order, so reordering them would shift
            /// InheritedFromUniqueProcessId to the wrong offset.
            /// </summary>
            internal struct ProcessBasicInformation64
            {
                public long ExitStatus;
                public long PebBaseAddress;
                public long AffinityMask;
                public long BasePriority;
                public long UniqueProcessId;
                public long InheritedFromUniqueProcessId;
            }

            internal enum ProcessInfoClass
            {
                /// <summary>
                /// Value 0 requests the basic information block that both structures describe.
                /// </summary>
                ProcessBasicInformation = 0
            }
        }
    }
}
