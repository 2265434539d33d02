/*
 * Deletes files, sends files to the recycle bin, removes folder trees, reads file sizes and
 * renames files. Both file-removal methods reset the file's attributes and then run the same retry
 * loop. A sharing violation (another process holds the file) makes it wait 100 ms and try again,
 * up to FileNameEraseTries attempts. Access denied becomes an UnauthorizedAccessException, and any
 * other IOException is rethrown unchanged. DeleteFolder calls itself on subfolders and hands each
 * file to DeleteFile, so files inside a tree get the same retries. Deleting and renaming both hold
 * a FileLockHandle from SetDeleteAccess while the path is checked and acted on.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

using System.Threading;

using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model
{
    public class OwnFileSystem
    {
        /// <summary>
        /// Attempts per file; with a 100 ms sleep after each of the first 49 failed tries, a locked
        /// file is given about 4.9 s before the call gives up.
        /// </summary>
        public const int FileNameEraseTries = 50;

        public static void DeleteFile(FileInfo info)
        {
            // Assigning the whole attribute set replaces flags such as ReadOnly or Hidden, which
            // would otherwise block Delete.
            info.Attributes = FileAttributes.NotContentIndexed;

            for (int retryCount = 0; retryCount < FileNameEraseTries; retryCount++)
            {
                try
                {
                    File.SetAttributes(info.FullName, FileAttributes.Normal);

                    using (FileLockHandle fileLockHandle = FileLockHandle.SetDeleteAccess(info.FullName))
                    {
                        // The existence and name checks run while the handle is held. A
                        // FileNotFoundException is an IOException whose HRESULT low word is 2, so
                        // the catch below rethrows it through the default case.
                        if (!File.Exists(info.FullName) || !FileSystemSecurityHelper.IsActualFileName(info.FullName))
                        {
                            throw new FileNotFoundException("File not found");
                        }
                        info.Delete();
                    }
                }
                catch (IOException e)
                {
                    // For HRESULTs built from Win32 errors the low 16 bits hold the Win32 code;
                    // for example a sharing violation 0x80070020 & 0xFFFF gives 32.
                    switch (Marshal.GetHRForException(e) & 0xFFFF)
                    {
                        case 32: // This process cannot access the file because it is being used by another process.
                            {
                                // On the final attempt (retryCount 49) it throws instead of
                                // sleeping, so the loop never ends silently while the file is
                                // still locked.
                                if (retryCount >= FileNameEraseTries - 1)
                                {
                                    throw new IOException("File is currently in use and cannot be removed." + info.FullName + e);
                                }
                                Thread.Sleep(100);
                            }
                            break;

                        // Win32 code 5 is access denied; waiting would not help, so it fails at
                        // once without retrying.
                        case 0x00000005:
                            throw new UnauthorizedAccessException("No Deletion completed because of unauthorized access. " + info.FullName + e);                            
                        default:
                            throw;
                    }
                    // After a sleep, skips the break below so the next attempt runs; the break is
                    // reached only when the try block completes.
                    continue;
                }

                break;
            }
        }

        /// <summary>
        /// Same retry rules as DeleteFile, but the file goes to the recycle bin, with no lock
        /// handle or name check first.
        /// </summary>
        public static void DeleteFileToRecycleBin(FileInfo info)
        {
            info.Attributes = FileAttributes.NotContentIndexed;

            for (int retryCount = 0; retryCount < FileNameEraseTries; retryCount++)
            {
                try
                {
                    File.SetAttributes(info.FullName, FileAttributes.Normal);
                
                    ShRecycleBin.MoveToRecycleBin(info.FullName);
                }
                catch (IOException e)
                {
                    switch (Marshal.GetHRForException(e) & 0xFFFF)
                    {
                        case 32: // This process cannot access the file because it is being used by another process.
                            {
                                if (retryCount >= FileNameEraseTries - 1)
                                {
                                    throw new IOException("File is currently in use and cannot be removed." + info.FullName + e);
                                }
                                Thread.Sleep(100);
                            }
                            break;

                        case 0x00000005:
                            throw new UnauthorizedAccessException("No Deletion completed because of unauthorized access. " + info.FullName + e);
                        default:
                            throw;
                    }
                    continue;
                }

                break;
            }
        }

        public static void DeleteFolder(DirectoryInfo info, bool recursive)
        {
            // A folder that does not exist is treated as already deleted.
            if (!info.Exists)
            {
                return;
            }

            // In non-recursive mode only an empty folder may be removed.
            if (!recursive && info.GetFileSystemInfos().Length != 0)
            {
                throw new InvalidOperationException("Folder cannot be deleted it's not empty.");
            }

            foreach (var subfolder in info.GetDirectories())
            {
                // Subfolders are always removed recursively, since the caller has already agreed
                // to remove everything below this level.
                DeleteFolder(subfolder, recursive: true);
            }

            foreach (var subfile in info.GetFiles())
            {
                // Files go through DeleteFile so locked files get retries and attribute resets.
                DeleteFile(subfile);
            }

            // A drive root has no parent; its contents are cleared but the root itself is left in
            // place.
            if (info.Parent == null)
            {
                return;
            }
            // Recursive delete also removes anything created after the listing above.
            info.Delete(true);
        }

        public static long GetFileSize(string filePath)
        {
            FileInfo fi = new FileInfo(filePath);
            // FileInfo.Length throws FileNotFoundException when the file is missing.
            return fi.Length;
        }

        public static void RenameFile(string srcFileName, string dstFileName)
        {
            

            using (FileLockHandle fileLockHandle = FileLockHandle.SetDeleteAccess(srcFileName))
            {
                // Refuses the move if the source is missing, the destination already exists, or
                // either path fails IsActualFileName, so no file is overwritten.
                if (!File.Exists(srcFileName) || !FileSystemSecurityHelper.IsActualFileName(srcFileName) || File.Exists(dstFileName) || !FileSystemSecurityHelper.IsActualFileName(dstFileName))
                {
                    throw new IOException("Failed to rename file because source or destination name is invalid");
                }
                File.Move(srcFileName, dstFileName);
            }
        }
    }
}
