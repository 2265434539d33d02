/*
 * Describes the "connect" application package and adds a cleanup step to its uninstall. Create
 * returns an ApplicationPackageInfo that takes its detection from ConnectClientDetector, maps exit
 * codes 1641 and 3010 (the Windows Installer codes for a reboot started or required) to Success,
 * and registers PostUninstallAction as the uninstall's post action. When that action gets an
 * outcome other than Success, it removes the Dalrotia.ServiceHost service and the systray Run
 * value itself, then reports Success.
 */
using System;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Legacy;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.WindowsRegistry;
using Dalrotia.Spotlight.Bootstrapper.Logging;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment
{
    [DryIocAttributes.ExportEx(typeof(IPackageInfoCreator))]
    public class ConnectClientPackageInfoCreator : IPackageInfoCreator
    {
        private readonly IWindowsServiceUtils _windowsServiceUtils;
        private readonly IRegistry _registry;
        private readonly ILogger<ConnectClientPackageInfoCreator> _logger = new Logger<ConnectClientPackageInfoCreator>();

        public ConnectClientPackageInfoCreator(IWindowsServiceUtils windowsServiceUtils, IRegistry registry)
        {
            _windowsServiceUtils = windowsServiceUtils;
            _registry = registry;
        }

        /// <summary>
        /// The environment and run mode are not read; the only state used later is the injected
        /// service and registry helpers reached through the post-uninstall delegate.
        /// </summary>
        public PackageInfo Create(BackendEnvironment environment, RunMode runMode)
        {
            return new ApplicationPackageInfo()
            {
                PackageId = "connect",
                DetectionInfo = ConnectClientDetector.DetectionInfo,
                UninstallInfo = new UninstallInfo()
                {
                    AverageDuration = TimeSpan.FromMinutes(1),
                    ExitCodes = new ExitCodeDescriptionDictionary(
                        new ExitCodeDescription(1641, OperationOutcome.Success, true),
                        new ExitCodeDescription(3010, OperationOutcome.Success, true)
                    ),
                    PostUninstallAction = PostUninstallAction
                }
            };
        }

        /// <summary>
        /// A Success result is returned unchanged, with no cleanup; for any other outcome, for
        /// example a failed uninstall with exit code 1603, the service and Run value are removed
        /// and a new Success result is built from the old one.
        /// </summary>
        private OperationResult PostUninstallAction(OperationResult operationResult)
        {
            if (operationResult.Outcome == OperationOutcome.Success)
            {
                _logger.Debug("Skipped post uninstall action");
                return operationResult;
            }

            RemoveService();
            RemoveRunKeys();

            // The original outcome survives only in this log line; the new result keeps the
            // restart flag, exit code and errors of the original.
            _logger.Info($"Overwriting original outcome {operationResult.Outcome}");
            return new OperationResult(OperationOutcome.Success, operationResult.IsRestartRequired,
                operationResult.ExitCode, operationResult.Errors);
        }

        private void RemoveRunKeys()
        {
            _logger.Info("Removing service Run keys");
            // Deletes only the named value in the 32-bit view of the HKLM Run key, leaving the
            // key's other startup entries in place.
            _registry.Delete(@"HKEY_LOCAL_MACHINE\Software\Microsoft\Windows\CurrentVersion\Run", "Dalrotia SystrayStartTrigger", RegistryView.Registry32);
        }

        private void RemoveService()
        {
            const string serviceName = "Dalrotia.ServiceHost";
            // The stop and delete run only when the service exists, so the cleanup does nothing if
            // the service is already gone.
            if (_windowsServiceUtils.Exists(serviceName)) 
            {
                _logger.Info($"Removing service {serviceName}");
                // The service is stopped, with a one-minute limit, before it is deleted.
                _windowsServiceUtils.EnsureStopped(serviceName, TimeSpan.FromMinutes(1));
                _windowsServiceUtils.Delete(serviceName);
            }
        }
    }
}
