/*
 * Collects error messages and a version string for each migration component from log files and
 * executables in the current directory. GetErrorsFor pairs GetVersionFor with a per-component
 * reader. The Settings, EnableFeatures and HealthCheck logs are JSON arrays of errors, while the
 * Quarantine and Actions Library logs are plain text parsed line by line. Each reader returns an
 * empty sequence when its log is missing or cannot be read, and the version falls back to N.N, so
 * a result is still produced when no tool ran.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.Avirast.PackageInfoCreators;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using Dalrotia.Spotlight.Bootstrapper.Shared.Migration;
using DryIocAttributes;
using Newtonsoft.Json;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.Avirast
{
    [ExportEx(typeof(IAvirastMigrationLogs))]
    internal sealed class AvirastMigrationLogs : IAvirastMigrationLogs
    {
        private const string QuarantineMigrationFileName = "AvirastMigrationTools.Quarantine.exe";
        private const string ActionsLibraryFileName = "av_actions.dll";
        /// <summary>
        /// Version reported when no matching executable is found or reading its version fails.
        /// </summary>
        private const string NotAvailableVersion = "N.N";

        private readonly ILogger _logger = LoggerFactory.GetLogger<AvirastMigrationLogs>();
        private readonly IFileSystemUtils _fileSystemUtils;
        private readonly ISettingsMigrationToolInfo _settingsMigrationTool;
        private readonly string _currentDir;

        public AvirastMigrationLogs(IFileSystemUtils fileSystemUtils, ISettingsMigrationToolInfo settingsMigrationTool)
        {
            _fileSystemUtils = fileSystemUtils;
            _settingsMigrationTool = settingsMigrationTool;
            // Read once at construction, and every log path and the version search are rooted
            // here. A later change of the process directory is not followed.
            _currentDir = _fileSystemUtils.GetCurrentDirectory();
        }

        public string QuarantineLogFilePath => Path.Combine(_currentDir, "quarantine_migration.log");
        public string SettingsLogFilePath => Path.Combine(_currentDir, "settings_migration_log.json");
        public string EnableFeaturesLogFilePath => Path.Combine(_currentDir, "enable_features_log.json");
        public string HealthCheckLogFilePath => Path.Combine(_currentDir, "health_check_log.json");
        public string ActionsLibraryLogFileDir => _currentDir;
        private string ActionsLibraryLogFilePath => Path.Combine(ActionsLibraryLogFileDir, "gen_actions.log");

        /// <summary>
        /// The version and the errors are fetched independently, and each catches its own
        /// exceptions, so a failure in one does not affect the other.
        /// </summary>
        public MigrationToolErrorResult GetErrorsFor(MigrationComponent component)
        {
            return new MigrationToolErrorResult()
            {
                Component = component,
                Version = GetVersionFor(component),
                Errors = GetLogFileErrorsFor(component)
            };
        }

        private IEnumerable<MigrationToolError> GetLogFileErrorsFor(MigrationComponent component)
        {
            switch (component)
            {
                case MigrationComponent.Quarantine:
                    return GetQuarantineErrors();
                case MigrationComponent.Settings:
                    return GetDeserializedErrors(SettingsLogFilePath);
                case MigrationComponent.EnableFeatures:
                    return GetDeserializedErrors(EnableFeaturesLogFilePath);
                case MigrationComponent.HealthCheck:
                    return GetDeserializedErrors(HealthCheckLogFilePath);
                case MigrationComponent.ActionsLibrary:
                    return GetActionsErrors();
                default:
                    // An unlisted component only logs here and yields no errors; its result still
                    // comes back, with N.N as the version.
                    _logger.Error($@"No matching error fetching method for MigrationTool: {component}");
                    return Enumerable.Empty<MigrationToolError>();
            }
        }

        private IEnumerable<MigrationToolError> GetDeserializedErrors(string path)
        {
            try
            {
                // A file that exists but holds malformed JSON throws inside the deserializer and
                // lands in the catch below, giving an empty sequence.
                return _fileSystemUtils.FileExists(path)
                    ? JsonConvert.DeserializeObject<List<MigrationToolError>>(_fileSystemUtils.ReadAllText(path))
                    : Enumerable.Empty<MigrationToolError>();
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, $"Error deserializing errors from logfile {path}");
                return Enumerable.Empty<MigrationToolError>();
            }
        }

        private IEnumerable<MigrationToolError> GetActionsErrors()
        {
            try
            {
                return !_fileSystemUtils.FileExists(ActionsLibraryLogFilePath)
                    ? Enumerable.Empty<MigrationToolError>()
                    : ParseActionsErrors();
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, $"Error getting Actions Library errors from logfile {ActionsLibraryLogFilePath}");
                return Enumerable.Empty<MigrationToolError>();
            }
        }

        private IEnumerable<MigrationToolError> GetQuarantineErrors()
        {
            try
            {
                return !_fileSystemUtils.FileExists(QuarantineLogFilePath)
                    ? Enumerable.Empty<MigrationToolError>()
                    : ParseQuarantineErrors();
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, $"Error getting Quarantine errors from logfile {QuarantineLogFilePath}");
                return Enumerable.Empty<MigrationToolError>();
            }
        }

        private IEnumerable<MigrationToolError> ParseActionsErrors()
        {
            var errors = new List<MigrationToolError>();
            var lines = _fileSystemUtils.ReadAllLines(ActionsLibraryLogFilePath);

            for (var i = 0; i < lines.Length; i++)
            {
                // Only lines carrying the padded error tag start an entry. Other lines are
                // ignored, or consumed as continuations of an error.
                if (lines[i].Contains("[error  ]"))
                {
                    // Skips five bracketed fields and captures the rest as the message: for "[a]
                    // [b] [c] [error  ] [d] Disk full", group 2 is "Disk full". If fewer than five
                    // brackets are found, the message starts empty.
                    const string errorDetailsRegex = @"(\[[^\]]+\]\s*){5}\s*(.*)";
                    var errorDetails = Regex.Match(lines[i], errorDetailsRegex);

                    var errorDetailText = string.Empty;
                    if (errorDetails.Success)
                    {
                        errorDetailText = errorDetails.Groups[2].Value;
                    }

                    var knownLogLevels = new[] { "[error  ]", "[info   ]", "[debug  ]", "[warning]" };

                    // Following lines without a known level tag are taken as wrapped text of this
                    // error. Each is trimmed and appended after ". ", and i is advanced so the
                    // outer loop does not read them again. Example: "Disk full" followed by "
                    // retry later" becomes "Disk full. retry later".
                    while (InBounds(i + 1, lines.Length)
                           && !knownLogLevels.Any(l => lines[i + 1].Contains(l)))
                    {
                        errorDetailText += ". " + lines[i + 1].Trim();
                        i++;
                    }

                    errors.Add(new MigrationToolError() { Error = errorDetailText });
                }
            }

            return errors;
        }

        /// <summary>
        /// Guards the look-ahead so that reading lines[i + 1] stops at the last line.
        /// </summary>
        private static bool InBounds(int index, int length)
        {
            return (index >= 0) && (index < length);
        }

        private string GetVersionFor(MigrationComponent component)
        {
            var matchingFile = string.Empty;

            try
            {
                // Settings and EnableFeatures share the settings tool's file name. Components
                // without a case, HealthCheck among them, reach the throw and are reported by the
                // catch as N.N.
                switch (component)
                {
                    case MigrationComponent.Quarantine:
                        matchingFile = QuarantineMigrationFileName;
                        break;
                    case MigrationComponent.Settings:
                    case MigrationComponent.EnableFeatures:
                        matchingFile = _settingsMigrationTool.FileName;
                        break;
                    case MigrationComponent.ActionsLibrary:
                        matchingFile = ActionsLibraryFileName;
                        break;
                    default: throw new ArgumentOutOfRangeException(nameof(component), component, null);
                }

                // Searches the current directory and all subdirectories. When several files match,
                // the first one returned by GetFiles is used.
                var matchingFiles = _fileSystemUtils.GetFiles(_currentDir, matchingFile, SearchOption.AllDirectories).ToList();

                return matchingFiles.Any() 
                    ? FileVersionInfo.GetVersionInfo(matchingFiles.First()).ProductVersion 
                    : NotAvailableVersion;
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, $"Error getting Version of migration tool {component} for file {matchingFile}");
                return NotAvailableVersion;
            }
        }

        private IEnumerable<MigrationToolError> ParseQuarantineErrors()
        {
            const string searchText = "[ERROR] ";

            var errors = new List<MigrationToolError>();
            // Matching is case-sensitive, and the tag includes its trailing space.
            var lines = _fileSystemUtils.ReadAllLines(QuarantineLogFilePath).Where(x => x.Contains(searchText));

            foreach (var line in lines)
            {
                // Keeps the text after the first occurrence of the tag: "x [ERROR] Restore failed"
                // yields "Restore failed".
                var errorText = line.Substring(line.IndexOf(searchText, StringComparison.Ordinal) + searchText.Length);
                errors.Add(new MigrationToolError() { Error = errorText });
            }

            return errors;
        }
    }
}
