/*
 * Drives the uninstallation of a set of packages and reports one combined outcome. Uninstall
 * detects the packages' states, clears stale uninstaller registrations, builds one tracked
 * operation per uninstallable package and hands the packages, in comparer order, to the uninstall
 * executor. The executor's started, finished and cancelled events, subscribed in the constructor,
 * update the matching operation. Once every operation has completed, the first failed one decides
 * the engine result that FinishOperation reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Detection;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Uninstallation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Monitoring;
using Dalrotia.Spotlight.Bootstrapper.Engine.Registration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Tracking;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;
using Dalrotia.Common.Guards;

namespace Dalrotia.Spotlight.Bootstrapper.Engine
{
    [ExportExAttribute(typeof(IUninstallationEngine))]
    public class UninstallationEngine : Dalrotia.Spotlight.Bootstrapper.Engine.Engine, IUninstallationEngine
    {
        private readonly IUninstallExecutor _uninstallExecutor;
        private readonly IUninstallerRegistrar _uninstallerRegistrar;
        private readonly IUninstallPackageInfoComparer _packageInfoComparer;

        public UninstallationEngine(
            IUninstallExecutor uninstallExecutor,
            IUninstallerRegistrar uninstallerRegistrar,
            IUninstallPackageInfoComparer packageInfoComparer,
            IDetector detector,
            IEventTracker eventTracker,
            IClock clock,
            IOverallProgress overallProgress,
            ILogger<UninstallationEngine> logger)
            : base (detector, logger, overallProgress, eventTracker, clock)
        {
            _uninstallExecutor = uninstallExecutor;
            _uninstallerRegistrar = uninstallerRegistrar;
            _packageInfoComparer = packageInfoComparer;

            // The handlers stay attached for the engine's lifetime and rely on Operations, which
            // Uninstall sets before enqueuing anything.
            _uninstallExecutor.UninstallStarted += OnUninstallExecutorUninstallStarted;
            _uninstallExecutor.UninstallFinished += OnUninstallExecutorUninstallFinished;
            _uninstallExecutor.UninstallCancelled += OnUninstallExecutorUninstallCancelled;
        }
        public void Uninstall(IEnumerable<PackageInfo> packageInfos)
        {
            StartOperation();

            // A null packageInfos is rejected by the guard; detection gives each package the state
            // that is later passed to the executor.
            var packages = DetectPackages(Guard.NotNull(packageInfos, nameof(packageInfos)));

            Logger.Info("Packages to uninstall: " + packages.UninstallableApplications.ToCommaSeparatedIds());

            // Registrations are removed for packages that detection found not installed, even when
            // nothing is left to uninstall.
            Engine.UpdateUninstallerRegistration(packages.AllNotInstalled, _uninstallerRegistrar.RemoveUninstallerRegistration);

            // With nothing to uninstall, the engine finishes with Success at once and no executor
            // events are expected.
            if (!packages.UninstallableApplications.Any())
            {
                Logger.Info("No packages to uninstall.");
                FinishOperation(new EngineOperationFinishedEventArgs(EngineOperationResult.Success));
                return;
            }

            // Operations must be assigned before EnqueueRange, because the executor's event
            // handlers look up packages in it.
            Operations =
                new PackageOperationStorage(
                    packages
                        .UninstallableApplications
                        .Select(package =>
                            new PackageOperation(
                                package,
                                true,
                                new UninstallTask(Clock, package))));

            // Registering the tasks with overall progress here lets progress count every package
            // before any of them starts.
            OverallProgress.AddTasks(Operations.Tasks);

            // The comparer sets the order in which the executor receives packages; each package is
            // paired with the state that detection found for it.
            _uninstallExecutor.EnqueueRange(
                packages
                    .UninstallableApplications
                    .OrderBy(packageInfo => packageInfo, _packageInfoComparer)
                    .Select(package => new StatefulApplicationPackage(package, packages[package].State)));
        }

        private void OnUninstallExecutorUninstallStarted(object sender, OperationEventArgs args)
        {
            PackageOperation operation;

            // Events for packages that this engine did not enqueue are ignored.
            if (!Operations.TryGetOperation(args.PackageInfo, out operation))
            {
                return;
            }

            EventTracker.ComponentUninstallStart(args);

            Logger.Info("Uninstallation started for " + operation.Package.PackageId);

            operation.GetTask<UninstallTask>()?.Start();
        }

        private void OnUninstallExecutorUninstallFinished(object sender, OperationFinishedEventArgs args)
        {
            PackageOperation operation;
            if (!Operations.TryGetOperation(args.PackageInfo, out operation))
            {
                return;
            }

            // The registration entry is removed only after a successful uninstall of a package
            // that has registration info; a failure leaves it in place.
            if (args.OperationResult.Outcome == OperationOutcome.Success && operation.Package.UninstallerRegistrationInfo != null)
            {
                this._uninstallerRegistrar.RemoveUninstallerRegistration(operation.Package.UninstallerRegistrationInfo);
            }

            // ProcessResult combines the outcome with the package's own uninstall tracking
            // properties for the end event.
            IEnumerable<TrackingProperty> additionalTrackingProperties = ProcessResult(args, args.PackageInfo.UninstallInfo.UninstallTrackingProperties);

            EventTracker.ComponentUninstallEnd(args, additionalTrackingProperties);

            Logger.Info($"Uninstallation {args.OperationResult.Outcome.ToString().ToLower()} " +
                        $"for {operation.Package.PackageId} with exit code {args.OperationResult.ExitCode}");

            FinishOperation(operation, args.OperationResult);
        }

        private void OnUninstallExecutorUninstallCancelled(object sender, OperationEventArgs args)
        {
            PackageOperation operation;
            if (!Operations.TryGetOperation(args.PackageInfo, out operation))
            {
                return;
            }

            Logger.Info("Uninstallation cancelled for " + operation.Package.PackageId);

            // A cancelled package is completed with the default failed result, so the engine still
            // finishes once every package has reported.
            FinishOperation(operation, OperationResult.DefaultFailed);
        }

        private void FinishOperation(PackageOperation operation, OperationResult operationResult)
        {
            operation.GetTask<UninstallTask>()?.Finish();

            // Completing the operation has to come before the IsFinished check, or the last
            // package would never trigger the engine-level finish.
            operation.Complete(operationResult);

            if (!Operations.IsFinished)
            {
                return;
            }

            EngineOperationResult engineOperationResult = EngineOperationResult.Success;

            // Only the first failed operation counts: e.g. if GetFailed yields a user-cancelled
            // package first, the result is Cancelled even when a later package failed with an
            // error.
            PackageOperation failedOperation = Operations.GetFailed().FirstOrDefault();

            if (failedOperation != null)
            {
                Logger.Info($"FailedOperation is {failedOperation?.Package?.PackageId}. Result is {failedOperation?.Result?.Outcome}");

                switch (failedOperation?.Result?.Outcome)
                {
                    case OperationOutcome.UserCancelled:
                        engineOperationResult = EngineOperationResult.Cancelled;
                        break;
                    case OperationOutcome.UserInputTimedOut:
                        engineOperationResult = EngineOperationResult.UserInputTimedOut;
                        break;
                    default:
                        engineOperationResult = EngineOperationResult.UninstallationFailed;
                        break;
                }
            }

            // The restart flag and the failed package id, which is null when nothing failed, are
            // sent along with the result.
            FinishOperation(new EngineOperationFinishedEventArgs(engineOperationResult, Operations.IsRestartRequired, failedOperation?.Package.PackageId));
        }
    }
}
