using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model.PartitionHandling.FAT
{
    /// <summary>
    /// Class FatLoader.
    /// </summary>
    public static class FatLoader
    {
        /// <summary>
        /// The FA t12_ ma x_ cluster
        /// </summary>
        private const uint FAT12_MAX_CLUSTERS = 0x0FF0;

        /// <summary>
        /// The FA t12_ ma x_ error
        /// </summary>
        private const uint FAT12_MAX_ERROR = 0x0FF7;

        /// <summary>
        /// The FA t12_ ma x_ value
        /// </summary>
        private const uint FAT12_MAX_VALUE = 0x0FFF;

        /// <summary>
        /// The FA t16_ ma x_ cluster
        /// </summary>
        private const uint FAT16_MAX_CLUSTERS = 0xFFF0;

        /// <summary>
        /// The FA t16_ ma x_ error
        /// </summary>
        private const uint FAT16_MAX_ERROR = 0xFFF7;

        /// <summary>
        /// The FA t16_ ma x_ value
        /// </summary>
        private const uint FAT16_MAX_VALUE = 0xFFFF;

        /// <summary>
        /// The FA t32_ ma x_ cluster
        /// </summary>
        private const uint FAT32_MAX_CLUSTERS = 0x0FFFFFF0;

        /// <summary>
        /// The FA t32_ ma x_ error
        /// </summary>
        private const uint FAT32_MAX_ERROR = 0x0FFFFFF7;

        /// <summary>
        /// The FA t32_ ma x_ value
        /// </summary>
        private const uint FAT32_MAX_VALUE = 0x0FFFFFFF;

        /// <summary>Gets the information_ FAT32.</summary>
        /// <param name="buffer">The buffer.</param>
        /// <returns>The filled fot32 data</returns>
        private static unsafe Fat GetInfo_FAT32(byte[] buffer)
        {
            var info = new Fat
            {
                isFat32 = true,
                m_stDirectories = new Stack<DIRINFO>()
            };
            fixed (byte* p = buffer)
            {
                var bootSector = (BOOTSECTOR32*)p;
                info.m_uSectorsPerCluster = bootSector->bpb.A_BF_BPB_SectorsPerCluster;
                info.m_uSectorSize = bootSector->bpb.A_BF_BPB_BytesPerSector;
                // FAT32 splits 32-bit fields into 16-bit halves; the high half is shifted left 16
                // and ORed with the low half.
                info.m_uSectorsPerFAT = (uint)bootSector->bpb.A_BF_BPB_BigSectorsPerFatHi << 16
                                      | bootSector->bpb.A_BF_BPB_BigSectorsPerFat;
                info.m_uReservedSectors = bootSector->bpb.A_BF_BPB_ReservedSectors;
                info.m_uSectorsTotal = bootSector->bpb.A_BF_BPB_TotalSectors;
                // A zero 16-bit total means the count is in the 32-bit big-total field.
                if (info.m_uSectorsTotal == 0)
                {
                    info.m_uSectorsTotal = (uint)bootSector->bpb.A_BF_BPB_BigTotalSectorsHigh << 16
                                         | bootSector->bpb.A_BF_BPB_BigTotalSectors;
                }

                // On FAT32 this holds the root directory's first cluster, not a sector number.
                info.m_uFATDirectoryStart = (uint)bootSector->bpb.A_BF_BPB_RootDirStrtClusHi << 16
                                          | bootSector->bpb.A_BF_BPB_RootDirStrtClus;
                // Data starts after the reserved sectors and every FAT copy; FAT32 has no fixed
                // root region.
                info.m_uStartSector = info.m_uReservedSectors + info.m_uSectorsPerFAT * bootSector->bpb.A_BF_BPB_NumberOfFATs;
                // Entries are 4 bytes, so the byte offset is index*4; the top 4 bits are masked
                // off since only 28 are used.
                info.item = (buf, index) => FAT32_MAX_VALUE & System.BitConverter.ToUInt32(buf, (int)(index * 32) / 8);

                info.uHighValue = FAT32_MAX_VALUE;
                info.uLowValue = FAT32_MAX_CLUSTERS;
                info.uErrorValue = FAT32_MAX_ERROR;
                return info;
            }
        }

        /// <summary>Gets the information_ FAT.</summary>
        /// <param name="buffer">The buffer.</param>
        /// <returns>Fat.</returns>
        private static unsafe Fat GetInfo_FAT(byte[] buffer)
        {
            var info = new Fat
            {
                isFat32 = false,
                m_stDirectories = new Stack<DIRINFO>()
            };
            fixed (byte* p = buffer)
            {
                var bootSector = (BOOTSECTOR*)p;
                info.m_uSectorsPerCluster = bootSector->bsSecPerClust;
                info.m_uSectorSize = bootSector->bsBytesPerSec;
                info.m_uSectorsPerFAT = bootSector->bsFATsecs;
                info.m_uReservedSectors = bootSector->bsResSectors;
                info.m_uSectorsTotal = bootSector->bsSectors;
                // A zero 16-bit sector count means the total is in the huge-sectors field.
                if (info.m_uSectorsTotal == 0)
                {
                    info.m_uSectorsTotal = bootSector->bsHugeSectors;
                }

                // Root entries are 32 bytes, rounded up to whole sectors; e.g. 512 entries at 512
                // bytes per sector fill 32 sectors.
                info.m_uFATDirectorySize = (ushort)((32 * bootSector->bsRootDirEnts + bootSector->bsBytesPerSec - 1) / bootSector->bsBytesPerSec);
                // Here the root starts at a sector, right after the reserved sectors and all FAT
                // copies.
                info.m_uFATDirectoryStart = bootSector->bsResSectors + info.m_uSectorsPerFAT * bootSector->bsFATs;
                info.m_uStartSector = info.m_uFATDirectoryStart + info.m_uFATDirectorySize;
                // Entries are 2 bytes, so the byte offset is index*2.
                info.item = (buf, index) => System.BitConverter.ToUInt16(buf, (int)(index * 16) / 8);

                info.uHighValue = FAT16_MAX_VALUE;
                info.uLowValue = FAT16_MAX_CLUSTERS;
                info.uErrorValue = FAT16_MAX_ERROR;

                // Fewer than 4085 data clusters marks FAT12, whose 12-bit entries are packed two per
                // 3 bytes.
                if (info.m_uClustersTotal < 4085)
                {
                    info.item = (buf, index) => index % 2 == 0
                        ? (uint)System.BitConverter.ToUInt16(buf, (int)(index * 3) / 2) & FAT12_MAX_VALUE
                        : (uint)System.BitConverter.ToUInt16(buf, (int)(index * 3) / 2) >> 4;
                    info.uHighValue = FAT12_MAX_VALUE;
                    info.uLowValue = FAT12_MAX_CLUSTERS;
                    info.uErrorValue = FAT12_MAX_ERROR;
                }

                return info;
            }
        }

        /// <summary>Initializes the file system information.</summary>
        /// <param name="format">The format.</param>
        /// <param name="buffer">The buffer.</param>
        /// <returns>Fat.</returns>
        public static Fat InitFileSystemInfo(string format, byte[] buffer)
        {
            // Fill Fat structure
            switch (format)
            {
                case "FAT32":
                    return FatLoader.GetInfo_FAT32(buffer);

                // Any format other than "FAT32" is parsed as FAT16 or FAT12, chosen by cluster count.
                default: // Includes FAT
                    return FatLoader.GetInfo_FAT(buffer);
            }
        }
    }
}
