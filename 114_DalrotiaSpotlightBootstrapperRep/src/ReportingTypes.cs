// The first commit's reporting tool uses these types but does not declare them.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Dalrotia.Spotlight.Tests")]

namespace Dalrotia.Spotlight.Bootstrapper.ReportingTool.DataCollection
{
    internal interface ILogSanitizer
    {
        string Sanitize(string text);
    }

    /// <summary>Hides what identifies the user in log texts: the profile folder's name and e-mail addresses.</summary>
    internal sealed class LogSanitizer : ILogSanitizer
    {
        /// <summary>
        /// The lookbehind requires a backslash, then Users or Documents and Settings, then another
        /// backslash. The match is the run of characters that can appear in a file name up to the
        /// next separator. For example, C:\Users\someone\AppData becomes
        /// C:\Users\&lt;user&gt;\AppData, while paths written with forward slashes are left
        /// unchanged.
        /// </summary>
        private static readonly Regex UserFolder = new Regex(@"(?<=\\(Users|Documents and Settings)\\)[^\\/:*?""<>|\r\n]+", RegexOptions.IgnoreCase);
        private static readonly Regex Email = new Regex(@"[\w.+-]+@[\w-]+(\.[\w-]+)+");

        /// <summary>
        /// Profile folders are replaced before e-mail addresses are. Null or empty text is returned
        /// unchanged.
        /// </summary>
        public string Sanitize(string text) =>
            string.IsNullOrEmpty(text) ? text : Email.Replace(UserFolder.Replace(text, "<user>"), "<email>");
    }

    internal interface ILogFileInfoProvider
    {
        IEnumerable<FileInfo> GetFiles(string folderPath, string[] fileNamePatterns);
    }

    /// <summary>The log files in the folder that match any of the patterns, newest first.</summary>
    internal sealed class LogFileInfoProvider : ILogFileInfoProvider
    {
        private readonly IFileSystemUtils _fileSystemUtils;

        public LogFileInfoProvider(IFileSystemUtils fileSystemUtils) { _fileSystemUtils = fileSystemUtils; }

        public IEnumerable<FileInfo> GetFiles(string folderPath, string[] fileNamePatterns)
        {
            if (!_fileSystemUtils.DirectoryExists(folderPath))
                return Enumerable.Empty<FileInfo>();
            var folder = new DirectoryInfo(folderPath);
            // When patterns overlap, the same file can match more than one; grouping by full path
            // keeps one copy. The list is sorted by last write time in UTC, and ToList reads the
            // folder once, at call time. A folder that does not exist yields an empty sequence.
            return fileNamePatterns.SelectMany(pattern => folder.GetFiles(pattern))
                .GroupBy(file => file.FullName).Select(group => group.First())
                .OrderByDescending(file => file.LastWriteTimeUtc).ToList();
        }
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.ReportingTool.Sentry
{
    internal interface IErrorSink
    {
        void SendEvent(int exitCode, string componentId, IList<DataCollection.LogFileData> logFileData);
    }

    internal interface ISentryLogFileContentProvider
    {
        IList<DataCollection.LogFileData> GetContent(string logFilePath, string[] fileNamePatterns);
    }
}
