namespace Dalrotia.PrivacyPal.Core.Service.FileShredder
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Threading;
    using Dalrotia.PrivacyPal.Core.CommonUtils;
    using Dalrotia.Optimizer.Core.Common.Library.FileShredder.Model; // ShRecycleBin: the one of 026

    // ------------------------------------------------------------------
    public class OwnFileSystem
    {
        public const int FileNameEraseTries = 50;

        // we don't want to retry an action forever. Instead we make use of 50 tries with each 100ms.
        // that's 5 seconds per file. We need this failsave due to the recycle bin process.

        // this type of delete will not use the recycle bin
        // ------------------------------------------------------------------
        public static void DeleteFile(FileInfo info)
        {
            // clear attributes of the file we don't want read only
            info.Attributes = FileAttributes.NotContentIndexed;

            // Only IOException is caught. Any other exception from SetAttributes or Delete leaves
            // the loop at once, with no retry.
            for (int tries = 0; tries < FileNameEraseTries; tries++)
            {
                try
                {
                    // clear attributes of the file we don't want read only
                    File.SetAttributes(info.FullName, FileAttributes.Normal);

                    // delete the file
                    info.Delete();
                }
                catch (IOException iOEx)
                {
                    switch (Marshal.GetHRForException(iOEx) & 0xFFFF)
                    {
                        // Error 5 (access denied) is never retried. It is rethrown at once as
                        // UnauthorizedAccessException.
                        case 5:
                            throw new UnauthorizedAccessException("No Deletion completed because of unauthorized access. " + info.FullName + iOEx);

                        case 32:
                            // Error 32 (file in use) is retried every 100 ms. On the last try
                            // (tries == 49) it is thrown instead of sleeping.
                            if (tries >= FileNameEraseTries - 1)
                            {
                                throw new IOException("File is currently in use and cannot be removed." + info.FullName + iOEx);
                            }
                            Thread.Sleep(100);
                            break;

                        // Any other error rethrows the caught IOException unchanged.
                        default:
                            // let's give the others a chance ;)
                            throw;
                    }

                    continue;
                }

                // Reached only when Delete returned without throwing.
                break;
            }
        }

        // this type of delete will use the recycle bin
        // ------------------------------------------------------------------
        public static void DeleteFileToRecycleBin(FileInfo info)
        {
            // clear attributes of the file we don't want read only
            info.Attributes = FileAttributes.NotContentIndexed;

            // This has the same retry rules as DeleteFile: stop at once on error 5, retry error 32
            // up to 50 times, rethrow anything else.
            for (int tries = 0; tries < FileNameEraseTries; tries++)
            {
                try
                {
                    // clear attributes of the file we don't want read only
                    File.SetAttributes(info.FullName, FileAttributes.Normal);

                    // delete the file via recycle bin
                    ShRecycleBin.MoveToRecycleBin(info.FullName);
                }
                catch (IOException iOEx)
                {
                    switch (Marshal.GetHRForException(iOEx) & 0xFFFF)
                    {
                        case 5:
                            throw new UnauthorizedAccessException("No Deletion completed because of unauthorized access. " + info.FullName + iOEx);

                        case 32:
                            if (tries >= FileNameEraseTries - 1)
                            {
                                throw new IOException("File is currently in use and cannot be removed." + info.FullName + iOEx);
                            }
                            Thread.Sleep(100);
                            break;

                        default:
                            // let's give the others a chance ;)
                            throw;
                    }

                    continue;
                }

                break;
            }
        }

        // ------------------------------------------------------------------
        public static void DeleteFolder(DirectoryInfo info, bool recursive)
        {
            // A missing folder is treated as already deleted, and no exception is raised.
            if (!info.Exists)
            {
                return;
            }
            // Without recursive, only an empty folder may be removed.
            if (!recursive && info.GetFileSystemInfos().Length > 0)
            {
                throw new InvalidOperationException("Folder cannot be deleted it's not empty.");
            }

            // delete all directories
            foreach (DirectoryInfo dirInfo in info.GetDirectories())
            {
                // Subfolders are always removed recursively, whatever the caller passed.
                DeleteFolder(dirInfo, true);
            }

            // delete all files
            foreach (FileInfo fileInfo in info.GetFiles())
            {
                // Files go through DeleteFile, so they get the lock retries and skip the recycle
                // bin.
                DeleteFile(fileInfo);
            }

            if (info.Parent == null)
            {
                // we do not want to delete drive roots
                return;
            }
            // The folder still goes through a recursive Delete, so anything left in it is removed
            // too.
            info.Delete(true);
        }

        // ------------------------------------------------------------------
        public static long GetFileSize(string filePath)
        {
            // Length throws if the path does not exist or names a directory.
            FileInfo fileInfo = new FileInfo(filePath);
            return fileInfo.Length;
        }
    }
}
