using System.Collections.Generic;
using System.IO;

namespace Dalrotia.PrivacyPal.Core.BackendInterfaces
{
    /// <summary>
    /// Wraps file-system access so callers can swap or mock it. Most operations report success as a
    /// bool instead of throwing.
    /// </summary>
    public interface IFileSystemBackend
    {
        /// <summary>
        /// Writes data to a file
        /// </summary>
        /// <param name="path">The path of the file to save</param>
        /// <param name="contents">The contents to write to the file</param>
        bool WriteAllText(string path, string contents);

        /// <summary>
        /// Reads the all text.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        string ReadAllText(string path);

        /// <summary>
        /// Files the exists.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        bool FileExists(string path);

        /// <summary>
        /// Deletes the file.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        bool DeleteFile(string path);

        /// <summary>
        /// Copy a file
        /// </summary>
        /// <param name="sourceFileName">The source file name.</param>
        /// <param name="destFileName">Name of the dest file.</param>
        /// <param name="overwrite">The overwrite checkbox.</param>
        /// <returns></returns>
        bool CopyFile(string sourceFileName, string destFileName, bool overwrite = true);

        /// <summary>
        /// Moves a file
        /// </summary>
        /// <param name="sourceFileName">Name of the source file.</param>
        /// <param name="destFileName">Name of the destination file.</param>
        /// <param name="overwrite">The overwrite checkbox.</param>
        /// <returns></returns>
        bool MoveFile(string sourceFileName, string destFileName, bool overwrite = false);

        /// <summary>
        /// Directories the exists.
        /// </summary>
        /// <param name="directoryName">Name of the destination directory.</param>
        /// <returns></returns>
        bool DirectoryExists(string directoryName);

        /// <summary>
        /// Forces the directories.
        /// </summary>
        /// <param name="directoryName">Name of the destination directory.</param>
        /// <returns></returns>
        bool ForceDirectories(string directoryName);

        /// <summary>
        /// Deletes the directory.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        bool DeleteDirectory(string path);

        /// <summary>
        /// Gets the files.
        /// </summary>
        /// <param name="directoryName">Name of the directory.</param>
        /// <param name="searchPattern">The search pattern.</param>
        /// <param name="opt">The opt.</param>
        /// <returns></returns>
        List<FileInfo> GetFiles(string directoryName, string searchPattern = "*", SearchOption searchOption = SearchOption.TopDirectoryOnly); // 049 calls it with only the directory and searchOption

        /// <summary>
        /// Gets the directories.
        /// </summary>
        /// <param name="directoryName">Name of the directory.</param>
        /// <returns></returns>
        List<DirectoryInfo> GetDirectories(string directoryName);

        /// <summary>
        /// Generate a StreamReader
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        StreamReader GenerateStreamReader(string path);

        /// <summary>
        /// Gets all files from a specified path
        /// </summary>
        /// <param name="directoryInfo">The file info.</param>
        /// <param name="searchPattern">The search pattern.</param>
        /// <param name="searchOption">The search option.</param>
        /// <returns></returns>
        FileInfo[] GetFiles(DirectoryInfo directoryInfo, string searchPattern, SearchOption searchOption);

        /// <summary>
        /// Gets the file size.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns></returns>
        long GetFileSize(string file);

        /// <summary>
        /// Gets the file attributes (under windows)
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        int GetAttributes(string path);
    }
}
