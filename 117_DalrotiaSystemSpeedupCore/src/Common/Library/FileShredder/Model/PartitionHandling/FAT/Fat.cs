using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem.NTFS;
using Microsoft.Win32.SafeHandles;
using FileAccess = Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem.NTFS.Native.FileAccess;
using FileAttributes = Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem.NTFS.Native.FileAttributes;
using FileMode = Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem.NTFS.Native.FileMode;
using FileShare = Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem.NTFS.Native.FileShare;

namespace Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model.PartitionHandling.FAT
{
    /// <summary>
    /// Fat class.
    /// </summary>
    public partial class Fat
    {
        /// <summary>
        /// The ma x_ path
        /// </summary>
        private const int MAX_PATH = 260;

        /// <summary>
        /// The is fat32
        /// </summary>
        public bool isFat32 = false;

        /// <summary>
        /// The cluster size
        /// </summary>
        public uint m_uSectorsPerCluster;

        /// <summary>
        /// The sector size
        /// </summary>
        public ushort m_uSectorSize;

        /// <summary>
        /// The sectors per FAT
        /// </summary>
        public uint m_uSectorsPerFAT;

        /// <summary>
        /// The reserved sectors
        /// </summary>
        public ushort m_uReservedSectors;

        /// <summary>
        /// The sectors total
        /// </summary>
        public uint m_uSectorsTotal;

        /// <summary>
        /// The FA t_ directory start
        /// </summary>
        public uint m_uFATDirectoryStart;

        /// <summary>
        /// Start of the cluster in all the sectors
        /// </summary>
        public uint m_uStartSector;

        /// <summary>
        /// The FA t_ directory size
        /// </summary>
        public ushort m_uFATDirectorySize;

        /// <summary>
        /// The u high value
        /// </summary>
        public uint uHighValue;

        /// <summary>
        /// The u low value
        /// </summary>
        public uint uLowValue;

        /// <summary>
        /// The u error value
        /// </summary>
        public uint uErrorValue;

        /// <summary>
        /// The FA t_m p_ u8
        /// </summary>
        public byte[] m_pFAT;

        /// <summary>
        /// The item
        /// </summary>
        public Func<byte[], uint, uint> item;

        /// <summary>
        /// The m_st directories
        /// </summary>
        public Stack<DIRINFO> m_stDirectories;

        /// <summary>
        /// The m_u cluster size
        /// </summary>
        public uint m_uClusterSize
        {
            get
            {
                // For example, 8 sectors of 512 bytes give 4096 bytes per cluster.
                return m_uSectorsPerCluster * m_uSectorSize;
            }
        }

        /// <summary>
        /// Gets the clusters total.
        /// </summary>
        /// <value>The clusters total.</value>
        public uint m_uClustersTotal
        {
            get
            {
                // Guards against division by zero when the boot sector has not been loaded.
                if (m_uSectorsPerCluster != 0)
                {
                    // Counts only data-area sectors, those from m_uStartSector onward.
                    return (m_uSectorsTotal - m_uStartSector) / m_uSectorsPerCluster;
                }

                return 0;
            }
        }

        /// <summary>Determines whether [is cluster not end] [the specified u index].</summary>
        /// <param name="uIndex">Index of the u.</param>
        /// <returns>If cluster is not end</returns>
        private bool IsClusterNotEnd(uint uIndex)
        {
            // Values up to uLowValue are treated as real next-cluster links; anything above ends
            // the chain.
            return uIndex <= this.uLowValue;
        }

        /// <summary>Determines whether [is cluster error] [the specified u index].</summary>
        /// <param name="uIndex">Index of the u.</param>
        /// <returns>If the cluster has an error</returns>
        private bool IsClusterError(uint uIndex)
        {
            // Values in (uLowValue, uErrorValue] count as error markers, not an end of chain.
            return (uIndex > this.uLowValue) && (uIndex <= this.uErrorValue);
        }

        /// <summary>Clusters the index of the to sector.</summary>
        /// <param name="uCluster">The u cluster.</param>
        /// <returns>cluster index</returns>
        private uint ClusterToSector(uint uCluster)
        {
            // The data area begins at cluster 2, so cluster 2 maps to m_uStartSector; e.g. cluster
            // 5 with 8 sectors per cluster starts 24 sectors in.
            return (uCluster - 2) * this.m_uSectorsPerCluster + this.m_uStartSector;
        }

        /// <summary>Reads the entry.</summary>
        /// <param name="volume">The volume.</param>
        /// <param name="uIndexCluster">The u index cluster.</param>
        /// <param name="pBuffer">The p buffer.</param>
        /// <returns>If the check was succesfull</returns>
        private bool ReadEntry(SafeFileHandle volume, uint uIndexCluster, byte[] pBuffer)
        {
            uint uBufferedSize = 0;
            // Follows the FAT chain, reading each cluster at the next offset in pBuffer, which
            // must hold the whole chain as sized by GetBufferSize.
            while (IsClusterNotEnd(uIndexCluster))
            {
                var bResult = FatNative.ReadSectors(
                    volume,
                    m_uSectorSize,
                    ClusterToSector(uIndexCluster),
                    m_uSectorsPerCluster,
                    pBuffer,
                    uBufferedSize);
                // One failed read aborts the whole entry.
                if (!bResult)
                    return false;

                uBufferedSize += m_uClusterSize;
                uIndexCluster = item(this.m_pFAT, uIndexCluster);
            }

            // An empty chain counts as failure.
            return uBufferedSize != 0;
        }

        /// <summary>Writes the entry.</summary>
        /// <param name="volume">The volume.</param>
        /// <param name="uIndexCluster">The u index cluster.</param>
        /// <param name="pBuffer">The p buffer.</param>
        /// <returns>If the check was succesfull</returns>
        private bool WriteEntry(SafeFileHandle volume, uint uIndexCluster, byte[] pBuffer)
        {
            uint uWrittenSize = 0;

            // On a failed write it stops but still reports success if any cluster was written
            // before.
            while (IsClusterNotEnd(uIndexCluster))
            {
                var bResult = FatNative.WriteSectors(
                    volume,
                    m_uSectorSize,
                    ClusterToSector(uIndexCluster),
                    m_uSectorsPerCluster,
                    pBuffer,
                    uWrittenSize);
                if (!bResult)
                    break;

                uWrittenSize += m_uClusterSize;
                uIndexCluster = item(this.m_pFAT, uIndexCluster);
            }

            return uWrittenSize != 0;
        }

        /// <summary>Gets the size of the buffer.</summary>
        /// <param name="uIndexCluster">The u index cluster.</param>
        /// <param name="uSize">Size of the u.</param>
        /// <returns>If the check was succesfull</returns>
        private bool GetBufferSize(uint uIndexCluster, ref uint uSize)
        {
            uSize = 0;

            // Adds one cluster per link until an end or error marker.
            while (IsClusterNotEnd(uIndexCluster))
            {
                uSize += m_uClusterSize;
                uIndexCluster = item(this.m_pFAT, uIndexCluster);
            }

            // A chain ending on an error marker, or an empty chain, is rejected.
            return !IsClusterError(uIndexCluster) && (uSize != 0);
        }

        /// <summary>Clears the entries.</summary>
        /// <param name="volume">The volume.</param>
        /// <param name="drive">The drive.</param>
        /// <returns>True if the entie file system is cleared</returns>
        public bool ClearEntries(SafeFileHandle volume, DriveInfo drive)
        {
            DIRINFO di = new DIRINFO();
            uint uSize = 0;

            // FAT12/16 keep the root directory in a fixed region before the data area; FAT32 keeps
            // it in an ordinary cluster chain.
            if (!isFat32)
            {
                // Root directory
                uSize = (uint)m_uFATDirectorySize * (uint)m_uSectorSize;
                byte[] RootBuffer = new byte[uSize];

                if (!FatNative.ReadSectors(volume, m_uSectorSize, m_uFATDirectoryStart, m_uFATDirectorySize, RootBuffer, 0))
                    return false;

                if (!ClearDeletedEntries(volume, RootBuffer, uSize, ""))
                    return false;

                // The cleaned root region is written back in place; the write result is not
                // checked.
                FatNative.WriteSectors(volume, m_uSectorSize, m_uFATDirectoryStart, m_uFATDirectorySize, RootBuffer, 0);
            }
            else
            {
                // Seed root directory
                di.uCluster = m_uFATDirectoryStart;
                // The FAT32 root is pushed as the first directory to walk; m_uFATDirectoryStart
                // holds its first cluster here.
                di.strPath = "\\";
                m_stDirectories.Push(di);
            }

            while (m_stDirectories.Any())
            {
                di = m_stDirectories.Pop();

                // A start cluster beyond the valid range aborts the whole walk.
                if (!IsClusterNotEnd(di.uCluster))
                    return false;

                // FAT32 Open directory
                using (var dir = Native.CreateFile(Path.Combine(drive.RootDirectory.FullName, di.strPath), FileAccess.GenericRead | FileAccess.GenericWrite, FileShare.None, IntPtr.Zero, FileMode.Open, FileAttributes.BackupSemantics, IntPtr.Zero))
                {
                    // Directories whose chain is empty or hits an error marker are skipped.
                    if (GetBufferSize(di.uCluster, ref uSize))
                    {
                        byte[] DirectoryBuffer = new byte[uSize];

                        // Process the directory
                        if (ReadEntry(volume, di.uCluster, DirectoryBuffer)
                            && ClearDeletedEntries(volume, DirectoryBuffer, uSize, di.strPath)
                            && !WriteEntry(volume, di.uCluster, DirectoryBuffer))
                            return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Verifies the FAT.
        /// </summary>
        /// <returns>If the FAT has errors</returns>
        public bool VerifyFAT()
        {
            // Cluster numbering starts at 2.
            for (uint uClusterIndex = 2; uClusterIndex < m_uClustersTotal + 2; ++uClusterIndex)
            {
                uint uFatIndex = item(m_pFAT, uClusterIndex);

                // Entries outside the reserved range must point inside the volume
                if ((uFatIndex < uLowValue) || (uFatIndex > uHighValue))
                {
                    // A next-cluster link past the highest cluster number is treated as a corrupt table.
                    if (uFatIndex > m_uClustersTotal + 1)
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
