using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using FileAccess = Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem.NTFS.Native.FileAccess;
using FileAttributes = Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem.NTFS.Native.FileAttributes;
using FileMode = Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem.NTFS.Native.FileMode;
using FileShare = Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem.NTFS.Native.FileShare;
using Native = Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem.NTFS.Native;

namespace Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model.PartitionHandling.FAT
{
    /// <summary>
    /// Class FatNative.
    /// </summary>
    public static class FatNative
    {
        /// <summary>
        /// The fs ctl_ loc k_ volume
        /// </summary>
        public const uint FSCTL_LOCK_VOLUME = 0x00090018;

        /// <summary>
        /// The fs ctl_ unloc k_ volume
        /// </summary>
        public const uint FSCTL_UNLOCK_VOLUME = 0x0009001c;

        /// <summary>
        /// The invali d_ se t_ file_ pointer
        /// </summary>
        public const uint INVALID_SET_FILE_POINTER = 0xFFFFFFFF;

        /// <summary>
        /// The defaul t_ secto r_ size
        /// </summary>
        public const uint DEFAULT_SECTOR_SIZE = 512;

        /// <summary>
        /// The ma x_ secto r_ buffer
        /// </summary>
        public const uint MAX_SECTOR_BUFFER = 2048;

        /// <summary>
        /// The file_ flag_ n o_ buffering
        /// </summary>
        public const uint FILE_FLAG_NO_BUFFERING = 0x20000000;

        /// <summary>Defines the move method to be used in a file move.</summary>
        public enum EMoveMethod : uint
        {
            /// <summary>
            /// The begin
            /// </summary>
            Begin = 0,

            /// <summary>
            /// The current
            /// </summary>
            Current = 1,

            /// <summary>
            /// The end
            /// </summary>
            End = 2
        }

        /// <summary>Sets the file pointer.</summary>
        /// <param name="hFile">The h file.</param>
        /// <param name="lDistanceToMove">The distance to move.</param>
        /// <param name="lpDistanceToMoveHigh">The distance to move high.</param>
        /// <param name="dwMoveMethod">The move method.</param>
        /// <returns>System.UInt32.</returns>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint SetFilePointer([In] SafeFileHandle hFile, [In] int lDistanceToMove, [In, Out] ref int lpDistanceToMoveHigh, [In] EMoveMethod dwMoveMethod);

        /// <summary>Opens the volume.</summary>
        /// <param name="drive">The drive.</param>
        /// <returns>The volume handle.</returns>
        public static SafeFileHandle OpenVolume(DriveInfo drive)
        {
            // Builds a raw volume path such as \\.\C: by dropping the root's trailing backslash.
            var handle = Native.CreateFile(
                /* LPCTSTR  */@"\\.\" + drive.RootDirectory.FullName.TrimEnd('\\'),
                /* DWORD    */ FileAccess.ReadWrite,
                /* DWORD    */ FileShare.Read | FileShare.Write,
                /* LPSECURITY_ATTRIBUTES */ IntPtr.Zero,
                /* DWORD    */ FileMode.Open,
                /* DWORD    */ FileAttributes.Write_Through,
                /* HANDLE   */ IntPtr.Zero);

            var nResult = Marshal.GetLastWin32Error();

            return handle;
        }

        /// <summary>Locks the volume.</summary>
        /// <param name="volume">The volume.</param>
        /// <returns>If locking the volume was succesfull false if not.</returns>
        public static bool LockVolume(SafeFileHandle volume)
        {
            var bytesReturned = 0u;

            // Returns the lock result to the caller instead of logging it.
            var nResult = Native.DeviceIoControl(volume, FSCTL_LOCK_VOLUME, IntPtr.Zero, 0, IntPtr.Zero, 0, ref bytesReturned, IntPtr.Zero);
            Marshal.GetLastWin32Error();

            return nResult;
        }

        /// <summary>Unlocks the volume.</summary>
        /// <param name="volume">The volume.</param>
        /// <returns>If unlocking the volume was succesfull was succesfull false if not.</returns>
        public static bool UnlockVolume(SafeFileHandle volume)
        {
            var bytesReturned = 0u;

            return Native.DeviceIoControl(volume, FSCTL_UNLOCK_VOLUME, IntPtr.Zero, 0, IntPtr.Zero, 0, ref bytesReturned, IntPtr.Zero);
        }
    }
}
