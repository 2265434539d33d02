/*
 * Implements IFileSystemUtils as a thin layer over System.IO and a few Win32 calls, registered for
 * injection. Most members forward straight to File, Directory or Path. The added behavior is
 * retried reads, logging with fallback results instead of exceptions, and a canonical-path gate
 * that keeps DirectoryExists and GetFiles inside the roots PathAllowList accepts. NativeMethods
 * holds the P/Invoke signatures for deletion at reboot, the common Start Menu path and short path
 * names.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using Dalrotia.Spotlight.Bootstrapper.Shared.Integrity;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper
{
    [ExportEx(typeof(IFileSystemUtils))]
    public class FileSystemUtils : IFileSystemUtils
    {
        private readonly ILogger _logger;

        public FileSystemUtils(ILogger<FileSystemUtils> logger)
        {
            _logger = logger;
        }

        public void DeleteFile(string fileName)
        {
            File.Delete(fileName);
        }

        /// <summary>
        /// Logs and returns false instead of throwing. File.Delete does not fail on a file that is
        /// already missing, so that case returns true.
        /// </summary>
        public bool TryDeleteFile(string fileName)
        {
            try
            {
                DeleteFile(fileName);
                _logger.Info("Deleted " + fileName);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to delete file " + fileName);
                return false;
            }
        }

        public void DeleteDirectory(string folderPath, bool recursive)
        {
            Directory.Delete(folderPath, recursive);
        }

        /// <summary>
        /// Directory.Delete throws for a missing folder, and also for a non-empty one when
        /// recursive is false, so both cases return false here.
        /// </summary>
        public bool TryDeleteDirectory(string folderPath, bool recursive)
        {
            try
            {
                DeleteDirectory(folderPath, recursive);
                _logger.Info("Deleted " + folderPath);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to delete directory " + folderPath);
                return false;
            }
        }

        public bool FileExists(string fileName)
        {
            return File.Exists(fileName);
        }

        public string[] ReadAllLines(string fileName)
        {
            return File.ReadAllLines(fileName);
        }

        public string ReadAllText(string fileName)
        {
            return ReadAllText(fileName, null);
        }

        /// <summary>
        /// Makes up to three attempts 50 ms apart, so a file that is locked only briefly can still
        /// be read. Only the last exception is logged and passed to defaultValueProvider. Without a
        /// provider the result is an empty string, which looks the same as an empty file.
        /// </summary>
        public string ReadAllText(string fileName, Func<Exception, string> defaultValueProvider)
        {
            Exception error = null;
            for (var i = 0; i < 3; i++)
            {
                try
                {
                    return File.ReadAllText(fileName);
                }
                catch (Exception ex)
                {
                    error = ex;
                    // The sleep also runs after the third failure, so a read that fails every time
                    // takes about 150 ms.
                    Thread.Sleep(50);
                }
            }

            _logger.Error(error, $"Unable to read from the file \"{fileName}\"");

            if (defaultValueProvider != null)
            {
                return defaultValueProvider(error);
            }

            return string.Empty;
        }

        public void WriteAllText(string path, string contents)
        {
            File.WriteAllText(path, contents);
        }

        /// <summary>
        /// readCount is a byte count equal to min(bytes, file length). Asking for 1000 bytes of a
        /// 300-byte file gives readCount 300 and the whole file. With a multi-byte encoding the
        /// returned string can have fewer characters than readCount.
        /// </summary>
        public string ReadLastBytes(string fileName, long bytes, out long readCount, int retryCount = 3, int timeoutMilliseconds = 50)
        {
            Exception error = null;
            for (int i = 0; i < retryCount; i++)
            {
                try
                {
                    using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                    using (var readStream = new StreamReader(stream))
                    {
                        readCount = Math.Min(bytes, stream.Length);
                        // The reader has buffered nothing yet, so seeking the underlying stream
                        // here makes ReadToEnd start at the tail.
                        stream.Seek(-readCount, SeekOrigin.End);
                        return readStream.ReadToEnd();
                    }
                }
                catch (Exception ex)
                {
                    error = ex;
                    Thread.Sleep(timeoutMilliseconds);
                }
            }

            // When every attempt fails, readCount is 0 and the text is empty. A retryCount of 0 or
            // less makes no attempt at all.
            _logger.Error(error, $"Unable to read from the file \"{fileName}\".");
            readCount = 0;
            return string.Empty;
        }

        /// <summary>
        /// Null, empty, invalid or disallowed paths all report false instead of throwing.
        /// </summary>
        public bool DirectoryExists(string path)
        {
            var normalized = GetCanonicalPath(path);
            if (string.IsNullOrEmpty(normalized))
            {
                return false;
            }

            return Directory.Exists(normalized);
        }

        public string[] GetDirectories(string folderPath, string searchPattern, SearchOption searchOption)
        {
            return Directory.GetDirectories(folderPath, searchPattern, searchOption);
        }

        /// <summary>
        /// A folder that the canonical-path check rejects yields an empty array, so callers see "no
        /// files" rather than an error.
        /// </summary>
        public string[] GetFiles(string folderPath, string searchPattern, SearchOption searchOption)
        {
            var normalized = GetCanonicalPath(folderPath);
            if (string.IsNullOrEmpty(normalized))
            {
                return new string[0];
            }

            return Directory.GetFiles(normalized, searchPattern, searchOption);
        }

        /// <summary>
        /// MoveFileEx with a null target and the delay flag registers the file for deletion at the
        /// next boot, and its result only says whether that registration worked. On failure a
        /// Win32Exception carries the error code, which SetLastError on the import makes readable.
        /// </summary>
        public void ScheduleDeleteAfterReboot(string fileName)
        {
            if (!NativeMethods.MoveFileEx(fileName, null, NativeMethods.MoveFileOptions.MOVEFILE_DELAY_UNTIL_REBOOT))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), "Unable to delete file delayed");
            }
        }

        /// <summary>
        /// Disposing the new stream at once leaves an empty file, and an existing file is
        /// truncated.
        /// </summary>
        public void CreateFile(string fileName)
        {
            using (CreateFileStream(fileName))
            {
            }
        }

        /// <summary>
        /// Creates missing parent folders first, because File.Create needs the folder to exist. A
        /// bare file name has no directory part and skips this step. The caller owns the returned
        /// stream and must dispose it.
        /// </summary>
        public FileStream CreateFileStream(string fileName)
        {
            var directory = Path.GetDirectoryName(fileName);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            return File.Create(fileName);
        }

        /// <summary>
        /// This is the folder of the executing assembly, not the process working directory.
        /// </summary>
        public string GetCurrentDirectory()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        public DirectoryInfo CreateDirectory(string path)
        {
            return Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Creates a new folder named by a fresh GUID next to the assembly.
        /// </summary>
        public DirectoryInfo CreateUniqueDirectory()
        {
            return CreateDirectory(Path.Combine(GetCurrentDirectory(), Guid.NewGuid().ToString()));
        }

        public void MoveFile(string sourceFileName, string destFileName)
        {
            File.Move(sourceFileName, destFileName);
        }

        public void CopyFile(string sourceFileName, string destFileName)
        {
            File.Copy(sourceFileName, destFileName);
        }

        public void CopyFile(string sourceFileName, string destFileName, bool overwrite)
        {
            File.Copy(sourceFileName, destFileName, overwrite);
        }

        public void RemoveReadOnlyFileAttribute(string fileName)
        {
            var attributes = File.GetAttributes(fileName);

            // The bit is tested first because XOR on a clear bit would set it.
            if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                // Remove the read-only attribute
                attributes = attributes ^ FileAttributes.ReadOnly;

                // Set new attributes
                File.SetAttributes(fileName, attributes);
            }
        }

        /// <summary>
        /// Returns the all-users Start Menu folder, or null when the shell call reports failure.
        /// The 260-character buffer matches the Windows MAX_PATH limit.
        /// </summary>
        public string GetStartMenuFolderPath()
        {
            var pathBuilder = new StringBuilder(260);
            try
            {
                if (!NativeMethods.SHGetSpecialFolderPath(IntPtr.Zero, pathBuilder, NativeMethods.CSIDL_COMMON_STARTMENU, false))
                {
                    return null;
                }
            }
            catch (DllNotFoundException)
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu); // no shell32 (Mono): the same folder through the runtime
            }

            return pathBuilder.ToString();
        }

        /// <summary>
        /// Replaces the folder's whole ACL in three steps: inheritance is turned off and inherited
        /// entries are dropped, the remaining explicit entries are removed, then one Allow rule is
        /// added per FileAccessRule. An empty rules array leaves no entries at all. Nothing is
        /// written before SetAccessControl, so an exception before that point leaves the folder as
        /// it was and returns false.
        /// </summary>
        public bool SecureDirectory(string folderPath, FileAccessRule[] rules)
        {
            try
            {
                var directoryInfo = Directory.GetAccessControl(folderPath);
                directoryInfo.SetAccessRuleProtection(true, false);

                // GetAccessRules returns a separate collection, so entries can be removed from the
                // security object inside this loop.
                foreach (FileSystemAccessRule directoryInfoAccessRule in directoryInfo.GetAccessRules(true, true, typeof(NTAccount)))
                {
                    directoryInfo.RemoveAccessRuleSpecific(directoryInfoAccessRule);
                }

                foreach (var rule in rules)
                {
                    // Each well-known SID type is turned into an account name with no domain SID.
                    // If the SID cannot be built or translated, the whole call returns false.
                    var accessRule = new FileSystemAccessRule(
                        new SecurityIdentifier(rule.Sid, null).Translate(typeof(NTAccount)),
                        rule.Rights, AccessControlType.Allow);
                    directoryInfo.AddAccessRule(accessRule);
                }

                Directory.SetAccessControl(folderPath, directoryInfo);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Unable to change ACL for folder \"" + folderPath + "\".");
                return false;
            }
        }

        /// <summary>
        /// Returns -1 instead of throwing, for example for a missing file, so callers must treat
        /// negative values as unknown.
        /// </summary>
        public long GetFileSize(string fileName)
        {
            try
            {
                return new FileInfo(fileName).Length;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Unable get file size for \"" + fileName + "\".");
                return -1;
            }
        }

        /// <summary>
        /// Reads up to chunkSize bytes from seekPos. A non-negative offset counts from the start
        /// and a negative one counts from the end. An empty file or any error gives an empty array.
        /// </summary>
        public byte[] GetFileChunk(string fileName, long seekPos, int chunkSize)
        {
            try
            {
                using (var fs = File.OpenRead(fileName))
                {
                    if (fs.Length == 0)
                    {
                        return new byte[] { };
                    }

                    var buffer = new byte[chunkSize];
                    var seekOrigin = seekPos >= 0 ? SeekOrigin.Begin : SeekOrigin.End;
                    // Offsets beyond the file are clamped to its length with the same sign. For a
                    // 40-byte file, -100 becomes -40, the first byte, and 100 becomes 40, which is
                    // end of file and gives zero bytes. For a 250-byte file, -100 reads bytes 150
                    // to 249.
                    seekPos = Math.Abs(seekPos) > fs.Length ? Math.Sign(seekPos) * fs.Length : seekPos;
                    fs.Seek(seekPos, seekOrigin);

                    var bytesRead = ReadIntoBuffer(fs, buffer);

                    // Optimize the common full read case; trim only on partial reads (e.g., very small files)
                    if (bytesRead == chunkSize)
                    {
                        return buffer;
                    }

                    // On a short read, such as a file smaller than chunkSize, a trimmed copy is
                    // returned so the array length equals the bytes actually read.
                    var trimmedBuffer = new byte[bytesRead];
                    Buffer.BlockCopy(buffer, 0, trimmedBuffer, 0, bytesRead);
                    return trimmedBuffer;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Unable get file chunk \"" + fileName + "\".");
                return new byte[] { };
            }
        }

        public byte[] ReadAllBytes(string fileName)
        {
            return File.ReadAllBytes(fileName);
        }

        /// <summary>
        /// Returns the 8.3 short form, or the input unchanged when the call returns 0.
        /// </summary>
        public string GetShortPathName(string path)
        {
            var shortPath = new StringBuilder(300);
            if (NativeMethods.GetShortPathName(path, shortPath, 300) != 0)
            {
                return shortPath.ToString();
            }

            return path;
        }

        public IFileInfo GetFileInfo(string path)
        {
            return new FileInfoWrapper(path);
        }

        /// <summary>
        /// Builds a four-part Version from the file's version resource. FileVersionInfo throws for
        /// a missing file.
        /// </summary>
        public Version GetFileVersion(string fileName)
        {
            var fileVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(fileName);
            return new Version(fileVersion.FileMajorPart, fileVersion.FileMinorPart, fileVersion.FileBuildPart, fileVersion.FilePrivatePart);
        }

        /// <summary>
        /// Path.GetFullPath resolves relative paths and ".." segments against the working directory
        /// before PathAllowList runs, so the check sees the real target. A null result means the
        /// path was empty, invalid or outside the allowed roots.
        /// </summary>
        private string GetCanonicalPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            try
            {
                var normalized = Path.GetFullPath(path);
                if (!PathAllowList.IsWithinAllowedRoots(normalized))
                {
                    _logger.Error($"Rejected path outside of allowed application directories: \"{path}\".");
                    return null;
                }

                return normalized;
            }
            catch (Exception ex)
            {
                // The path is sanitized here so that line breaks in it cannot split the log entry.
                _logger.Warn(ex, $"Path validation failed for \"{Sanitize(path)}\".");
                return null;
            }
        }

        private static string Sanitize(string value)
        {
            return value?.Replace("\r", " ").Replace("\n", " ");
        }

        // Fills the buffer with bytes from the stream until the buffer is full or the stream reaches EOF.
        // Returns the number of bytes actually read.
        private static int ReadIntoBuffer(Stream stream, byte[] buffer)
        {
            var totalRead = 0;
            while (totalRead < buffer.Length)
            {
                // Stream.Read may return fewer bytes than asked before end of file, hence the
                // loop, and a return of 0 means end of file.
                var bytesRead = stream.Read(buffer, totalRead, buffer.Length - totalRead);
                if (bytesRead == 0)
                {
                    return totalRead;
                }

                totalRead += bytesRead;
            }

            return totalRead;
        }

        private static class NativeMethods
        {
            private const string Kernel32 = "kernel32.dll";
            private const string Shell32 = "shell32.dll";
            /// <summary>
            /// CSIDL value for the common, all-users Start Menu.
            /// </summary>
            public const int CSIDL_COMMON_STARTMENU = 0x16;

            public enum MoveFileOptions
            {
                MOVEFILE_DELAY_UNTIL_REBOOT = 0x00000004
            }

            [DllImport(Kernel32, SetLastError = true, CharSet = CharSet.Unicode)]
            public static extern bool MoveFileEx(string lpExistingFileName, string lpNewFileName, MoveFileOptions dwOptions);

            [DllImport(Shell32)]
            public static extern bool SHGetSpecialFolderPath(
                IntPtr hwndOwner, [Out] StringBuilder lpszPath, int nFolder, bool fCreate);

            [DllImport(Kernel32, SetLastError = true, CharSet = CharSet.Unicode)]
            public static extern int GetShortPathName(string path, StringBuilder shortPath, int cbShortName);
        }
    }
}
