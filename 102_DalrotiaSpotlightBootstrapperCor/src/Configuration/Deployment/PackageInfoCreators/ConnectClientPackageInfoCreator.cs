/*
 * Describes the "connect" package for removal only: it supplies detection and uninstall settings
 * but no download or install info. PostUninstallAction is attached as a delegate and receives the
 * uninstall result. A non-success result triggers manual removal of the Windows service and its
 * autostart registry value, and it is then reported as success. The injected service and registry
 * helpers are used only on that cleanup path.
 */
using System;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Legacy;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.WindowsRegistry;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageInfoCreators {
    [ExportEx(typeof(IPackageInfoCreator))]
    public class ConnectClientPackageInfoCreator : IPackageInfoCreator {
        private readonly IWindowsServiceUtils _windowsServiceUtils;
        private readonly IRegistry _registry;
        /// <summary>
        /// The logger comes from the static factory when the instance is created and is not
        /// injected.
        /// </summary>
        private readonly ILogger _logger = LoggerFactory.GetLogger<ConnectClientPackageInfoCreator>();

        public ConnectClientPackageInfoCreator(IWindowsServiceUtils windowsServiceUtils, IRegistry registry) {
            _windowsServiceUtils = windowsServiceUtils;
            _registry = registry;
        }

        public PackageInfo Create(BackendEnvironment environment, RunMode runMode) {
            // Because 1641 and 3010 are mapped to Success, they reach PostUninstallAction as
            // success and skip the cleanup.
            var applicationPackageInfo = new ApplicationPackageInfo {
                PackageId = "connect",
                DetectionInfo = ConnectClientDetector.DetectionInfo,
                UninstallInfo = new UninstallInfo {
                    AverageDuration = TimeSpan.FromMinutes(1),
                    ExitCodes = new ExitCodeDescriptionDictionary(new[] {
                        // 1641, 3010: In this context we only care for result of the uninstall operation itself - not for the potential reboot requirement
                        new ExitCodeDescription(1641, OperationOutcome.Success),
                        new ExitCodeDescription(3010, OperationOutcome.Success)
                    }),
                    PostUninstallAction = PostUninstallAction
                }
            };

            return applicationPackageInfo;
        }

        /// <summary>
        /// Example: a Failed result with exit code 5 and the restart flag set comes back as Success
        /// with code 5, the same restart flag and the same errors, once the service and the Run
        /// value are removed. A Success result is returned as the same object.
        /// </summary>
        private OperationResult PostUninstallAction(OperationResult operationResult) {
            if (operationResult.Outcome == OperationOutcome.Success) {
                _logger.Debug("Skipped post uninstall action");
                return operationResult;
            }

            RemoveService();
            RemoveRunKeys();

            // If the service stop procedure takes too long, MSI might return a nonzero exit code to signal a failure.
            // We need to ignore this since the service is removed here.

            _logger.Info($"Overwriting original outcome {operationResult.Outcome}");
            // Only Outcome changes. The restart requirement, exit code and errors are copied, so
            // callers still see what the uninstaller reported.
            return new OperationResult(OperationOutcome.Success, operationResult.IsRestartRequired, operationResult.ExitCode, operationResult.Errors);
        }

        private void RemoveRunKeys() {
            _logger.Info("Removing service Run keys");
            // Uses the 32-bit registry view, so on 64-bit Windows the value is removed from the
            // WOW6432Node copy of the Run key. Only this one named value is deleted.
            _registry.Delete(@"HKEY_LOCAL_MACHINE\Software\Microsoft\Windows\CurrentVersion\Run", "Dalrotia SystrayStartTrigger", RegistryView.Registry32);
        }

        private void RemoveService() {
            // The service is stopped, with a one-minute limit, before it is deleted. If the
            // service is absent, the step is skipped, so a repeated cleanup does nothing here.
            if (_windowsServiceUtils.Exists("Dalrotia.ServiceHost")) {
                _logger.Info("Removing service Dalrotia.ServiceHost");
                _windowsServiceUtils.EnsureStopped("Dalrotia.ServiceHost", TimeSpan.FromMinutes(1));
                _windowsServiceUtils.Delete("Dalrotia.ServiceHost");
            }
        }
    }
}
