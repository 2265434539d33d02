/*
 * Pulls error-related lines out of a setup log for error reporting. Each line is parsed into an
 * entry numbered by its header line, so indented continuation lines share the header's number.
 * Every entry whose text contains an error marker contributes all lines of its group. The results
 * are user-name masked, de-duplicated, stripped of boilerplate lines and cut to a character
 * budget. When nothing is returned, LastErrorInfo holds the reason.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.ErrorReporting
{
    public class InnoSetupLogErrorDetectionStrategy : ILogErrorDetectionStrategy
    {
        private readonly IFileSystemUtils _fileSystemUtils;
        private readonly ContentPrivacyProtector _contentPrivacyProtector;

        /// <summary>
        /// Matched as substrings of the lowercased text, so "code" also hits any longer word that
        /// contains it.
        /// </summary>
        private readonly string[] _errorMarkers =
        {
            "error", "exception", "code", "failed", "fehler", "ausnahme", "kode",
            "suppressed message box"
        };

        /// <summary>
        /// Removed only on a whole-line match, ignoring case, after masking.
        /// </summary>
        private readonly string[] _junkEntries =
        {
            "Exception message:",
            "Defaulting to OK for suppressed message box (OK):",
            "Defaulting to Abort for suppressed message box (Abort/Retry/Ignore):",
            "Setup was not completed.",
            "Please correct the problem and run Setup again."
        };

        public InnoSetupLogErrorDetectionStrategy(IFileSystemUtils fileSystemUtils, IEnvironment environment)
        {
            _fileSystemUtils = fileSystemUtils;
            _contentPrivacyProtector = new ContentPrivacyProtector(fileSystemUtils, environment);
        }

        /// <summary>
        /// Gets the description of the erroneous part of the given log file.
        /// </summary>
        /// <param name="fileName">The log file.</param>
        /// <param name="maxLogSize">Maximum log size to be considered.</param>
        /// <returns>The error description.</returns>
        public IEnumerable<string> ExtractFrom(string fileName, int maxLogSize = 8192)
        {
            // Each empty result sets LastErrorInfo: a missing file, an empty file, or an exception
            // while reading, whose message is kept.
            try
            {
                if (!_fileSystemUtils.FileExists(fileName))
                {
                    LastErrorInfo = "Log file is not found";
                    return new string[] {};
                }

                var fileContent = _fileSystemUtils.ReadAllLines(fileName);
                if (fileContent.Any())
                    return ExtractFrom(fileContent, maxLogSize);

                LastErrorInfo = "Log file is empty";
            }
            catch (Exception e)
            {
                LastErrorInfo = "Failed to load log file: " + e.Message;
            }

            return new string[] {};
        }

        private IEnumerable<string> ExtractFrom(IEnumerable<string> content, int maxLogSize)
        {
            var ret = new List<string>();
            var logEntries = ConvertToLogEntryList(content);

            foreach (var logEntry in logEntries)
            {
                // A group is added once per marker it contains and once per matching line in it,
                // so duplicates are expected here; Distinct removes them later.
                foreach (var item in _errorMarkers)
                {
                    if (logEntry.Content.ToLower().Contains(item))
                    {
                        ret.AddRange(logEntries
                            .Where(item1 => item1.Index == logEntry.Index && !string.IsNullOrEmpty(item1.Content))
                            .Select(it => _contentPrivacyProtector.MaskUserName(it.Content)));
                    }
                }
            }

            if (!ret.Any())
            {
                LastErrorInfo = "No error lines found";
                return ret;
            }

            // Distinct runs before the junk filter. If only junk remains, the list is empty but
            // LastErrorInfo differs from the no-match case.
            ret = ret.Distinct().Where(item => !_junkEntries.Contains(item, StringComparer.OrdinalIgnoreCase)).ToList();

            if (!ret.Any())
            {
                LastErrorInfo = "No useful error lines found";
            }

            return CutBySize(ret, maxLogSize);
        }

        /// <summary>
        /// Keeps whole lines while the running character count stays within maxLogSize and stops at
        /// the first line that would exceed it. With max 10 and lengths 4, 5, 3, the totals are 4,
        /// 9, 12, so only the first two survive. Line breaks are not counted.
        /// </summary>
        private List<string> CutBySize(List<string> lines, int maxLogSize)
        {
            var ret = new List<string>();
            int logSize = 0;
            foreach (var line in lines)
            {
                logSize += line.Length;

                if (logSize > maxLogSize)
                    break;

                ret.Add(line);
            }
            return ret;
        }

        private List<LogEntry> ConvertToLogEntryList(IEnumerable<string> content)
        {
            // The counter is a local passed by reference through the lambda; ToList forces the
            // lines to be numbered strictly in file order.
            int currentLogId = 0;
            return content.Select(str => LineToLogEntry(str, ref currentLogId)).ToList();
        }

        private LogEntry LineToLogEntry(string str, ref int currentLogId)
        {
            // An indented line continues the current entry and takes its number without advancing
            // it; before any header that number is 0.
            if (str.StartsWith(" "))
                return new LogEntry(currentLogId, str.TrimStart());

            // Headers split on a three-space separator. Exactly two parts start a new entry
            // holding the text after it: "T   Copying file." gives (n+1, "Copying file.").
            // Anything else, such as a line with two separators, becomes (0, empty), and empty
            // text matches no marker.
            var parts = str.Split(new string[] {"   "}, StringSplitOptions.None);

            return parts.Length == 2 ? new LogEntry(++currentLogId, parts[1]) : new LogEntry(0, string.Empty);
        }

        /// <summary>
        /// Set whenever a call yields no lines, to explain why; starts empty.
        /// </summary>
        public string LastErrorInfo { get; private set; } = string.Empty;

        private readonly struct LogEntry
        {
            public int Index { get; }

            public string Content { get; }

            public LogEntry(int index, string content)
            {
                Index = index;
                Content = content;
            }
        }
    }
}
