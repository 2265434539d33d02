using System;
using System.IO;
using System.Security.AccessControl;


namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper
{
    /// <summary>
    /// Provides FileSystem functions
    /// </summary>
    /// <remarks>
    /// Most Methods that take "patPath" are wrappers for the FileSystem class. If possible use the build-in .NET methods for performance and readability
    /// </remarks>
    public interface IFileSystemUtils
    {        
        /// <summary>
        /// Creates a file with zero length in the defined path
        /// </summary>
        /// <param name="fileName">Path of the new file</param>
        void CreateFile(string fileName);

        /// <summary>
        /// The caller owns the returned stream and must dispose it.
        /// </summary>
        FileStream CreateFileStream(string fileName);

        /// <summary>
        /// Copyies a file in the defined path
        /// </summary>
        /// <param name="sourceFileName">Source file path</param>
        /// <param name="destFileName">Destination file path</param>
        void CopyFile(string sourceFileName, string destFileName);

        /// <summary>
        /// Pass true for overwrite to replace an existing destination file instead of failing.
        /// </summary>
        void CopyFile(string sourceFileName, string destFileName, bool overwrite);

        void MoveFile(string sourceFileName, string destFileName);

        /// <summary>
        /// Clear the read-only attribute first, or a later delete or overwrite of the file can
        /// fail.
        /// </summary>
        void RemoveReadOnlyFileAttribute(string fileName);

        /// <summary>
        /// Deletes a file in the defined path
        /// </summary>
        /// <param name="fileName">File to be deleted</param>
        void DeleteFile(string fileName);

        /// <summary>
        /// Returns false instead of throwing when the file cannot be deleted.
        /// </summary>
        bool TryDeleteFile(string fileName);

        /// <summary>
        /// Gets the existence of a file in the defined path
        /// </summary>
        /// <param name="fileName">File path</param>
        /// <returns>Existence status of the file</returns>
        bool FileExists(string fileName);

        /// <summary>
        /// Reads a text file
        /// </summary>
        /// <param name="fileName">File to be read</param>
        /// <returns>The content of the text file</returns>
        string[] ReadAllLines(string fileName);

        string ReadAllText(string fileName);

        /// <summary>
        /// Reads a text file in a safe manner.
        /// </summary>
        /// <param name="fileName">The name of the file to read.</param>
        /// <param name="defaultValueProvider">Default value provider that is called when the read operation results in an exception.</param>
        /// <returns>If file can be read, the content of the text file, else what the default value provider returns.</returns>
        string ReadAllText(string fileName, Func<Exception, string> defaultValueProvider);

        void WriteAllText(string path, string contents);

        /// <summary>
        /// Reads only the tail of the file, which keeps large logs cheap to read, and retries with
        /// a short wait when the file is busy; readCount receives the number of bytes actually
        /// read.
        /// </summary>
        string ReadLastBytes(string fileName, long bytes, out long readCount, int retryCount = 3, int timeoutMilliseconds = 50);

        /// <summary>
        /// The delete happens at the next reboot, for files that are locked now.
        /// </summary>
        void ScheduleDeleteAfterReboot(string fileName);



        DirectoryInfo CreateDirectory(string path);

        /// <summary>
        /// Creates a new, freshly named directory on each call, so runs do not share a folder.
        /// </summary>
        DirectoryInfo CreateUniqueDirectory();

        /// <summary>
        /// Gets the existence of a folder in the defined path
        /// </summary>
        /// <param name="path">The path of the folder</param>
        /// <returns>The existence status of the folder</returns>
        bool DirectoryExists(string path);

        void DeleteDirectory(string folderPath, bool recursive);

        /// <summary>
        /// Returns false instead of throwing when the directory cannot be deleted.
        /// </summary>
        bool TryDeleteDirectory(string folderPath, bool recursive);

        string GetCurrentDirectory();

        string[] GetDirectories(string folderPath, string searchPattern, SearchOption searchOption);

        string[] GetFiles(string folderPath, string searchPattern, SearchOption searchOption);

        string GetStartMenuFolderPath();

        /// <summary>
        /// Securds the given directory, applying the given rules.
        /// </summary>
        /// <param name="folderPath">The folder path.</param>
        /// <param name="rules">The rules to be applied.</param>
        /// <returns>Whether the ACL was applied or not.</returns>
        bool SecureDirectory(string folderPath, params FileAccessRule[] rules);




        /// <summary>
        /// Gets the selected file length
        /// </summary>
        /// <param name="fileName">the path of the file</param>
        /// <returns>Size of the file in bytes</returns>
        long GetFileSize(string fileName);

        /// <summary>
        /// Reads the selected file in chuncks of the defined size
        /// </summary>
        /// <param name="filename">The path of the file</param>
        /// <param name="seekPos">The position, inside the file, from which to start reading (in bytes)</param>
        /// <param name="chunkSize">The size of the read chunk (in bytes)</param>
        /// <returns>The data as an array of bytes</returns>
        byte[] GetFileChunk(string filename, long seekPos, int chunkSize);

        byte[] ReadAllBytes(string fileName);

        /// <summary>
        /// Returns the short 8.3 form of a path, for tools that cannot take long paths or paths
        /// with spaces.
        /// </summary>
        string GetShortPathName(string path);

		IFileInfo GetFileInfo(string path);



		/// <summary>
		/// Reads the version resource stored in the file itself.
		/// </summary>
		Version GetFileVersion(string fileName);
	}




}
