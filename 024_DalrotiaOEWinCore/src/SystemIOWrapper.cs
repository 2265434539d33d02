/*
 * Puts System.IO file and directory calls behind ISystemIOWrapper, most of them as direct
 * pass-throughs. A shared instance is built on demand and can be replaced within the assembly. On
 * top of the pass-throughs it adds delete retries that sleep between attempts, also runnable on
 * the thread pool with a callback. It also adds a special-folder lookup that can impersonate a
 * user, non-locking text reads, and Safe helpers that turn any exception into a fallback value
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Threading;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using Environment = System.Environment;

namespace Dalrotia.OE.WinCore
{
    [Export(typeof(ISystemIOWrapper))]
    public partial class SystemIOWrapper : ISystemIOWrapper
    {
        private static ISystemIOWrapper instance;
        public static ISystemIOWrapper Instance
        {
            get
            {
                // Built on first read when nothing is set; the internal setter lets assembly code
                // swap in another ISystemIOWrapper, and setting null makes the next read build a
                // new one.
                return instance ?? (instance = new SystemIOWrapper());
            }
            internal set
            {
                instance = value;
            }
        }

        public DirectoryInfo CreateDirectory(string path)
        {
            return Directory.CreateDirectory(path);
        }

        public IEnumerable<string> GetFiles(string path)
        {
            return Directory.GetFiles(path);
        }

        public IEnumerable<string> GetAllFilesRecursive(string path)
        {
            return GetAllFilesRecursive(path, f => true);
        }

        public IEnumerable<string> GetAllFilesRecursive(string path, Func<string, bool> filter)
        {
            // GetFiles gathers the whole tree first; the filter is then applied lazily as the
            // caller enumerates.
            return Directory.GetFiles(path, "*.*", SearchOption.AllDirectories).Where(filter);
        }

        public void DeleteDirectory(string path, bool recursive = false)
        {
            Directory.Delete(path, recursive);
        }

        /// <summary>
        /// Tries up to attemptCount times, sleeping attemptIntervalMs after each failure except the
        /// last, so 4 attempts at 15000 ms wait at most 45 s before returning false. Any exception
        /// counts as a failure, and an attemptCount below 1 returns false without trying.
        /// </summary>
        public bool DeferredDeleteDirectory(string path, bool recursive, int attemptCount, int attemptIntervalMs)
        {
            for (int t = 1; t <= attemptCount; t++)
            {
                try
                {
                    Directory.Delete(path, recursive);
                    return true; // successfull delete
                }
                catch
                {
                    if (t != attemptCount)
                        Thread.Sleep(attemptIntervalMs);
                }
            }
            return false;
        }

        public void DeferredDeleteDirectoryAsync(string path, bool recursive, Action<bool> completeCallback,
            int attemptCount, int attemptIntervalMs)
        {
            // Moves the retry loop and its sleeps to a thread-pool thread; the callback, if given,
            // runs on that thread with the result.
            ThreadPool.QueueUserWorkItem(delegate
            {
                bool isSuccessfull = DeferredDeleteDirectory(path, recursive, attemptCount, attemptIntervalMs);
                if (completeCallback != null)
                    completeCallback(isSuccessfull);
            });
        }

        public void DeferredDeleteDirectoryAsync(string path, bool recursive, Action<bool> completeCallback)
        {
            DeferredDeleteDirectoryAsync(path, recursive, completeCallback, 4, 15000);
        }

        public bool IsDirectoryEmpty(string path)
        {
            // Files and subdirectories both count, so a folder holding only an empty subfolder is
            // not empty.
            return !Directory.GetFileSystemEntries(path).Any();
        }

        public void DeleteFile(string fileName)
        {
            // Clearing attributes lets a read-only file be deleted; it also makes a missing file
            // throw here, which File.Delete alone would not.
            File.SetAttributes(fileName, FileAttributes.Normal);
            File.Delete(fileName);
        }

		public void CopyFile(string sourceFileName, string destinationFileName, bool overWrite)
		{
			File.Copy(sourceFileName, destinationFileName, overWrite);
		}

        /// <summary>
        /// Same retry scheme as DeferredDeleteDirectory; attributes are not cleared, so a read-only
        /// file fails every attempt.
        /// </summary>
        public bool DeferredDeleteFile(string filename, int attemptCount, int attemptIntervalMs)
        {
            for (int t = 1; t <= attemptCount; t++)
            {
                try
                {
                    File.Delete(filename);
                    return true; // successfull delete
                }
                catch (Exception)
                {
                    if (t != attemptCount)
                        Thread.Sleep(attemptIntervalMs);
                }
            }
            return false;
        }

        public void DeferredDeleteFileAsync(string filename, Action<bool> completeCallback, int attemptCount, int attemptIntervalMs)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                bool isSuccessfull = DeferredDeleteFile(filename, attemptCount, attemptIntervalMs);
                if (completeCallback != null)
                    completeCallback(isSuccessfull);
            });
        }

        // The product infos (017) ask for a file's time stamp.
        public DateTime GetLastWriteTime(string path)
        {
            return File.GetLastWriteTime(path);
        }

        public string[] GetDirectories(string path, string searchPattern, SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            return Directory.GetDirectories(path, searchPattern, searchOption);
        }

        public string[] GetDirectories(string path)
        {
            return Directory.GetDirectories(path);
        }

        /// <summary>
        /// The folder is looked up as the user of userSid only when impersonate is set, the process
        /// runs as the system account and a user is found; leaving the using block ends the
        /// impersonation. Every other case resolves the folder for the current identity.
        /// </summary>
        public string GetSpecialFolderPath(Environment.SpecialFolder specialFolder, string userSid, bool impersonate)
        {
            if (impersonate)
            {
                using (var localSidentity = System.Security.Principal.WindowsIdentity.GetCurrent())
                {
                    if (localSidentity != null && localSidentity.IsSystem)
                    {
                        using (var user = SessionUtils.GetUserBySid(userSid))
                        {
                            if (user != null)
                            {
                                using (user.Impersonate())
                                {
                                    return Environment.GetFolderPath(specialFolder);
                                }
                            }
                        }
                    }
                }
            }
            return Environment.GetFolderPath(specialFolder);
        }

        /// <summary>
        /// Starts at the parent of path, so even an existing directory yields its parent; e.g.
        /// C:\a\b\c with only C:\a present gives C:\a. A path with no existing ancestor, or one
        /// that makes GetParent throw, gives null.
        /// </summary>
        public string FindExistingParentDirectory(string path)
        {
            try
            {
                var parent = Directory.GetParent(path);
                while (parent != null && !parent.Exists)
                {
                    parent = parent.Parent;
                }
                return parent != null ? parent.FullName : null;
            }
            catch
            {
                return null;
            }
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public Stream OpenFile(string path, FileMode mode)
        {
            return File.Open(path, mode);
        }

        public FileStream CreateFile(string path)
        {
            return File.Create(path);
        }

        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public string ReadAllText(string path)
        {
            return ReadAllTextNonLocking(path);
        }

        private string ReadAllTextNonLocking(string path)
        {
            // FileShare.ReadWrite lets the read open a file that another process holds open for
            // writing, and lets others write during the read.
            using (var fs = new FileStream(path,
                                 FileMode.Open,
                                 FileAccess.Read,
                                 FileShare.ReadWrite) )
            using (var s = new StreamReader(fs))
                return s.ReadToEnd();
        }

        public void WriteAllText(string path, string text)
        {
            File.WriteAllText(path, text);
        }

        public void SafeWriteAllText(string path, string text)
        {
            UnbufferedFileWriter.WriteAllText(path, text);
        }

        /// <summary>
        /// Disposing the returned writer also closes the stream.
        /// </summary>
        public StreamWriter GetStreamWriter(Stream stream)
        {
            return new StreamWriter(stream);
        }

        public byte[] ReadAllBytes(string path)
        {
            return File.ReadAllBytes(path);
        }

        #region helper methods

        /// <summary>
        /// Any failure, such as a missing file, gives -1, which no real length can be.
        /// </summary>
        public long SafeGetFileSize(string file)
        {
            try
            {
                var fi = new FileInfo(file);
                return fi.Length;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Reads up to chunkSize bytes, starting seekPos bytes after the start or, when seekPos is
        /// negative, that many bytes before the end; offsets beyond the file are clamped to its
        /// edge. E.g. for a 100-byte file, seekPos -30 with chunkSize 50 returns the last 30 bytes,
        /// and seekPos 150 clamps to 100 and returns nothing. Any exception, including one from a
        /// negative chunkSize, gives an empty array.
        /// </summary>
        public byte[] SafeGetFileChunk(string filename, long seekPos, int chunkSize)
        {
            try
            {
                using (var f = File.OpenRead(filename))
                {
                    if (f.Length <= 0) return new byte[] { };
                    var buffer = new byte[chunkSize];
                    var seekOrigin = seekPos >= 0 ? SeekOrigin.Begin : SeekOrigin.End;
                    seekPos = Math.Abs(seekPos) > f.Length ? Math.Sign(seekPos) * f.Length : seekPos;
                    f.Seek(seekPos, seekOrigin);
                    var size = f.Read(buffer, 0, chunkSize);
                    if (size == chunkSize)
                        return buffer;
                    var result = new byte[size];
                    for (var i = 0; i < size; i++)
                        result[i] = buffer[i];
                    return result;
                }
            }
            catch
            {
                return new byte[]
                    {
                    };
            }
        }

        /// <summary>
        /// Reads the whole file into memory and returns its MD5 as 32 lowercase hex digits, or an
        /// empty string on any failure.
        /// </summary>
        public string SafeGetMd5(string file)
        {
            try
            {
                var data = File.ReadAllBytes(file);
                using (var hasher = MD5.Create())
                {
                    return string.Concat(hasher.ComputeHash(data).Select(x => x.ToString("x2")).ToArray());
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Hashes while streaming the file, without loading it whole; any failure gives null.
        /// </summary>
        public byte[] SafeGetSha512Hash(string file)
        {
            try
            {
                using (var inputStream = File.OpenRead(file))
                {
                    var sha512 = new SHA512Managed();
                    var sha512Hash = sha512.ComputeHash(inputStream);
                    return sha512Hash;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Null, not zero, marks failure, since zero is a valid checksum.
        /// </summary>
        public uint? SafeGetFileCrc32(string filename)
        {
            try
            {
                var fileBytes = File.ReadAllBytes(filename);
                var crc32 = (uint)CRC32.Compute(fileBytes);
                return crc32;
            }
            catch (Exception)
            {

            }
            return null;
        }
        #endregion helper methods

        /// <summary>
        /// FileMode.Create truncates an existing file, and FileShare.None keeps others out while
        /// the ACL is rewritten with what FileAccessRights.AddFullAccessToAllUsers returns. Nothing
        /// is written, so the file ends up empty.
        /// </summary>
        public void CreateFileAndGrantAccessToAllUsers(string path)
        {
            using(var fileStream = new FileStream(path, FileMode.Create, FileSystemRights.FullControl, FileShare.None, 4096, FileOptions.None, null))
            {
                var acl = fileStream.GetAccessControl(); //-V3010
                fileStream.SetAccessControl(FileAccessRights.AddFullAccessToAllUsers(acl));
            }
          }
    }
}
