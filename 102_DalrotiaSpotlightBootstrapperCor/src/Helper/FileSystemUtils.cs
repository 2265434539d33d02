/*
 * Wraps System.IO file and directory calls and adds two Windows native calls: one queues a file
 * for deletion at the next restart, the other finds the common Start menu folder. Most methods
 * pass straight through and let exceptions reach the caller. The two read methods instead retry,
 * sleeping between attempts, and on final failure log the last exception and return an empty
 * string; only that path uses the injected logger.
 */
#region

using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;

#endregion

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    [ExportEx(typeof(IFileSystemUtils))]
    public class FileSystemUtils : IFileSystemUtils
    {
        private readonly ILogger<FileSystemUtils> _logger;

        public FileSystemUtils(ILogger<FileSystemUtils> logger)
        {
            _logger = logger;
        }

        public void DeleteFile(string fileName)
        {
            File.Delete(fileName);
        }

        public void DeleteDirectory(string folderPath, bool recursive)
        {
            Directory.Delete(folderPath, recursive);
        }

        public bool FileExists(string fileName)
        {
            return File.Exists(fileName);
        }

        /// <summary>
        /// Tries up to retryCount times and sleeps timeoutMilliseconds after each failed attempt,
        /// so the defaults give three tries and at most 150 ms of waiting; the last exception seen
        /// is the one logged.
        /// </summary>
        public string ReadAllText(string fileName, int retryCount = 3, int timeoutMilliseconds = 50)
        {
            Exception exception = null;

            for (int i = 0; i < retryCount; i++)
            {
                try
                {
                    return File.ReadAllText(fileName);
                }
                catch (Exception e)
                {
                    exception = e;
                    Thread.Sleep(timeoutMilliseconds);
                }
            }

            _logger.Error(exception, $"Unable to read from the file \"{fileName}\".");

            // Callers cannot tell this failure result from a file that really is empty.
            return string.Empty;
        }

        public string ReadLastBytes(string fileName, long bytes, out long readCount, int retryCount = 3,
                                    int timeoutMilliseconds = 50)
        {
            Exception exception = null;

            for (int i = 0; i < retryCount; i++)
            {
                try
                {
                    using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                    {
                        using (StreamReader reader = new StreamReader(fs))
                        {
                            // readCount is clamped to the file length: asking for 200 bytes of a
                            // 1000-byte file seeks to offset 800, while a 100-byte file gives
                            // readCount 100 and a seek to 0, so the whole file is read.
                            readCount = Math.Min(bytes, fs.Length);
                            fs.Seek(-readCount, SeekOrigin.End);
                            // The reader has buffered nothing before the seek, so decoding starts
                            // at the new position; readCount counts bytes, so the string length
                            // can differ from it.
                            return reader.ReadToEnd();
                        }
                    }
                }
                catch (Exception e)
                {
                    exception = e;
                    Thread.Sleep(timeoutMilliseconds);
                }
            }

            _logger.Error(exception, $"Unable to read from the file \"{fileName}\".");

            // An out parameter must be set on every path, so failure reports zero bytes read.
            readCount = 0;
            return string.Empty;
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public string[] GetDirectories(string folderPath, string searchPattern, SearchOption searchOption)
        {
            return Directory.GetDirectories(folderPath, searchPattern, searchOption);
        }

        public string[] GetFiles(string folderPath, string searchPattern, SearchOption searchOption)
        {
            return Directory.GetFiles(folderPath, searchPattern, searchOption);
        }

        public void ScheduleDeleteAfterReboot(string fileName)
        {
            // A null target with the delay flag asks Windows to delete the file at the next
            // restart rather than now; unlike the read methods, failure throws with the native
            // error code, which SetLastError on the import makes available.
            if (!NativeMethods.MoveFileEx(fileName, null, NativeMethods.MoveFileOptions.MOVEFILE_DELAY_UNTIL_REBOOT))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), "Unable to delete file delayed");
            }
        }

        public void CreateFile(string fileName)
        {
            // File.Create makes the file or empties an existing one, and disposing the returned
            // stream at once releases the handle.
            using (File.Create(fileName))
            {
            }
        }

        public string GetStartMenuFolderPath()
        {
            // The shell call writes into this 260-character buffer; a failed lookup returns null
            // rather than throwing.
            var path = new StringBuilder(260);
            if (!NativeMethods.SHGetSpecialFolderPath(System.IntPtr.Zero, path, NativeMethods.CSIDL_COMMON_STARTMENU,
                                                      false))
            {
                return null;
            }
            else
            {
                return path.ToString();
            }
        }

        private static class NativeMethods
        {
            internal const int CSIDL_COMMON_STARTMENU = 0x0016; // All Users\Start Menu

            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern bool MoveFileEx(string lpExistingFileName, string lpNewFileName, MoveFileOptions dwOptions);

            public enum MoveFileOptions
            {
                MOVEFILE_DELAY_UNTIL_REBOOT = 0x00000004,
            }

            [DllImport("shell32.dll")]
            public static extern bool SHGetSpecialFolderPath(System.IntPtr hwndOwner, [Out] StringBuilder lpszPath,
                                                             int nFolder, bool fCreate);
        }
    }
}
