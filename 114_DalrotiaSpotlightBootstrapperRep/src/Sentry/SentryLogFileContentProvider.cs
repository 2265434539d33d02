/*
 * Collects the last part of each log file for a Sentry report under two limits: at most 16,300
 * bytes from any one file, and 190 KB (194,560 bytes) across all files. Files are taken in the
 * order the info provider returns them, and once the budget is used up the rest are skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.ReportingTool.DataCollection;

namespace Dalrotia.Spotlight.Bootstrapper.ReportingTool.Sentry
{
    internal sealed class SentryLogFileContentProvider : ISentryLogFileContentProvider
    {
        private const long MaxFileSizeInBytes = 16300;

        // Send up to 190 KB of log files
        private const long MaxTotalSizeInKiloBytes = 190;

        private readonly ILogFileInfoProvider _logFileInfoProvider;
        private readonly IFileSystemUtils _fileSystemUtils;

        public SentryLogFileContentProvider(ILogFileInfoProvider logFileInfoProvider, IFileSystemUtils fileSystemUtils)
        {
            _logFileInfoProvider = logFileInfoProvider;
            _fileSystemUtils = fileSystemUtils;
        }

        public IList<LogFileData> GetContent(string logFilePath, string[] fileNamePatterns)
        {
            var result = new List<LogFileData>();
            long totalBytesLeft = MaxTotalSizeInKiloBytes * 1024;

            foreach (FileInfo file in _logFileInfoProvider.GetFiles(logFilePath, fileNamePatterns))
            {
                if (totalBytesLeft <= 0)
                {
                    break;
                }

                // Asks for the smaller of the per-file cap and the remaining budget, and subtracts
                // only the bytes actually read. For example, with 10,000 bytes left only 10,000
                // are requested, and a 2,000-byte file uses just 2,000.
                string data = _fileSystemUtils.ReadLastBytes(file.FullName, Math.Min(MaxFileSizeInBytes, totalBytesLeft), out long bytesRead);
                totalBytesLeft -= bytesRead;

                // The size text comes from the file's full length on disk, not from the amount
                // read.
                result.Add(new LogFileData(file.Name, GetReadableSize(file.Length), data));
            }

            return result;
        }

        /// <summary>
        /// Uses whole-number division, so 1,536 bytes gives "1 KB" and 1023 gives "1023 B"; no
        /// decimals appear because the value is a long.
        /// </summary>
        private static string GetReadableSize(long sizeInBytes)
        {
            string[] suffixes = { "B", "KB", "MB", "GB", "TB" };
            int i = 0;

            while (sizeInBytes >= 1024 && i++ < suffixes.Length - 1)
            {
                sizeInBytes /= 1024;
            }

            return $"{sizeInBytes:0.##} {suffixes[i]}";
        }
    }
}
