/*
 * Runs the migration cleanup action. It first removes product hints, then asks the uninstallation
 * engine to remove every package the packages provider returns. Completion can arrive in two ways:
 * later, through the engine's Finished event, or at once with an Error result if Uninstall throws.
 * Both ways meet in HandleUninstallFinished. That method records the end, removes the cleanup
 * fallback only when the result is Success, and reports completion through the base class.
 */
using System;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageProviders;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper.MigrationCleanup;
using Dalrotia.Spotlight.Bootstrapper.Engine;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Tracking;
using Dalrotia.Spotlight.Bootstrapper.Logging;

namespace Dalrotia.Spotlight.Bootstrapper.Services.AvirastMigration
{
    [DryIocAttributes.ExportEx(typeof(IActionService), DryIocAttributes.IfAlreadyExported.AppendNotKeyed)]
    internal sealed class AvirastMigrationCleanupService : ActionServiceBase
    {
        private readonly IUninstallationEngine _uninstallationEngine;
        private readonly IPackagesProvider _packagesProvider;
        private readonly IAvirastMigrationCleanup _avirastMigrationCleanup;
        private readonly ILogger _logger = LoggerFactory.GetLogger<AvirastMigrationCleanupService>();


        public AvirastMigrationCleanupService(ITaskRunner taskRunner, IUninstallationEngine uninstallationEngine, IPackagesProvider packagesProvider,
            IEventTracker eventTracker, IOperationContext operationContext, IAvirastMigrationCleanup migrationCleanup)
            : base(operationContext, taskRunner, eventTracker, BootstrapperAction.CleanupDalrotiaMigration, OperationType.DalrotiaMigrationCleanup)
        {
            _uninstallationEngine = uninstallationEngine;
            _packagesProvider = packagesProvider;
            _avirastMigrationCleanup = migrationCleanup;
        }

        protected override void Start()
        {
            _avirastMigrationCleanup.RemoveProductHints();
            // A null result means the outcome will come from the engine's Finished event, so
            // nothing is reported here.
            var uninstallResult = UninstallDalrotiaSecurity();
            if (uninstallResult != null)
            {
                var result = uninstallResult.Value;
                HandleUninstallFinished(new EngineOperationFinishedEventArgs(result));
            }
        }

        private EngineOperationResult? UninstallDalrotiaSecurity()
        {
            // The handler is attached before Uninstall is called, so a Finished event raised
            // during the call is not missed.
            _uninstallationEngine.Finished += OnUninstallFinished;
            TrackUninstallStart();
            try
            {
                _uninstallationEngine.Uninstall(_packagesProvider.GetAll());
            }
            catch (Exception ex)
            {
                // Detaching here means a Finished event raised later by the engine cannot report a
                // second completion after the Error result.
                _uninstallationEngine.Finished -= OnUninstallFinished;
                _logger.Error(ex, "Uninstallation failed");
                return EngineOperationResult.Error;
            }
            return null;
        }

        private void OnUninstallFinished(object sender, EngineOperationFinishedEventArgs e)
        {
            // Detaching first means later operations on the same engine instance do not call back
            // into this service.
            _uninstallationEngine.Finished -= OnUninstallFinished;
            HandleUninstallFinished(e);
        }

        private void HandleUninstallFinished(EngineOperationFinishedEventArgs e)
        {
            TrackUninstallEnd(e);
            // Any result other than Success keeps the cleanup fallback in place.
            if (e.EngineOperationResult == EngineOperationResult.Success)
            {
                _avirastMigrationCleanup.RemoveCleanupFallback();
            }
            OnFinishedChanged(e);
        }

        private void TrackUninstallStart()
        {
            _logger.Info("Uninstall started");
            EventTracker.UninstallStart();
        }

        private void TrackUninstallEnd(EngineOperationFinishedEventArgs args)
        {
            _logger.Info("Uninstall ended");
            EventTracker.UninstallEnd(args);
        }
    }
}
