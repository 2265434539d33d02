/*
 * Wipes the directory and file entries of a FAT volume. It opens and locks the raw volume, then
 * reads the boot sector to build the file-system geometry. Next it loads the first FAT copy, and
 * if that copy verifies, it passes the volume to ClearEntries. If any step fails, the method
 * returns false, and the finally block unlocks the volume in every case.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model.PartitionHandling.FAT;
using Microsoft.Win32.SafeHandles;
using System.IO;

namespace Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model.PartitionHandling
{
    public static class FatHandling
    {
        /// <summary>
        /// Removes all data entries on the partition, removes the directory structure and file entries
        /// </summary>
        /// <param name="drive">Drive</param>
        public static bool CleanDirectoryEntries(System.IO.DriveInfo drive)
        {
            // The format name is passed to InitFileSystemInfo together with the boot sector.
            string fileSystem = drive.DriveFormat;
            using (SafeFileHandle hVolume = FatNative.OpenVolume(drive))
            {
                try
                {
                    if (FatNative.LockVolume(hVolume))
                    {
                        byte[] bootSector = new byte[2048];
                        if (FatNative.ReadSectors(hVolume, 512, 0, 1, bootSector, 0))
                        {
                            var fileSystemInformation = FatLoader.InitFileSystemInfo(fileSystem, bootSector);
                            // This is the FAT size in bytes: 512-byte sectors times 100 sectors
                            // per FAT gives 51,200 bytes.
                            uint num = fileSystemInformation.m_uSectorSize * fileSystemInformation.m_uSectorsPerFAT;
                            fileSystemInformation.m_pFAT = new byte[(int)num];
                            // The FAT is read starting at the sector just after the reserved
                            // sectors, and only once it has been read can VerifyFAT check it.
                            if (FatNative.ReadSectors(hVolume, 512, 0, 1, bootSector, 0) &&
                                FatNative.ReadSectors(hVolume, fileSystemInformation.m_uSectorSize, fileSystemInformation.m_uReservedSectors, fileSystemInformation.m_uSectorsPerFAT, fileSystemInformation.m_pFAT, 0) && fileSystemInformation.VerifyFAT())
                            {
                                return fileSystemInformation.ClearEntries(hVolume, drive);
                            }
                        }
                    }
                }
                finally
                {
                    // The unlock also runs when locking or reading failed or an exception was
                    // thrown.
                    FatNative.UnlockVolume(hVolume);
                }
            }

            return false;
        }

    }
}
