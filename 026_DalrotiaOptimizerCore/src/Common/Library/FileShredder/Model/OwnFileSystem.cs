/*
 * Removes files and folders with bounded retries. DeleteFile and DeleteFileToRecycleBin first
 * reset the file's attributes, then try the removal up to FileNameEraseTries times. They sleep and
 * retry only when the failure's HRESULT carries the in-use code. DeleteFolder walks a directory
 * tree depth-first and sends every file through DeleteFile before it removes the directory itself.
 */
namespace Dalrotia.Optimizer.Core.Common.Library.FileShredder.Model
{
   using System;
   using System.IO;
   using System.Runtime.InteropServices;
   using System.Threading;

    public class OwnFileSystem
    {
        /// <summary>
        /// The retry limit. With a 100 ms sleep after each in-use failure except the last, one file
        /// waits at most about 49 × 100 ms ≈ 4.9 s before the final exception.
        /// </summary>
        public const int FileNameEraseTries = 50;

        public static void DeleteFile(FileInfo info)
        {
             // Assigning Attributes replaces the whole attribute set, so flags such as ReadOnly
             // are cleared. This write is outside the try block, so a failure here (for example, a
             // missing file) propagates at once with no retry.
             info.Attributes =  FileAttributes.NotContentIndexed;
        
            for (int i = 0; i < FileNameEraseTries; i++)
            {
                try
                {
                    File.SetAttributes(info.FullName, FileAttributes.Normal);
                    info.Delete();
                }
                catch (IOException exception)
                {
                    // Only the low 16 bits of the HRESULT are compared. 0x20 is handled as the
                    // file being in use, 0x05 as an access failure, and anything else is rethrown
                    // unchanged with `throw;`, which keeps the original stack trace.
                    switch (Marshal.GetHRForException(exception) & 0xFFFF)
                    {
                        case 0x20:
                            {
                                // On the last try (i = 49), the in-use failure is turned into a
                                // new IOException that carries the path and the inner exception
                                // text.
                                if (i >= FileNameEraseTries - 1)
                                {
                                    throw new IOException("File is currently in use and cannot be removed." + info.FullName + exception);
                                }
                                else
                                {
                                    Thread.Sleep(100);
                                    // This break only leaves the switch; the continue below then
                                    // starts the next try.
                                    break;
                                }
                            }
                        case 0x05:
                            {
                                // An access failure is not retried; it is re-raised at once as
                                // UnauthorizedAccessException.
                                throw new UnauthorizedAccessException("No Deletion completed because of unauthorized access. " + info.FullName + exception);
                            }
                        default:
                            {
                                throw;
                            }
                    }
                    continue;
                }
                // Reached only when the delete succeeded, so the loop stops after the first
                // successful try.
                break;
            }
            
        }

        public static void DeleteFileToRecycleBin(FileInfo info)
        {
            // As in DeleteFile, this attribute write runs before the retry loop, and its
            // exceptions are not caught.
            info.Attributes = FileAttributes.NotContentIndexed;

            for (int i = 0; i < FileNameEraseTries; i++)
            {
                try
                {
                    File.SetAttributes(info.FullName, FileAttributes.Normal);
                   // Only IOExceptions raised by this call go through the retry and translation
                   // logic below; any other exception type leaves the method directly.
                   Dalrotia.Optimizer.Core.Common.Library.FileShredder.Model.ShRecycleBin.MoveToRecycleBin(info.FullName);
                }
                catch (IOException exception)
                {
                    switch (Marshal.GetHRForException(exception) & 0xFFFF)
                    {
                        case 0x20:
                            {
                                if (i >= FileNameEraseTries - 1)
                                {
                                    throw new IOException("File is currently in use and cannot be removed." + info.FullName + exception);
                                }
                                else
                                {
                                    Thread.Sleep(100);
                                    break;
                                }
                            }
                        case 0x05:
                            {
                                throw new UnauthorizedAccessException("No Deletion completed because of unauthorized access. " + info.FullName + exception);
                            }
                        default:
                            {
                                throw;
                            }
                    }
                    continue;
                }
                break;
            }
        }

        public static void DeleteFolder(DirectoryInfo info, bool recursive)
        {
            // A missing folder is treated as already removed, so the method returns without error.
            if (!info.Exists)
            {
                return;
            }
            // A non-recursive call on a non-empty folder throws. An empty folder falls through,
            // the loops below do nothing, and the folder itself is removed.
            if (!recursive && (info.GetFileSystemInfos().Length != 0))
            {
                throw new InvalidOperationException("Folder cannot be deleted it's not empty.");
            }
            // Subdirectories are cleared first, always recursively, and then this folder's own
            // files go through DeleteFile so they get the in-use retries.
            foreach (DirectoryInfo info2 in info.GetDirectories())
            {
                DeleteFolder(info2, true);
            }
            foreach (FileInfo info3 in info.GetFiles())
            {
                DeleteFile(info3);
            }
            // A root directory has no parent, so its contents are cleared but the root itself is
            // left in place.
            if (info.Parent != null)
            {
                info.Delete(true);
            }
        }

        public static long GetFileSize(string filePath)
        {
            var info = new FileInfo(filePath);
            // The size is in bytes. FileInfo.Length throws FileNotFoundException when the path
            // does not exist.
            return info.Length;
        }
    }
}
