/*
 * Describes the "updater" package for removal only. It is found by DisplayName among the local
 * machine uninstall entries and uninstalled quietly as an MSI, with a verbose log written to the
 * temp folder. Create wires PostUninstallAction into the uninstall info, and that method receives
 * the uninstall result. Any outcome other than success leads to stopping and deleting the updater
 * Windows service directly, and the result is then reported as success. The clock only supplies
 * the timestamp in the log file name.
 */
using System;
using System.IO;
using DryIocAttributes;
using Microsoft.Win32;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Core.Security;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using System.Text.RegularExpressions;
using Dalrotia.Spotlight.Bootstrapper.Engine;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using Dalrotia.Spotlight.Bootstrapper.Logging;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment
{
    [ExportEx(typeof(IPackageInfoCreator))]
    public class SoftwareUpdaterPackageInfoCreator : DalrotiaPackageInfoCreator, IPackageInfoCreator
    {
        private readonly IClock _clock;
        private readonly IWindowsServiceUtils _windowsServiceUtils;
        private readonly ILogger<SoftwareUpdaterPackageInfoCreator> _logger = new Logger<SoftwareUpdaterPackageInfoCreator>();

        public SoftwareUpdaterPackageInfoCreator(IClock clock, IWindowsServiceUtils windowsServiceUtils)
        {
            _clock = clock;
            _windowsServiceUtils = windowsServiceUtils;
        }

        /// <summary>
        /// The log path is computed on each call, so every description built gets its own
        /// timestamped log file name, down to the second.
        /// </summary>
        public PackageInfo Create(BackendEnvironment environment, RunMode runMode)
        {
            // Only uninstall info is given, so this package is never installed, only removed. The
            // detection regex is unanchored, so any DisplayName containing "Dalrotia Software
            // Updater" matches.
            var softwareUpdater = new ApplicationPackageInfo
            {
                PackageId = "updater",
                DetectionInfo = new UninstallKeyDetectionInfo(RegistryHive.LocalMachine, "DisplayName", 
                    new Regex("Dalrotia Software Updater")),
                UninstallInfo = new UninstallInfo
                {
                    Arguments = GenerateDefaultArguments(),
                    AverageDuration = TimeSpan.FromMinutes(1),
                    ExitCodes = new ExitCodeDescriptionDictionary(
                        new ExitCodeDescription(1614, OperationOutcome.Success, ignorable:true),
                        new ExitCodeDescription(1641, OperationOutcome.Success, ignorable: true),
                        new ExitCodeDescription(3010, OperationOutcome.Success, ignorable: true)),
                    InstallerType = InstallerType.Msi,
                    PostUninstallAction = PostUninstallAction
                },
                IsSystemComponent = true,
            };

            return softwareUpdater;
        }

        /// <summary>
        /// A successful result passes through unchanged. Every other outcome triggers service
        /// removal and is replaced by a success result that keeps the original restart flag, exit
        /// code and errors.
        /// </summary>
        private OperationResult PostUninstallAction(OperationResult operationResult)
        {
            if (operationResult.Outcome == OperationOutcome.Success)
            {
                _logger.Debug("Skipped post uninstall action");
                return operationResult;
            }

            // Removing the service here keeps a failed MSI uninstall from leaving the updater
            // service registered.
            RemoveService();

            _logger.Info($"Overwriting original outcome {operationResult.Outcome}");
            return new OperationResult(OperationOutcome.Success, operationResult.IsRestartRequired,
                operationResult.ExitCode, operationResult.Errors);
        }

        private void RemoveService()
        {
            // When the service does not exist, nothing happens. Otherwise it is stopped with a
            // one-minute timeout before it is deleted.
            if (_windowsServiceUtils.Exists("DalrotiaUpdaterService"))
            {
                _logger.Info("Removing service DalrotiaUpdaterService");
                _windowsServiceUtils.EnsureStopped("DalrotiaUpdaterService", TimeSpan.FromMinutes(1));
                _windowsServiceUtils.Delete("DalrotiaUpdaterService");
            }
        }

        /// <summary>
        /// /qn runs msiexec without UI, and /L!*vx writes a verbose log with extra debug data and
        /// flushes each line. The path is quoted because the temp folder may contain spaces, giving
        /// /qn /L!*vx "&lt;temp&gt;\dalrotia_software_updater_setup_&lt;14 digits&gt;.log".
        /// </summary>
        private string GenerateDefaultArguments()
        {
            string arguments = "/qn";

            string logFile = Path.Combine(Path.GetTempPath(),
                String.Format("dalrotia_software_updater_setup_{0:yyyyMMddHHmmss}.log", _clock.Now));

            arguments += " /L!*vx " + $"\"{logFile}\"";

            return arguments;
        }
    }
}
