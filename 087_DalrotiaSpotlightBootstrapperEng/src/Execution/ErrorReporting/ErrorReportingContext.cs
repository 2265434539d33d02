/*
 * Describes how to launch the reporting tool: the executable, its command line and its signature
 * rule. The constructor copies the exit code, package id and log location out of the report data.
 * It guards that the id is non-empty and the location non-null. The argument string is rebuilt
 * from these values on each read.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalrotia.Common.Guards;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.ErrorReporting
{
    public class ErrorReportingContext : IRunContext
    {
        private readonly int _exitCode;
        private readonly string _componentId;
        private readonly LogFileLocation _logFileLocation;

        public Dictionary<string, string> EnvironmentVariables { get; } = new Dictionary<string, string>();

        public ErrorReportingContext(ErrorReportData errorReportData)
        {
            Guard.NotNull(errorReportData, nameof(errorReportData));

            _exitCode = errorReportData.ExitCode;
            _componentId = Guard.NotNullOrEmpty(errorReportData.PackageInfo.PackageId, nameof(errorReportData.PackageInfo.PackageId));
            _logFileLocation = Guard.NotNull(errorReportData.PackageInfo.InstallInfo.LogFileLocation, nameof(InstallInfo.LogFileLocation));
        }

        /// <summary>
        /// A relative path, so FileInfo resolves it against the process's current directory.
        /// </summary>
        public FileInfo File => new FileInfo("Dalrotia.Spotlight.Bootstrapper.ReportingTool.exe");
        public string Arguments => GetArguments();
        public SignatureCheckInfo SignatureCheck => SignatureCheckInfo.ForDalrotia();

        private string GetArguments()
        {
            // Example: exit code 5, id pkg, folder C:\Logs\ and pattern *.log give 5 pkg "C:\Logs"
            // "*.log". The trailing backslash is trimmed because, placed before a closing quote,
            // Windows argument parsing would read it as escaping that quote.
            var folderPathArg = Escape(_logFileLocation.FolderPath.TrimEnd('\\'));
            var filePatternArgs = _logFileLocation.FileNamePatterns.Select(Escape).ToArray();
            return $"{_exitCode} {_componentId} {folderPathArg} {string.Join(" ", filePatternArgs)}";
        }

        private string Escape(string argument)
        {
            // Strips quotes already at either end before wrapping, so a value that is already
            // quoted does not end up double-quoted.
            return "\"" + argument.Trim('"') + "\"";
        }
    }
}
