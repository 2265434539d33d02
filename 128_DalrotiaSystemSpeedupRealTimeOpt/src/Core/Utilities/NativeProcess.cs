// The process handle wrapper and the Windows calls the optimizations use (declared nowhere in the
// first commit), on the kernel32/psapi/ntdll functions whose structures and enums this folder holds.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Utilities
{
    public static class NativeMethods
    {
        /// <summary>
        /// The access mask every NativeProcess asks for when it opens a process.
        /// </summary>
        public const uint ProcessAllAccess = 0x1F0FFF;

        [DllImport("kernel32.dll")]
        public static extern uint GetCurrentProcessId();

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr OpenProcess(uint access, bool inherit, uint pid);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool GetExitCodeProcess(IntPtr handle, out uint exitCode);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern uint GetPriorityClass(IntPtr handle);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool SetPriorityClass(IntPtr handle, PriorityClass priority);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool GetProcessAffinityMask(IntPtr handle, out IntPtr processMask, out IntPtr systemMask);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool SetProcessAffinityMask(IntPtr handle, IntPtr mask);

        [DllImport("psapi.dll", SetLastError = true)]
        public static extern bool EmptyWorkingSet(IntPtr handle);

        [DllImport("psapi.dll", SetLastError = true)]
        public static extern bool QueryWorkingSet(IntPtr handle, IntPtr buffer, int size);

        /// <summary>
        /// Both ntdll calls return an NTSTATUS code and exchange the value through a single uint
        /// passed by reference.
        /// </summary>
        [DllImport("ntdll.dll")]
        public static extern int NtQueryInformationProcess(IntPtr handle, PROCESS_INFORMATION_CLASS infoClass, ref uint info, int size, out int returned);

        [DllImport("ntdll.dll")]
        public static extern int NtSetInformationProcess(IntPtr handle, PROCESS_INFORMATION_CLASS infoClass, ref uint info, int size);
    }

    /// <summary>An open handle on one process: its priority class, I/O priority, affinity and working set.</summary>
    public class NativeProcess : IDisposable
    {
        /// <summary>
        /// The exit code GetExitCodeProcess reports while the process is still running.
        /// </summary>
        private const uint StillActive = 259;
        private readonly uint _pid;

        public IntPtr Handle { get; private set; }

        public NativeProcess(uint pid)
        {
            _pid = pid;
            // A failed open throws, so a constructed instance always holds a handle until it is
            // disposed.
            Handle = NativeMethods.OpenProcess(NativeMethods.ProcessAllAccess, false, pid);
            if (Handle == IntPtr.Zero) throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        /// <summary>
        /// False after Dispose, when the exit code cannot be read, or once the process has exited.
        /// </summary>
        public bool IsRunning => Handle != IntPtr.Zero && NativeMethods.GetExitCodeProcess(Handle, out var code) && code == StillActive;

        /// <summary>
        /// Looks the process up again by pid through Process, not through Handle.
        /// </summary>
        public string Name => Process.GetProcessById((int)_pid).ProcessName;

        /// <summary>
        /// GetPriorityClass returns 0 on failure, which Check turns into a Win32Exception.
        /// </summary>
        public PriorityClass Priority => (PriorityClass)Check(NativeMethods.GetPriorityClass(Handle));

        public IntPtr AffinityMask
        {
            get
            {
                // The bool result is mapped to 1 or 0 so that Check can throw on failure. The
                // system mask is discarded.
                Check(NativeMethods.GetProcessAffinityMask(Handle, out var mask, out _) ? 1u : 0u);
                return mask;
            }
        }

        public void SetPriorityClass(PriorityClass priority) => Check(NativeMethods.SetPriorityClass(Handle, priority) ? 1u : 0u);

        public void SetAffinityMask(IntPtr mask) => Check(NativeMethods.SetProcessAffinityMask(Handle, mask) ? 1u : 0u);

        public ProcessIoPriority GetIoPriority()
        {
            uint value = 0;
            // The NTSTATUS result is not checked. If the call fails, value stays 0 and is returned
            // as that priority.
            NativeMethods.NtQueryInformationProcess(Handle, PROCESS_INFORMATION_CLASS.ProcessIoPriority, ref value, sizeof(uint), out _);
            return (ProcessIoPriority)value;
        }

        public void SetIoPriority(ProcessIoPriority priority)
        {
            uint value = (uint)priority;
            // The NTSTATUS result is not checked here either, so a failed set raises no error.
            NativeMethods.NtSetInformationProcess(Handle, PROCESS_INFORMATION_CLASS.ProcessIoPriority, ref value, sizeof(uint));
        }

        /// <summary>Counts the working-set pages: private ones, shareable ones and those shared with another process.</summary>
        public MemInfo GetProcessMemoryInformation()
        {
            var info = new MemInfo();
            // The first attempt uses a 64 KiB buffer.
            int size = 1 << 16;
            IntPtr buffer = IntPtr.Zero;
            try
            {
                while (true)
                {
                    buffer = Marshal.AllocHGlobal(size);
                    if (NativeMethods.QueryWorkingSet(Handle, buffer, size)) break;
                    // On failure, the first pointer-sized slot holds the number of entries needed.
                    long needed = Marshal.ReadIntPtr(buffer).ToInt64();
                    Marshal.FreeHGlobal(buffer);
                    buffer = IntPtr.Zero;
                    if (Marshal.GetLastWin32Error() != 24) return info; // ERROR_BAD_LENGTH: buffer too small
                    // 256 spare entries cover growth between calls. For example, needing 20000
                    // entries on 64-bit gives (20000 + 256) * 8 = 162048 bytes. Any error other
                    // than 24 returns the empty MemInfo.
                    size = (int)((needed + 256) * IntPtr.Size);
                }

                // Slot 0 holds the entry count, and the entries follow from slot 1 on.
                long count = Marshal.ReadIntPtr(buffer).ToInt64();
                ulong page = (ulong)Environment.SystemPageSize;
                for (long i = 1; i <= count; i++)
                {
                    long entry = Marshal.ReadIntPtr(buffer, (int)(i * IntPtr.Size)).ToInt64();
                    // Each entry stands for one page of Environment.SystemPageSize bytes.
                    info.wsTotal += page;
                    // Bit 0x100 is the shared flag; a page without it is counted as private.
                    if ((entry & 0x100) == 0) info.wsPrivate += page;
                    else
                    {
                        info.wsShareable += page;
                        // Bits 5 to 7 hold the share count. For example, entry 0x160 has the
                        // shared flag set and (0x160 >> 5) & 7 = 3, so it counts as shared.
                        if (((entry >> 5) & 7) > 1) info.wsShared += page;
                    }
                }
            }
            finally
            {
                // Frees the buffer on every exit path, including the early return and any
                // exception.
                if (buffer != IntPtr.Zero) Marshal.FreeHGlobal(buffer);
            }
            return info;
        }

        private static uint Check(uint result)
        {
            // Win32 calls signal failure with 0, and the last error code is wrapped in the
            // exception.
            if (result == 0) throw new Win32Exception(Marshal.GetLastWin32Error());
            return result;
        }

        public void Dispose()
        {
            // Because the handle is zeroed after closing, a second Dispose does nothing.
            if (Handle == IntPtr.Zero) return;
            NativeMethods.CloseHandle(Handle);
            Handle = IntPtr.Zero;
        }
    }

    /// <summary>The machine's memory figures, in MB.</summary>
    public class ComputerInfoWrapper
    {
        /// <summary>
        /// 1048576 is 1024 * 1024, so 8589934592 bytes give 8192 MB. A new ComputerInfo is created
        /// on each call, so the value is read fresh every time.
        /// </summary>
        public double GetAvailablePhysicalMemoryMb() => new Microsoft.VisualBasic.Devices.ComputerInfo().AvailablePhysicalMemory / 1048576.0;
    }
}
