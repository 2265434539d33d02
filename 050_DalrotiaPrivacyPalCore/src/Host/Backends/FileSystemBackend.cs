using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.BackendInterfaces;

namespace Dalrotia.PrivacyPal.Core.Host.Backends
{
    /// <summary>
    /// File operations that log failures and return a flag or an empty result instead of throwing.
    /// </summary>
    public class FileSystemBackend : IFileSystemBackend
    {
        private readonly Random rand = new Random();

        /// <summary>
        /// Writes the content to the path.
        /// </summary>
        /// <param name="path">the file path</param>
        /// <param name="contents">the content to be written</param>
        /// <returns></returns>
        public bool WriteAllText(string path, string contents)
        {
            var message = "";
            // Up to three attempts with a random 1 to 49 ms pause between them; only the last
            // error is logged.
            for (var i = 0; i < 3; i++)
            {
                try
                {
                    File.WriteAllText(path, contents);
                    return true;
                }
                catch (Exception e)
                {
                    message = e.Message;
                    Thread.Sleep(rand.Next(1, 50));
                    continue;
                }
            }

            Log.Error(LogModule.Core, String.Format("Unable to write into the file \"{0}\": {1}", path, message));
            return false;
        }

        /// <summary>
        /// Reads the content to the path.
        /// </summary>
        /// <param name="path">the file path</param>
        /// <returns></returns>
        public string ReadAllText(string path)
        {
            var message = "";
            for (var i = 0; i < 3; i++)
            {
                try
                {
                    return File.ReadAllText(path);
                }
                catch (Exception e)
                {
                    message = e.Message;
                    // random sleep in case to retry accessing the file
                    // in case there is another process reading/writing the file
                    Thread.Sleep(rand.Next(1, 50));
                    continue;
                }
            }

            Log.Error(LogModule.Core, String.Format("Unable to read from the file \"{0}\": {1}", path, message));
            // An empty string is returned on failure, so it cannot be told apart from an empty
            // file.
            return "";
        }

        /// <summary>
        /// Returns true whether the file exists.
        /// </summary>
        /// <param name="path">the file path</param>
        /// <returns></returns>
        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// Deletes file
        /// </summary>
        /// <param name="path">file path</param>
        /// <returns>true, if deleted</returns>
        public bool DeleteFile(string path)
        {
            try
            {
                File.Delete(path);
                return true;
            }
            catch (Exception e)
            {
                Log.Warning(LogModule.Core, String.Format("Failed to delete file \"{0}\", error {1}", path, e.Message));
                return false;
            }
        }

        /// <summary>
        /// Copies file
        /// </summary>
        /// <param name="sourceFileName">source path</param>
        /// <param name="destFileName">destination path</param>
        /// <param name="overwrite">overwrite existing force</param>
        /// <returns></returns>
        public bool CopyFile(string sourceFileName, string destFileName, bool overwrite = true)
        {
            try
            {
                // With overwrite off an existing destination is reported as a failure rather than
                // left to File.Copy.
                if (!overwrite && File.Exists(destFileName))
                {
                    throw new Exception("destination file already exists");
                }

                File.Copy(sourceFileName, destFileName, overwrite);
                return true;

            }
            catch (Exception e)
            {
                Log.Error(LogModule.Core, String.Format("Failed to copy file \"{0}\" to \"{1}\", error = {2}", sourceFileName, destFileName, e.Message));
                return false;
            }
        }

        /// <summary>
        /// Moves the source file to destination
        /// </summary>
        /// <param name="sourceFileName">source path</param>
        /// <param name="destFileName">destination path</param>
        /// <param name="overwrite">overwrite existing</param>
        /// <returns></returns>
        public bool MoveFile(string sourceFileName, string destFileName, bool overwrite = false)
        {
            try
            {
                // force overwrite
                if (overwrite && File.Exists(destFileName) && File.Exists(sourceFileName))
                {
                    File.Delete(destFileName);
                }

                File.Move(sourceFileName, destFileName);

                return true;
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Core, String.Format("Failed to move file \"{0}\" to \"{1}\", error = {2}", sourceFileName, destFileName, e.Message));
                return false;
            }
        }

        /// <summary>
        /// Returns true whether the directory exists
        /// </summary>
        /// <param name="directoryName">the directory path</param>
        /// <returns></returns>
        public bool DirectoryExists(string directoryName)
        {
            return Directory.Exists(directoryName);
        }

        /// <summary>
        /// Creates directory recursively
        /// </summary>
        /// <param name="directoryName">the directory path</param>
        /// <returns>true, if created</returns>
        public bool ForceDirectories(string directoryName)
        {
            try
            {
                Directory.CreateDirectory(directoryName);
                return true;
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Core, String.Format("Can't create directory \"{0}\", error = {1}", directoryName, e.Message));
                return false;
            }
        }

        /// <summary>
        /// Gets a list of files inside a directory
        /// </summary>
        /// <param name="directoryName">the directory path</param>
        /// <param name="searchPattern">pattern for the search</param>
        /// <param name="opt">search options</param>
        /// <returns>list of files</returns>
        public List<FileInfo> GetFiles(string directoryName, string searchPattern, SearchOption opt)
        {
            // A missing directory gives an empty list, but other errors from the listing still
            // propagate.
            if (!Directory.Exists(directoryName))
            {
                return new List<FileInfo>();
            }
            return new DirectoryInfo(directoryName).GetFiles(searchPattern, opt).ToList();
        }

        /// <summary>
        /// Gets a list of directories without files
        /// </summary>
        /// <param name="directoryName">the directory path</param>
        /// <returns>list of directories</returns>
        public List<DirectoryInfo> GetDirectories(string directoryName)
        {
            if (!Directory.Exists(directoryName))
            {
                return new List<DirectoryInfo>();
            }
            return new DirectoryInfo(directoryName).GetDirectories().ToList();
        }

        /// <summary>
        /// Deletes a directory and all files inside it
        /// </summary>
        /// <param name="path">directory path</param>
        /// <returns></returns>
        public bool DeleteDirectory(string path)
        {
            try
            {
                // A directory that does not exist counts as success.
                if (DirectoryExists(path))
                {
                    Directory.Delete(path, true);
                }
                return true;
            }
            catch (Exception e)
            {
                Log.Warning(LogModule.Core, String.Format("Failed to delete directory \"{0}\", error {1}", path, e.Message));
                return false;
            }
        }

        /// <summary>
        /// Generates a StreamReader object
        /// </summary>
        /// <param name="path">file path</param>
        /// <returns>a StreamReader object</returns>
        public StreamReader GenerateStreamReader(string path)
        {
            return new StreamReader(path);
        }

        /// <summary>
        /// Any enumeration error is logged and yields an empty array.
        /// </summary>
        public FileInfo[] GetFiles(DirectoryInfo directoryInfo, string searchPattern, SearchOption searchOption)
        {
            try
            {
                return directoryInfo.GetFiles(searchPattern, searchOption);
            }
            catch (Exception e)
            {
                Log.Error(LogModule.DigitalTracesScan, string.Format("Error getting files: {0}", e.Message));
                return new FileInfo[0];
            }
        }

        public long GetFileSize(string file)
        {
            try
            {
                return new FileInfo(file).Length;
            }
            catch (Exception e)
            {
                Log.Error(LogModule.DigitalTracesScan, string.Format("Error getting file size: {0}", e.Message));
                // Zero is returned both for an empty file and for a failure.
                return 0;
            }
        }

        public int GetAttributes(string path)
        {
            return (int)new DirectoryInfo(path).Attributes;
        }
    }
}
