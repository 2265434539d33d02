//-----------------------------------------------------------------------
// <summary>
// Defines the <see cref="ISystemIOWrapper" />.
// Interface to interact with file system, directories and files.
// </summary>
//-----------------------------------------------------------------------

namespace Dalrotia.OE.WinCore.Interface
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;

    /// <summary>
    /// Gathers file and directory operations behind one interface, including retried deletes,
    /// hashing, chunked reads and per-user special folder lookup.
    /// </summary>
    public interface ISystemIOWrapper
    {
        DirectoryInfo CreateDirectory(string path);

        void DeleteDirectory(string path, bool recursive = false);

        /// <summary>
        /// attemptCount and attemptIntervalMs set how many tries are made and the wait between
        /// them; the bool result reports the outcome.
        /// </summary>
        bool DeferredDeleteDirectory(string path, bool recursive, int attemptCount, int attemptIntervalMs);

        /// <summary>
        /// The async form reports the outcome through completeCallback instead of a return value.
        /// </summary>
        void DeferredDeleteDirectoryAsync(
            string path,
            bool recursive,
            Action<bool> completeCallback,
            int attemptCount,
            int attemptIntervalMs);

        /// <summary>
        /// This overload takes no attempt settings, so the number of retries and the interval come
        /// from the implementation.
        /// </summary>
        void DeferredDeleteDirectoryAsync(
            string path,
            bool recursive,
            Action<bool> completeCallback);

        bool IsDirectoryEmpty(string path);

        /// <summary>
        /// searchOption defaults to TopDirectoryOnly when the caller omits it.
        /// </summary>
        string[] GetDirectories(string path, string searchPattern, SearchOption searchOption = SearchOption.TopDirectoryOnly);

        DateTime GetLastWriteTime(string path);

        string[] GetDirectories(string path);

        /// <summary>
        /// Resolves a special folder for the user given by SID; impersonate defaults to false.
        /// </summary>
        string GetSpecialFolderPath(
            Environment.SpecialFolder specialFolder,
            string userSid,
            bool impersonate = false);

        string FindExistingParentDirectory(string path);

        bool DirectoryExists(string path);

        bool FileExists(string path);

        string ReadAllText(string path);

        void WriteAllText(string path, string text);

        /// <summary>
        /// Borrowed from pascal v3 file operations
        /// Writes the to temporary location and then moves the file to overwrite existing file. 
        /// </summary>
        /// <param name="path">path to write file at</param>
        /// <param name="text">content of the file</param>
        void SafeWriteAllText(string path, string text);

        StreamWriter GetStreamWriter(Stream stream);

        StreamWriter GetStreamWriter(string path);

        FileStream CreateFile(string path);

        void CreateFileAndGrantAccessToAllUsers(string path);

        /// <summary>
        /// The result is typed as Stream, not FileStream as in CreateFile, and mode is a
        /// System.IO.FileMode.
        /// </summary>
        Stream OpenFile(string path, FileMode mode);

        void DeleteFile(string fileName);

        void CopyFile(string sourceFileName, string destinationFileName, bool overWrite);

        /// <summary>
        /// Defaults to 4 attempts 15000 ms apart, whereas DeferredDeleteDirectory requires the
        /// caller to give both values.
        /// </summary>
        bool DeferredDeleteFile(string fileName, int attemptCount = 4, int attemptIntervalMs = 15000);

        /// <summary>
        /// Uses the same defaults as DeferredDeleteFile but passes the bool outcome to
        /// completeCallback.
        /// </summary>
        void DeferredDeleteFileAsync(string fileName, Action<bool> completeCallback, int attemptCount = 4, int attemptIntervalMs = 15000);

        IEnumerable<string> GetFiles(string path);

        IEnumerable<string> GetAllFilesRecursive(string path);

        /// <summary>
        /// The filter overload takes a predicate that is given each path string.
        /// </summary>
        IEnumerable<string> GetAllFilesRecursive(string path, Func<string, bool> filter);

        byte[] ReadAllBytes(string path);

        long SafeGetFileSize(string file);

        string SafeGetMd5(string file);

        /// <summary>
        /// Returns the raw hash bytes, whereas SafeGetMd5 returns a string.
        /// </summary>
        byte[] SafeGetSha512Hash(string file);

        /// <summary>
        /// The seek position is a long, so offsets may go past the int range, but chunkSize is an
        /// int.
        /// </summary>
        byte[] SafeGetFileChunk(string filename, long seekPos, int chunkSize);

        /// <summary>
        /// Returns uint?, so callers must handle a null result as well as a checksum.
        /// </summary>
        uint? SafeGetFileCrc32(string filename);
    }
}
