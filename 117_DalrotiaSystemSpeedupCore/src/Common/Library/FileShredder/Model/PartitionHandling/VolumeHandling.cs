using System;
using System.Runtime.InteropServices;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem.NTFS;
using Microsoft.Win32.SafeHandles;
using FileAccess = Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem.NTFS.Native.FileAccess;
using FileAttributes = Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem.NTFS.Native.FileAttributes;
using FileMode = Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem.NTFS.Native.FileMode;
using FileShare = Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem.NTFS.Native.FileShare;

namespace Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model.PartitionHandling
{
    /// <summary>
    /// Windows volume handling.
    /// </summary>
    public static class VolumeHandling
    {
        /// <summary>
        /// The fs ctl_ loc k_ volume
        /// </summary>
        public const int FSCTL_LOCK_VOLUME = 0x00090018;

        /// <summary>
        /// The fs ctl_ unloc k_ volume
        /// </summary>
        private const int FSCTL_UNLOCK_VOLUME = 0x0009001c;

        /// <summary>
        /// The IOC; l_ dis k_ ge t_ partitio n_ inf o_ 
        /// </summary>
        private const int IOCTL_DISK_GET_PARTITION_INFO_EX = 0x00070048;

        /// <summary>EFIs the partition attributes.</summary>
        [Flags]
        private enum EfiPartitionAttributes : ulong
        {
            /// <summary>
            /// Gpt attribute platform required
            /// </summary>
            GPT_ATTRIBUTE_PLATFORM_REQUIRED = 0x0000000000000001L,

            /// <summary>
            /// Legacy bios bootable
            /// </summary>
            LegacyBIOSBootable = 0x0000000000000004L,

            /// <summary>
            /// GPT basic data attribute no drive letter
            /// </summary>
            GPT_BASIC_DATA_ATTRIBUTE_NO_DRIVE_LETTER = 0x8000000000000000L,

            /// <summary>
            /// GPT basic data attribute hidden
            /// </summary>
            GPT_BASIC_DATA_ATTRIBUTE_HIDDEN = 0x4000000000000000L,

            /// <summary>
            /// GPT basic data attribute shadow copy
            /// </summary>
            GPT_BASIC_DATA_ATTRIBUTE_SHADOW_COPY = 0x2000000000000000L,

            /// <summary>
            /// GPT basic data attribute read only
            /// </summary>
            GPT_BASIC_DATA_ATTRIBUTE_READ_ONLY = 0x1000000000000000L,
        }

        /// <summary>PARTITION_INFORMATION_EX.</summary>
        private struct PARTITION_INFORMATION_EX
        {
            /// <summary>
            /// The type of partition described by this record.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public PartitionStyle PartitionStyle;

            /// <summary>
            /// The starting offset of the partition in bytes.
            /// </summary>
            public long StartingOffset;

            /// <summary>
            /// The size, in bytes, of the partition.
            /// </summary>
            public long PartitionLength;

            /// <summary>
            /// The number of this partition. Each fixed hard disk or removable disk device has at least one partition. To determine whether access to a disk partition already exists, check the operating system's list of drive letters to find out whether a drive letter has been assigned to the partition.
            /// </summary>
            public int PartitionNumber;

            /// <summary>
            /// For a system-level sector-by-sector copy, an application can set this member to TRUE to specify that the Windows Disk Management program should verify that the updated partition information is the same as the information in the disk's device object. Disk Management writes updated partition information for the specified disk to the disk's device object only when this member is TRUE. Otherwise, Disk Management does not modify the partition table.
            /// </summary>
            public bool RewritePartition;

            /// <summary>
            /// The <see cref="PARTITION_INFORMATION_UNION"/>
            /// </summary>
            public PARTITION_INFORMATION_UNION DriveLayoutInformaiton;
        }

        /// <summary>PARTITION_INFORMATION_MBR.</summary>
        private struct PARTITION_INFORMATION_MBR
        {
            /// <summary>
            /// The PartitionType member contains the code for the type of partition that will be installed on the disk.
            /// </summary>
            public byte PartitionType;

            /// <summary>
            /// Set BootIndicator to X'80' to mark the partition active, or X'00' to mark it inactive. Although BootIndicator supports both X'80' and X'00' values, most systems require the active partition to be a primary partition. The best practice is to use a primary partition as the active partition.
            /// </summary>
            public byte BootIndicator;

            /// <summary>
            /// Set RecognizedPartition to TRUE to indicate that the operating system recognizes this partition type.
            /// </summary>
            public byte RecognizedPartition;

            /// <summary>
            /// The HiddenSectors member contains the number of hidden sectors required to prevent operating system abends on behalf of multiple FATs or corrupted data.
            /// </summary>
            public uint HiddenSectors;
        }

        /// <summary>PARTITION_INFORMATION_GPT.</summary>
        [StructLayout(LayoutKind.Explicit, CharSet = CharSet.Auto)]
        private struct PARTITION_INFORMATION_GPT
        {
            /// <summary>
            /// A unique GUID that defines the type of the partition.
            /// </summary>
            [FieldOffset(0)]
            public Guid PartitionType;

            /// <summary>
            /// A unique GUID for this partition.
            /// </summary>
            [FieldOffset(16)]
            public Guid PartitionId;

            /// <summary>
            /// The attributes field contains flags for the records. See the PARTITION_ATTRIBUTES type.
            /// </summary>
            [FieldOffset(32), MarshalAs(UnmanagedType.U8)]
            public EfiPartitionAttributes Attributes;

            /// <summary>
            /// An array of WCHAR defining the partition name.
            /// </summary>
            [FieldOffset(40), MarshalAs(UnmanagedType.ByValTStr, SizeConst = 36)]
            public string Name;
        }

        /// <summary>The partition information union.</summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct PARTITION_INFORMATION_UNION
        {
            /// <summary>
            /// The partition information.
            /// </summary>
            [FieldOffset(0)]
            public PARTITION_INFORMATION_GPT Gpt;

            /// <summary>
            /// The partition information mbr.
            /// </summary>
            [FieldOffset(0)]
            public PARTITION_INFORMATION_MBR Mbr;
        }

        /// <summary>Partition style.</summary>
        private enum PartitionStyle
        {
            /// <summary>
            /// Master boot record
            /// </summary>
            MasterBootRecord,

            /// <summary>
            /// Guid partition table
            /// </summary>
            GuidPartitionTable,

            /// <summary>
            /// The raw
            /// </summary>
            Raw
        }

        /// <summary>Gets the size.</summary>
        /// <param name="volume">The volume.</param>
        /// <returns>The size.</returns>
        private static long GetSize(SafeFileHandle volume)
        {
            // A handle that failed to open yields size 0 rather than an exception, so callers
            // treat 0 as "unknown size".
            if (volume.IsInvalid)
            {
                return 0;
            }

            long size = 0;
            var bytesReturned = 0u;
            // The output buffer is sized to the managed layout of PARTITION_INFORMATION_EX, which
            // includes the GPT/MBR union; the driver fills it and the struct is copied back out.
            var lenght = Marshal.SizeOf(typeof(PARTITION_INFORMATION_EX));
            var pointer = Marshal.AllocHGlobal(lenght);

            try
            {
                // Only PartitionLength is read; the style and union members are marshalled but
                // unused here.
                if (Native.DeviceIoControl(volume, IOCTL_DISK_GET_PARTITION_INFO_EX, IntPtr.Zero, 0, pointer, (uint)lenght, ref bytesReturned, IntPtr.Zero))
                {
                    var partitionInformation = (PARTITION_INFORMATION_EX)Marshal.PtrToStructure(pointer, typeof(PARTITION_INFORMATION_EX));
                    size = partitionInformation.PartitionLength;
                }
                else
                {
                    Log.Error(LogModule.Shredder, "Failed to get volume size");
                }
            }
            finally
            {
                // Freed in finally so the unmanaged block is released even if marshalling throws.
                Marshal.FreeHGlobal(pointer);
            }

            return size;
        }

        /// <summary>Opens the specified partition.</summary>
        /// <param name="partition">The partition.</param>
        /// <param name="access">The access.</param>
        /// <returns>The opened partition file handle.</returns>
        public static SafeFileHandle Open(char partition, FileAccess access)
        {
            // Opens the raw volume path without a trailing backslash, so the handle refers to the
            // volume device rather than its root directory.
            var devicePath = GetDevicePath(partition, false);
            // Read and write sharing is granted so the open succeeds while other handles to the
            // volume exist; exclusivity comes later from the lock.
            SafeFileHandle handle = Native.CreateFile(
                devicePath, access, FileShare.Read | FileShare.Write, IntPtr.Zero, FileMode.Open, 0, IntPtr.Zero);
            // An invalid handle is still returned; callers must check IsInvalid themselves.
            if (handle.IsInvalid)
            {
                Log.Error(LogModule.Shredder, "Failed to open volume " + devicePath);
            }

            return handle;
        }

        /// <summary>Opens and locks the specified partition.</summary>
        /// <param name="partition">The partition.</param>
        /// <param name="volumeSize">The volume size.</param>
        /// <returns>The opened and locked partition file handle.</returns>
        public static SafeFileHandle OpenAndLock(char partition, out long volumeSize)
        {
            // Size stays 0 if the volume cannot be opened.
            volumeSize = 0;
            SafeFileHandle handle = Open(partition, FileAccess.ReadWrite);

            if (handle.IsInvalid)
            {
                return handle;
            }

            // The size is read before locking, so it is available even when the lock fails.
            volumeSize = GetSize(handle);

            var bytesReturned = 0u;

            // A failed lock is logged; the handle is closed and an invalid handle is returned so
            // the caller sees the failure.
            if (!Native.DeviceIoControl(handle, FSCTL_LOCK_VOLUME, IntPtr.Zero, 0, IntPtr.Zero, 0, ref bytesReturned, IntPtr.Zero))
            {
                Log.Error(LogModule.Shredder, string.Format("Failed to lock partition {0}", partition));
                handle.Close();
                return new SafeFileHandle(new IntPtr(-1), true);
            }

            return handle;
        }

        /// <summary>Unlocks the speecified partition.</summary>
        /// <param name="volume">The volume.</param>
        public static void Unlock(SafeFileHandle volume)
        {
            // Unlocking needs a live handle, so an invalid or closed one is skipped with a
            // warning.
            if (volume.IsInvalid || volume.IsClosed)
            {
                Log.Warning(LogModule.Shredder, "Volume is invalid or closed");
                return;
            }

            var bytesReturned = 0u;

            if (!Native.DeviceIoControl(volume, FSCTL_UNLOCK_VOLUME, IntPtr.Zero, 0, IntPtr.Zero, 0, ref bytesReturned, IntPtr.Zero))
            {
                Log.Error(LogModule.Shredder, "Failed to unlock volume");
            }
        }

        /// <summary>Gets the size of the specified partition.</summary>
        /// <param name="partition">The partition.</param>
        /// <returns>The size.</returns>
        public static long GetSize(char partition)
        {
            // The volume is opened read-write just to query its size and closed straight after.
            SafeFileHandle handle = Open(partition, FileAccess.ReadWrite);
            if (handle.IsInvalid)
            {
                // 0 means the volume could not be opened.
                return 0;
            }

            var size = GetSize(handle);
            handle.Close();

            return size;
        }

        /// <summary>Gets the path to the partition.</summary>
        /// <param name="partition">The partition.</param>
        /// <returns>The path.</returns>
        public static string GetDevicePath(char partition, bool appendBackslash)
        {
            // Without the backslash the path names the volume device, as CreateFile needs; with
            // it, the root directory, as GetDiskFreeSpace needs.
            if (!appendBackslash) { return string.Format(@"\\.\{0}:", partition); }
                return string.Format(@"\\.\{0}:\", partition);
        }

        /// <summary>
        /// Tries to get the cluster size for a specific partition
        /// </summary>
        /// <param name="partition">The <see cref="char"/></param>
        /// <param name="clusterSize">The <see cref="uint"/></param>
        /// <returns>True if the cluster size param is valid</returns>
        public static bool TryGetClusterSize(char partition, ref uint clusterSize)
        {
            uint sectoresPerCluster, bytesPerSector, freeClusters, totalClusters;
            // GetDiskFreeSpace takes the root path with a trailing backslash, hence true here.
            if (!Native.GetDiskFreeSpace(GetDevicePath(partition, true), out sectoresPerCluster, out bytesPerSector, out freeClusters, out totalClusters))
            {
                // On failure clusterSize is left unchanged.
                return false;
            }

            // For example, 512 bytes per sector times 8 sectors per cluster gives a 4096-byte
            // cluster.
            clusterSize = bytesPerSector * sectoresPerCluster;
            return true;
        }
    }
}
