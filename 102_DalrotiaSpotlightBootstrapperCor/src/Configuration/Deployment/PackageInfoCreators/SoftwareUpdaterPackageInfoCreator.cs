/*
 * Describes the updater package only for detection and removal: there is a silent MSI uninstall
 * with a verbose, timestamped log, three exit codes mapped to Success, and a post-uninstall hook.
 * When the uninstaller reports any outcome other than Success, the hook stops and deletes the
 * updater's Windows service if it exists. It then rewrites the result as Success, keeping the
 * restart flag, exit code and errors. The uninstall arguments are built once in Create, so the log
 * file name reflects the time Create ran, not the time the uninstall ran.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageInfoCreators
{
    /// <summary>
    /// Only uninstall information is given for the updater: there is no download or install info.
    /// Detection is any LocalMachine uninstall DisplayName containing "Dalrotia Software Updater",
    /// since the regex has no anchors.
    /// </summary>
    [ExportEx(typeof(IPackageInfoCreator))]
    public class SoftwareUpdaterPackageInfoCreator : DalrotiaPackageInfoCreator, IPackageInfoCreator
    {
        /// <summary>
        /// Created per instance from the static LoggerFactory rather than injected. The clock and
        /// service helper come through the constructor.
        /// </summary>
        private readonly ILogger _logger = LoggerFactory.GetLogger<SoftwareUpdaterPackageInfoCreator>();
        private readonly IClock _clock;
        private readonly IWindowsServiceUtils _windowsServiceUtils;

        public SoftwareUpdaterPackageInfoCreator(IClock clock, IWindowsServiceUtils windowsServiceUtils)
        {
            _clock = clock;
            _windowsServiceUtils = windowsServiceUtils;
        }

        /// <summary>
        /// No WhenInstalled, RepairType or DownloadInfo is set, so those keep whatever defaults
        /// ApplicationPackageInfo has.
        /// </summary>
        public PackageInfo Create(BackendEnvironment environment, RunMode runMode)
        {
            var packageInfo = new Engine.Configuration.ApplicationPackageInfo
            {
                PackageId = "updater",
                DetectionInfo = new UninstallKeyDetectionInfo(
                    Microsoft.Win32.RegistryHive.LocalMachine,
                    "DisplayName",
                    new Regex("Dalrotia Software Updater")),
                UninstallInfo = new UninstallInfo
                {
                    Arguments = GenerateDefaultArguments(),
                    AverageDuration = TimeSpan.FromMinutes(1),
                    ExitCodes = new ExitCodeDescriptionDictionary(
                        new ExitCodeDescription(1614, OperationOutcome.Success, true), 
                        new ExitCodeDescription(1641, OperationOutcome.Success, true),
                        new ExitCodeDescription(3010, OperationOutcome.Success, true)),
                    InstallerType = InstallerType.Msi,
                    PostUninstallAction = PostUninstallAction
                },
                IsSystemComponent = true
            };

            return packageInfo;
        }

        /// <summary>
        /// On Success the original result object is returned unchanged. Otherwise, for example a
        /// failure with exit code 5, the service is removed and a new Success result is returned
        /// that still carries exit code 5 and the original errors and restart flag.
        /// </summary>
        private OperationResult PostUninstallAction(OperationResult operationResult)
        {
            if (operationResult.Outcome == OperationOutcome.Success)
            {
                _logger.Debug("Skipped post uninstall action");
                return operationResult;
            }

            // Cleanup happens before the outcome is rewritten, so by the time the caller sees
            // Success the service has already been handled.
            RemoveService();

            _logger.Info($"Overwriting original outcome {operationResult.Outcome}");
            return new OperationResult(OperationOutcome.Success, operationResult.IsRestartRequired, operationResult.ExitCode, operationResult.Errors);
        }

        private void RemoveService()
        {
            // The existence check keeps a missing service from reaching the stop and delete calls.
            // The stop waits up to one minute before the delete runs.
            if (_windowsServiceUtils.Exists("DalrotiaUpdaterService"))
            {
                _logger.Info("Removing service DalrotiaUpdaterService");
                _windowsServiceUtils.EnsureStopped("DalrotiaUpdaterService", TimeSpan.FromMinutes(1));
                _windowsServiceUtils.Delete("DalrotiaUpdaterService");
            }
        }

        /// <summary>
        /// Builds the silent MSI arguments with a verbose log in the temp folder. The name is
        /// stamped to the second, for example dalrotia_software_updater_setup_yyyyMMddHHmmss.log.
        /// </summary>
        private string GenerateDefaultArguments()
        {
            // The timestamp has second resolution, so two Create calls within the same second
            // produce the same log name.
            var logFilePath = Path.Combine(Path.GetTempPath(), $"dalrotia_software_updater_setup_{_clock.Now:yyyyMMddHHmmss}.log");
            // These are standard msiexec switches: /qn shows no UI, and /L!*vx logs all
            // information plus verbose and extra debug output, flushing each line.
            const string baseArguments = "/qn /L!*vx";
            // The log path is quoted so a temp folder containing spaces stays a single argument.
            return $"{baseArguments} \"{logFilePath}\"";
        }
    }
}
