/*
 * Builds a FileDetails for one path through IFileSystemUtils: name, size, MD5 of the whole
 * contents, and the first and last 100 bytes. Each piece is fetched on its own, and a failure
 * gives a fallback value instead of an exception. The fallbacks are the full path as the name, -1
 * size, an empty hash and empty chunks.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper
{
    [ExportEx(typeof(IFileDetailsCollector))]
    public class FileDetailsCollector : IFileDetailsCollector
    {
        private readonly IFileSystemUtils _fileSystemUtils;
        private readonly ILogger _logger;

        public FileDetailsCollector(IFileSystemUtils fileSystemUtils, ILogger<FileDetailsCollector> logger)
        {
            _fileSystemUtils = fileSystemUtils;
            _logger = logger;
        }

        public FileDetails Collect(string filePath)
        {
            // The offset -100 makes GetFileChunk read from the end. For a 40-byte file, both
            // chunks come back as the same 40 bytes.
            return new FileDetails(
                GetFileName(filePath),
                _fileSystemUtils.GetFileSize(filePath),
                CalculateMD5(filePath),
                _fileSystemUtils.GetFileChunk(filePath, 0, 100),
                _fileSystemUtils.GetFileChunk(filePath, -100, 100));
        }

        /// <summary>
        /// When Path.GetFileName rejects the path with ArgumentException, the whole input is used
        /// as the name.
        /// </summary>
        private static string GetFileName(string filePath)
        {
            try
            {
                return Path.GetFileName(filePath);
            }
            catch (System.ArgumentException)
            {
                return filePath;
            }
        }

        private string CalculateMD5(string fileName)
        {
            try
            {
                using (var md5 = MD5.Create())
                {
                    // Loads the entire file into memory, then writes each hash byte as two
                    // lowercase hex digits, giving 32 characters.
                    return string.Concat(md5.ComputeHash(_fileSystemUtils.ReadAllBytes(fileName)).Select(x => x.ToString("x2")));
                }
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex, "Unable to calculate md5 for \"" + fileName + "\".");
                return string.Empty;
            }
        }
    }
}
