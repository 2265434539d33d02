// The loaded kernel modules (drivers) as SystemDrivers reads them, declared nowhere:
// ntdll's NtQuerySystemInformation(SystemModuleInformation), Windows only.
using System;
using System.Runtime.InteropServices;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
    public static class QuerySystemInformation
    {
        private const int SystemModuleInformation = 11;
        private const uint StatusInfoLengthMismatch = 0xC0000004;

        [StructLayout(LayoutKind.Sequential)]
        public struct SYSTEM_MODULE_INFORMATION
        {
            public IntPtr Section, MappedBase, ImageBase;
            public uint ImageSize, Flags;
            public ushort LoadOrderIndex, InitOrderIndex, LoadCount, OffsetToFileName;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)] public byte[] FullPathName;
        }

        /// <summary>The module list as the kernel returns it (at most the first 256 modules are read).</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SYSTEM_MODULES
        {
            public uint NumberOfModules;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)] public SYSTEM_MODULE_INFORMATION[] ModuleInfo;
        }

        public static readonly SYSTEM_MODULES EmptyModule = new SYSTEM_MODULES { NumberOfModules = 0, ModuleInfo = new SYSTEM_MODULE_INFORMATION[0] };

        [DllImport("ntdll.dll")]
        private static extern uint NtQuerySystemInformation(int infoClass, IntPtr info, int length, out int returnLength);

        /// <summary>A buffer (freed by the caller with Marshal.FreeHGlobal) holding SYSTEM_MODULES; IntPtr.Zero when the call fails.</summary>
        public static IntPtr NtQuerySystemModuleInformation()
        {
            var length = Marshal.SizeOf(typeof(SYSTEM_MODULES));
            while (true)
            {
                var buffer = Marshal.AllocHGlobal(length);
                uint status;
                int needed;
                try { status = NtQuerySystemInformation(SystemModuleInformation, buffer, length, out needed); }
                catch (Exception) { Marshal.FreeHGlobal(buffer); return IntPtr.Zero; }
                if (status == 0)
                    return buffer;
                Marshal.FreeHGlobal(buffer);
                if (status != StatusInfoLengthMismatch || needed <= length)
                    return IntPtr.Zero;
                length = needed;
            }
        }
    }
}
