/*
 * Installs a set of packages: Deploy verifies them, detects what is already present, registers
 * uninstallers for installed applications, then hands applications to the base deployment logic
 * and extensions to the extension executor. Each Sideloaded event from that executor marks its
 * package done and triggers the base finish check, which needs both the stored application
 * operations and the side-load state to report finished. Cancellation and verification failure end
 * the operation through FinishOperation, which keeps the progress offset when a restart is
 * required.
 */
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Detection;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Monitoring;
using Dalrotia.Spotlight.Bootstrapper.Engine.Registration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Tracking;
using Dalrotia.Spotlight.Bootstrapper.Engine.Verification;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;
using static Dalrotia.Common.Guards.Guard;

namespace Dalrotia.Spotlight.Bootstrapper.Engine
{
    [ExportEx(typeof(IInstallationEngine))]
    public class InstallationEngine : InstallationEngineBase, IInstallationEngine
    {
        /// <summary>
        /// Both conditions must hold, and with no extensions to side load the state is empty and
        /// counts as finished.
        /// </summary>
        protected override bool IsDeploymentFinished => this.Operations.IsFinished && this._extensionsSideloadState.IsFinished;

        private readonly IVerification _verification;
        private readonly IExtensionExecutor _extensionExecutor;

        public InstallationEngine(
            IVerification verification,
            IInstallPackageInfoComparer packageInfoComparer,
            IDetector detector,
            IApplicationExecutor applicationExecutor,
            IExtensionExecutor extensionExecutor,
            IEventTracker eventTracker,
            IUninstallerRegistrar uninstallerRegistrar,
            IClock clock,
            IOverallProgress overallProgress,
            ILogger<InstallationEngine> logger)
            : base(packageInfoComparer, detector, eventTracker, logger, applicationExecutor, uninstallerRegistrar, overallProgress, clock)
        {
            this._verification = verification;

            this._extensionExecutor = extensionExecutor;
            // Subscribed once for the engine's lifetime, while each deploy replaces the state this
            // handler updates.
            this._extensionExecutor.Sideloaded += this.OnExtensionExecutorSideloaded;
        }

        public void Deploy(IEnumerable<PackageInfo> packageInfos)
        {
            this.StartOperation();

            // Materialized once so verification and detection enumerate the same packages.
            packageInfos = NotNull(packageInfos, nameof(packageInfos)).ToArray();

            var verificationResult = this._verification.Run(packageInfos);
            if (verificationResult != VerificationResult.Success)
            {
                // Ends with VerificationFailed before any detection or execution happens.
                this.FinishOperation(new EngineOperationFinishedEventArgs(verificationResult));
                return;
            }

            var packages = this.DetectPackages(packageInfos);

            this.EventTracker.BeforeInstallAttempt(packages);

            this.Logger.Info("Packages already installed: " + packages.AllInstalled.ToCommaSeparatedIds());
            this.Logger.Info("Packages to install: " + packages.ApplicationsToInstall.ToCommaSeparatedIds());
            this.Logger.Info("Packages to side load: " + packages.ExtensionsToSideLoad.ToCommaSeparatedIds());

            // Already installed applications get their uninstaller registration refreshed even
            // when there is nothing left to deploy.
            UpdateUninstallerRegistration(packages.AllInstalled, this.UninstallerRegistrar.RegisterUninstaller);

            if (!packages.ApplicationsToInstall.Any() && !packages.ExtensionsToSideLoad.Any())
            {
                this.Logger.Info("No packages to deploy.");

                this.FinishOperation(new EngineOperationFinishedEventArgs(EngineOperationResult.Success));
                return;
            }

            // Applications are started first and extensions queued next, and completion of either
            // alone does not finish the operation.
            this.StartApplicationDeploy(packages, packageStore => packageStore.ApplicationsToInstall);
            this.StartExtensionDeploy(packages);
        }

        public void CancelDeploy()
        {
            // Finished is raised with Cancelled before the executors are told to cancel.
            this.FinishOperation(new EngineOperationFinishedEventArgs(EngineOperationResult.Cancelled));

            this.ApplicationExecutor.Cancel();
            this._extensionExecutor.Cancel();
        }

        protected override void FinishOperation(EngineOperationFinishedEventArgs args)
        {
            // When a restart is required the progress offset is kept, otherwise it is reset before
            // the base finish runs.
            if (!args.RestartRequired)
            {
                this.OverallProgress.ResetOffset();
            }

            base.FinishOperation(args);
        }

        /// <summary>
        /// Starts empty so IsDeploymentFinished can be evaluated before any extension deploy.
        /// </summary>
        private ExtensionsSideloadState _extensionsSideloadState = new ExtensionsSideloadState();

        private void StartExtensionDeploy(StatefulPackageStore packages)
        {
            // The new state is in place before any package is enqueued, so Sideloaded events for
            // this deploy update it.
            this._extensionsSideloadState = new ExtensionsSideloadState(packages.ExtensionsToSideLoad);

            packages.ExtensionsToSideLoad.ForEach(this._extensionExecutor.Enqueue);
        }

        private void OnExtensionExecutorSideloaded(object sender, SideloadedEventArgs args)
        {
            this.EventTracker.ComponentSideload(args.PackageInfo.PackageId);
            this.Logger.Debug($"Side loaded {args.PackageInfo.Browser} extension: {args.PackageInfo.PackageId}");

            this._extensionsSideloadState.MarkCompleted(args.PackageInfo);
            this.CheckIfDeploymentIsFinished();
        }
    }
}
