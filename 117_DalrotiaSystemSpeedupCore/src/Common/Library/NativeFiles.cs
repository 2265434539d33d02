// NTFS compression of files and folders for the large folder finder (095), declared nowhere; the Windows
// calls it makes (CreateFile, DeviceIoControl FSCTL_SET_COMPRESSION, GetCompressedFileSize) are the host's.
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Dalrotia.SystemSpeedup.Core.Common.Library
{
    public static class NativeFiles
    {
        private const uint FSCTL_SET_COMPRESSION = 0x9C040, GENERIC_READ_WRITE = 0xC0000000, FILE_FLAG_BACKUP_SEMANTICS = 0x02000000;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle CreateFile(string name, uint access, FileShare share, IntPtr security, FileMode mode, uint flags, IntPtr template);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool DeviceIoControl(SafeHandle device, uint code, ref short inBuffer, int inSize, IntPtr outBuffer, int outSize, out int returned, IntPtr overlapped);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern uint GetCompressedFileSizeW(string name, out uint high);

        /// <summary>A handle to the folder, opened for reading and writing its attributes.</summary>
        public static SafeFileHandle GetDirectoryHandle(string path)
        {
            var handle = CreateFile(path, GENERIC_READ_WRITE, FileShare.ReadWrite | FileShare.Delete, IntPtr.Zero, FileMode.Open, FILE_FLAG_BACKUP_SEMANTICS, IntPtr.Zero);
            if (handle.IsInvalid)
                throw new Win32Exception(Marshal.GetLastWin32Error());
            return handle;
        }

        /// <summary>Sets the default compression on (or off) for the file or folder.</summary>
        public static bool SetDeviceIoCompression(SafeHandle handle, bool compress)
        {
            short format = (short)(compress ? 1 : 0); // COMPRESSION_FORMAT_DEFAULT / NONE
            return DeviceIoControl(handle, FSCTL_SET_COMPRESSION, ref format, sizeof(short), IntPtr.Zero, 0, out _, IntPtr.Zero);
        }

        /// <summary>The bytes the file takes on disk.</summary>
        public static ulong GetCompressedFileSize(string path)
        {
            uint low = GetCompressedFileSizeW(path, out uint high);
            if (low == uint.MaxValue && Marshal.GetLastWin32Error() != 0)
                throw new Win32Exception(Marshal.GetLastWin32Error());
            return ((ulong)high << 32) | low;
        }
    }
}
