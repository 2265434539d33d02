/*
 * Runs the update action. Unless a reboot from the last start is pending, it gets the outdated
 * packages from the provider, optionally uninstalls listed packages first, and then hands the
 * outdated ones to the repair engine. Completion comes back through the engines' Finished events,
 * which are attached before any engine call and detached when the operation ends. Each ending
 * after work began logs and tracks every package, calls the repair hooks and raises the base
 * finished notification. The reboot and no-package exits only raise Cancel or Success.
 */
#region using Directives

using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageProviders;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Tracking;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using Dalrotia.Spotlight.Bootstrapper.Services.Repair;
using DryIocAttributes;
using System;
using System.Collections.Generic;
using System.Linq;

#endregion

// ReSharper disable once CheckNamespace

namespace Dalrotia.Spotlight.Bootstrapper.Services.PackageUpdate
{
    [ExportEx(typeof(IActionService), IfAlreadyExported.Throw)]
    internal sealed class UpdateService : ActionServiceBase
    {
        private readonly IRepairEngine _repairEngine;
        private readonly IRepairHooks _repairHooks;
        private readonly IUpdatePackagesProvider _updatePackagesProvider;
        private readonly IUninstallationEngine _uninstallEngine;
        private readonly IInstallPackageInfoComparer _packageInfoComparer;
        private readonly IRestartStateHelper _restartStateHelper;

        private readonly ILogger _logger = LoggerFactory.GetLogger<UpdateService>();
        /// <summary>
        /// Set by Start and read later by the Finished handlers and the tracking methods, so those
        /// rely on Start having filled it.
        /// </summary>
        private ICollection<PackageInfo> _packagesToUpdate;

        public UpdateService(
            IRepairEngine repairEngine,
            IRepairHooks repairHooks,
            IUpdatePackagesProvider updatePackagesProvider,
            ITaskRunner taskRunner,
            IUninstallationEngine uninstallEngine,
            IEventTracker eventTracker,
            IOperationContext operationContext,
            IInstallPackageInfoComparer packageInfoComparer,
            IRestartStateHelper restartStateHelper)
            : base(operationContext, taskRunner, eventTracker, BootstrapperAction.Update, OperationType.Update)
        {
            _repairEngine = repairEngine;
            _repairHooks = repairHooks;
            _updatePackagesProvider = updatePackagesProvider;
            _uninstallEngine = uninstallEngine;
            _packageInfoComparer = packageInfoComparer;
            _restartStateHelper = restartStateHelper;
        }

        protected override void Start()
        {
            // Exits before attaching events or querying packages, and reports Cancel.
            if (_restartStateHelper.IsRebootRequiredByLastStart)
            {
                _logger.Info("Reboot required before updates can be installed");
                OnFinishedChanged(new EngineOperationFinishedEventArgs(EngineOperationResult.Cancel, false, null));
                return;
            }

            // Attached before any engine call so that a Finished raised while Uninstall or Repair
            // runs reaches the handlers.
            AttachEngineEvents();

            _packagesToUpdate = _updatePackagesProvider.GetOutdatedPackages();

            if (!_packagesToUpdate.Any())
            {
                _logger.Debug("No package to update detected");
                // Detached here because no engine will run. TrackUpdateEnd is not reached, so no
                // component end events are sent.
                DetachEngineEvents();
                OnFinishedChanged(new EngineOperationFinishedEventArgs(EngineOperationResult.Success, false, null));
                return;
            }

            TrackUpdateStart();

            // When the provider lists packages to uninstall, the uninstall runs first and the
            // update happens in OnUninstallFinished after it succeeds.
            var packagesToUninstall = _updatePackagesProvider.GetPackagesToUninstall();
            if (packagesToUninstall.Any())
            {
                TryUninstallAndInstall(packagesToUninstall);
            }
            else
            {
                TryUpdate();
            }
        }

        private void TryUninstallAndInstall(IEnumerable<PackageInfo> packages)
        {
            try
            {
                _uninstallEngine.Uninstall(packages);
            }
            catch (Exception ex)
            {
                // An exception is reported as Error through the same ending as an engine Finished
                // event, so detaching, tracking and hooks still run before the error is logged.
                OnUpdateFinished(this, new EngineOperationFinishedEventArgs(EngineOperationResult.Error, false, null));
                _logger.Error(ex, "Uninstall before new install failed.");
            }
        }

        private void TryUpdate()
        {
            try
            {
                _repairEngine.Repair(_packagesToUpdate);
            }
            catch (Exception ex)
            {
                // Same handling as the uninstall path: an exception becomes an Error ending, and
                // the exception is logged afterward.
                OnUpdateFinished(this, new EngineOperationFinishedEventArgs(EngineOperationResult.Error, false, null));
                _logger.Error(ex, "Update failed.");
            }
        }

        private void OnUpdateFinished(object sender, EngineOperationFinishedEventArgs e)
        {
            DetachEngineEvents();
            TrackUpdateEnd(e);
            _repairHooks.OnRepairCompleted(e);
            OnFinishedChanged(e);
        }

        /// <summary>
        /// Only a successful uninstall continues to the repair. Any other result ends the whole
        /// update with that result, using the same steps as OnUpdateFinished.
        /// </summary>
        private void OnUninstallFinished(object sender, EngineOperationFinishedEventArgs e)
        {
            if (e.EngineOperationResult != EngineOperationResult.Success)
            {
                DetachEngineEvents();
                TrackUpdateEnd(e);
                _repairHooks.OnRepairCompleted(e);
                OnFinishedChanged(e);
                return;
            }

            TryUpdate();
        }

        private void TrackUpdateStart()
        {
            // Logs and sends one start event per outdated package. The version values are null for
            // packages that are not ApplicationPackageInfo or that have no UpdateInfo.
            foreach (var packageInfo in _packagesToUpdate)
            {
                var applicationPackageInfo = packageInfo as ApplicationPackageInfo;
                _logger.Debug(GetUpdateLogMessage(UpdateMessage.Started, packageInfo));
                EventTracker.ComponentUpdateStart(
                    packageInfo.PackageId,
                    applicationPackageInfo?.UpdateInfo?.UpdateRequestCommandParams.ProductVersion,
                    applicationPackageInfo?.DownloadInfo.Version);
            }
        }

        private void TrackUpdateEnd(EngineOperationFinishedEventArgs args)
        {
            // With no failed component, every package gets the engine's result. Otherwise packages
            // are walked in comparer order: those before the failed one get Success, the failed
            // one gets the engine's result, and those after it get Cancel. Example: order A, B, C
            // with B failed and Error gives A Success, B Error and C Cancel. If the id matches no
            // listed package, all of them get Success.
            var result = string.IsNullOrEmpty(args.FailedComponentId) ? args.EngineOperationResult : EngineOperationResult.Success;
            foreach (var packageInfo in _packagesToUpdate.OrderBy(item => item, _packageInfoComparer))
            {
                var applicationPackageInfo = packageInfo as ApplicationPackageInfo;

                if (packageInfo.PackageId == args.FailedComponentId)
                {
                    result = args.EngineOperationResult;
                }

                _logger.Debug($"{GetUpdateLogMessage(UpdateMessage.Finished, packageInfo)} with result {result}");

                // Calls the package's own tracking callback, when UpdateInfo and TrackUpdateAction
                // are set, with the result and the old and new versions.
                applicationPackageInfo?.UpdateInfo?.TrackUpdateAction?.Invoke(result, applicationPackageInfo.UpdateInfo.UpdateRequestCommandParams.ProductVersion, applicationPackageInfo.DownloadInfo.Version);
                // Retry is true when the last attempted update version equals the downloaded
                // version, and null when there is no update info or no earlier attempt.
                EventTracker.ComponentUpdateEnd(new Dictionary<string, object>
                {
                    { "Component ID", packageInfo.PackageId },
                    { "Old Version", applicationPackageInfo?.UpdateInfo?.UpdateRequestCommandParams.ProductVersion },
                    { "New Version", applicationPackageInfo?.DownloadInfo.Version },
                    { "Restart Required", args.RestartRequired },
                    { "Type", result.ToString() },
                    { "Retry", applicationPackageInfo?.UpdateInfo?.LastAttemptedUpdateVersion?.Equals(applicationPackageInfo.DownloadInfo.Version) }
                });

                if (packageInfo.PackageId == args.FailedComponentId)
                {
                    result = EngineOperationResult.Cancel;
                }
            }
        }

        private void AttachEngineEvents()
        {
            // DetachEngineEvents removes this same pair of handlers when the update ends.
            _repairEngine.Finished += OnUpdateFinished;
            _uninstallEngine.Finished += OnUninstallFinished;
        }

        private void DetachEngineEvents()
        {
            _repairEngine.Finished -= OnUpdateFinished;
            _uninstallEngine.Finished -= OnUninstallFinished;
        }

        /// <summary>
        /// Plain packages are named by id only. Application packages also show the old and new
        /// versions, and the old version prints empty when UpdateInfo is null.
        /// </summary>
        private string GetUpdateLogMessage(UpdateMessage updateMessage, PackageInfo packageInfo)
        {
            var applicationPackageInfo = packageInfo as ApplicationPackageInfo;
            if (applicationPackageInfo == null)
            {
                return $"{updateMessage} updating package {packageInfo.PackageId}";
            }

            return $"{updateMessage} updating application package {packageInfo.PackageId} from version {applicationPackageInfo.UpdateInfo?.UpdateRequestCommandParams.ProductVersion} to {applicationPackageInfo.DownloadInfo.Version}";
        }

        private enum UpdateMessage
        {
            Started,
            Finished
        }
    }
}
