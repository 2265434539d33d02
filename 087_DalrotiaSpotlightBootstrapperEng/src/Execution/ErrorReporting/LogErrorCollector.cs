/*
 * Gathers error lines from setup logs in the temp directory for an error report. For each file
 * name pattern it takes the newest matching file and hands it to the given detection strategy. It
 * then appends either the extracted lines or a reason line, so a pattern adds nothing only when
 * the strategy returns no lines and no reason.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.ErrorReporting
{
    [ExportEx(typeof(ILogErrorCollector))]
    internal sealed class LogErrorCollector : ILogErrorCollector
    {
        private readonly IFileSystemUtils _fileSystemUtils;

        public LogErrorCollector(IFileSystemUtils fileSystemUtils)
        {
            _fileSystemUtils = fileSystemUtils;
        }

        /// <summary>
        /// Failures are caught per pattern, so a bad file or pattern adds one "Failed to extract
        /// errors" line and the loop moves on. Output follows the order of FileNamePatterns.
        /// </summary>
        public string[] CollectErrorLines(ILogErrorDetectionStrategy detectionStrategy, LogFileLocation fileLocation)
        {
            var ret = new List<string>();
            foreach (var filename in fileLocation.FileNamePatterns)
            {
                try
                {
                    // Files are sorted from oldest to newest by last write time, so LastOrDefault
                    // picks the most recently written one. The lazy query runs here, inside the
                    // try.
                    var actualLogFile = GetLogFiles(filename).LastOrDefault();

                    if (string.IsNullOrEmpty(actualLogFile))
                    {
                        ret.Add("No logs found for " + filename);
                        continue;
                    }

                    var lines = detectionStrategy.ExtractFrom(actualLogFile, 8192).ToArray();

                    if (lines.Length > 0)
                    {
                        ret.AddRange(lines);
                        continue;
                    }

                    if (!string.IsNullOrEmpty(detectionStrategy.LastErrorInfo))
                        ret.Add(detectionStrategy.LastErrorInfo);
                }
                catch (Exception e)
                {
                    ret.Add("Failed to extract errors: " + e.Message);
                }
            }

            return ret.ToArray();
        }

        private IEnumerable<string> GetLogFiles(string fileNamePattern)
        {
            return _fileSystemUtils.GetFiles(Path.GetTempPath(), fileNamePattern, SearchOption.TopDirectoryOnly)
                .OrderBy(fileName => _fileSystemUtils.GetFileInfo(fileName).LastWriteTime);
        }
    }
}
