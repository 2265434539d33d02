/*
 * Declares the file-system operations the bootstrapper code depends on, so callers can be given
 * FileSystemUtils or a substitute.
 */
#region

using System.IO;

#endregion

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    public interface IFileSystemUtils
    {
        void CreateFile(string fileName);
        void DeleteFile(string fileName);

        bool FileExists(string fileName);

        /// <summary>
        /// These default arguments apply to calls made through the interface, and they match the
        /// implementation's 3 tries and 50 ms wait.
        /// </summary>
        string ReadAllText(string fileName, int retryCount = 3, int timeoutMilliseconds = 50);

        string ReadLastBytes(string fileName, long bytes, out long readCount, int retryCount = 3,
                             int timeoutMilliseconds = 50);

        void ScheduleDeleteAfterReboot(string fileName);

        bool DirectoryExists(string path);

        void DeleteDirectory(string folderPath, bool recursive);

        string[] GetDirectories(string folderPath, string searchPattern, SearchOption searchOption);

        string[] GetFiles(string folderPath, string searchPattern, SearchOption searchOption);

        string GetStartMenuFolderPath();
    }
}
