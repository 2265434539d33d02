/*
 * Runs the migration as a chain of engine operations. Each step attaches handlers to the install
 * or uninstall engine, starts Deploy or Uninstall, and its Finished handler detaches them and
 * starts the next step. If the product is already detected, a health check runs and then the
 * settings migration tools. Otherwise the product is installed, health-checked and then migrated.
 * After that the protection SDK is uninstalled, the enable-features tool runs and the legacy
 * packages are uninstalled. Failures usually jump to Finalize, which reports tool errors and the
 * end event, raises Finished and clears the shared running flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageDetectors;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.Avirast;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.Avirast.PackageInfoCreators;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper.MigrationCleanup;
using Dalrotia.Spotlight.Bootstrapper.Engine;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using Dalrotia.Spotlight.Bootstrapper.Shared.Migration;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Services.AvirastMigration
{
    /// <summary>
    /// Exported both as a generic action service and under its own interface. The base class
    /// receives the action and operation type that identify this migration.
    /// </summary>
    [ExportEx(typeof(IActionService))]
    [ExportEx(typeof(IAvirastMigrationService))]
    internal sealed class AvirastMigrationService : ActionServiceBase, IAvirastMigrationService
    {
        private readonly ILogger _logger = LoggerFactory.GetLogger<AvirastMigrationService>();
        /// <summary>
        /// One engine instance serves every install-side step. Each step's handlers must be
        /// detached before the next step attaches its own, or a single Finished would trigger
        /// several steps at once.
        /// </summary>
        private readonly IInstallationEngine _installEngine;
        private readonly IUninstallationEngine _uninstallationEngine;
        private readonly IAvirastMigrationPackagesProvider _avirastMigrationPackagesProvider;
        private readonly IWindowsSecurityCenter _windowsSecurityCenter;
        private readonly IAvirastMigrationCleanup _avirastMigrationCleanup;
        /// <summary>
        /// Shared flag that is set to true in Start and set back to false only at the end of
        /// Finalize, so it stays true for the whole asynchronous chain.
        /// </summary>
        private readonly IAvirastMigrationStatus _migrationStatus;
        private readonly IAvirastDetector _avirastDetector;
        private readonly IAvirastMigrationLogs _avirastMigrationLogs;

        public AvirastMigrationService(IInstallationEngine installEngine,
            IUninstallationEngine uninstallationEngine,
            IWindowsSecurityCenter windowsSecurityCenter,
            Engine.Tracking.IEventTracker eventTracker,
            IAvirastMigrationCleanup avirastMigrationCleanup,
            IOperationContext operationContext,
            IAvirastMigrationPackagesProvider avirastMigrationPackagesProvider,
            IAvirastMigrationStatus migrationStatus,
            ITaskRunner taskRunner,
            IAvirastDetector avirastDetector,
            IAvirastMigrationLogs avirastMigrationLogs)
            : base(operationContext, taskRunner, eventTracker, BootstrapperAction.AvirastMigration, OperationType.AvirastMigration)
        {
            _uninstallationEngine = uninstallationEngine;
            _windowsSecurityCenter = windowsSecurityCenter;
            _avirastMigrationCleanup = avirastMigrationCleanup;
            _installEngine = installEngine;
            _avirastMigrationPackagesProvider = avirastMigrationPackagesProvider;
            _migrationStatus = migrationStatus;
            _avirastDetector = avirastDetector;
            _avirastMigrationLogs = avirastMigrationLogs;
        }

        /// <summary>
        /// Sets the running flag and sends the start event before any engine work, then chooses the
        /// starting path from the detection result.
        /// </summary>
        protected override void Start()
        {
            _migrationStatus.IsRunning = true;
            TrackMigrationStart();
            if (_avirastDetector.IsInstalled())
            {
                PerformHealthCheckForInstalledProduct();
            }
            else
            {
                InstallAvirast();
            }
        }

        /// <summary>
        /// A failed health check on an existing installation does not end the migration: both the
        /// exception path and a non-success result fall back to a full InstallAvirast.
        /// </summary>
        private void PerformHealthCheckForInstalledProduct()
        {
            // The handler is attached before Deploy so that it is in place whenever the engine
            // raises Finished.
            _installEngine.Finished += OndHealthCheckForInstalledProductFinished;
            try
            {
                _installEngine.Deploy(_avirastMigrationPackagesProvider.GetHealthCheckTool());
            }
            catch (Exception e)
            {
                // Detached before falling back, so that when InstallAvirast attaches its own
                // Finished handler this one is not called as well.
                _installEngine.Finished -= OndHealthCheckForInstalledProductFinished;
                _logger.Error(e, "Health check for installed product failed.");

                InstallAvirast();
            }
        }

        private void OndHealthCheckForInstalledProductFinished(object sender, EngineOperationFinishedEventArgs args)
        {
            // Detached first because the same engine is reused by the next step, which would
            // otherwise call this handler again.
            _installEngine.Finished -= OndHealthCheckForInstalledProductFinished;

            if (args.EngineOperationResult != EngineOperationResult.Success)
            {
                _logger.Error($"Health check for installed product failed: {args.EngineOperationResult}");
                InstallAvirast();
                return;
            }

            PerformSettingsMigration();
        }

        /// <summary>
        /// Installs the product and also forwards engine progress as the first quarter of the
        /// overall bar. A synchronous exception ends the migration with InstallationFailed.
        /// </summary>
        private void InstallAvirast()
        {
            _installEngine.Finished += OnAvirastInstallationFinished;
            _installEngine.OverallProgressChanged += OnAvirastInstallationProgressChanged;
            try
            {                
                _installEngine.Deploy(_avirastMigrationPackagesProvider.GetPackagesToInstallAvirast());
            }
            catch (Exception e)
            {
                _installEngine.Finished -= OnAvirastInstallationFinished;
                _installEngine.OverallProgressChanged -= OnAvirastInstallationProgressChanged;
                _logger.Error(e, "Installation of Avirast failed");
                Finalize(new EngineOperationFinishedEventArgs(EngineOperationResult.InstallationFailed, false));
            }
        }

        private void OnAvirastInstallationProgressChanged(object sender, OverallProgressChangedEventArgs e)
        {
            InvokeProgressChanged(e, MigrationStep.AvirastInstallation);
        }

        private void OnAvirastInstallationFinished(object sender, EngineOperationFinishedEventArgs args)
        {
            _installEngine.Finished -= OnAvirastInstallationFinished;
            _installEngine.OverallProgressChanged -= OnAvirastInstallationProgressChanged;

            if (args.EngineOperationResult != EngineOperationResult.Success)
            {
                _logger.Debug($"Avirast installation was not successful: {args.EngineOperationResult}");
                Finalize(args);
                return;
            }

            // A restart request ends the migration here even on success, so the health check,
            // migration tools and uninstall steps are not run in this pass.
            if (args.RestartRequired)
            {
                _logger.Debug("Avirast installation requires a restart.");
                Finalize(args);
                return;
            }

            PerformPostInstallHealthCheck();
        }

        /// <summary>
        /// Unlike the health check for an existing installation, a failure here ends the migration,
        /// reported as HealthCheckFailed when Deploy throws.
        /// </summary>
        private void PerformPostInstallHealthCheck()
        {
            _installEngine.Finished += OnPostInstallHealthCheckFinished;
            try
            {
                _installEngine.Deploy(_avirastMigrationPackagesProvider.GetHealthCheckTool());
            }
            catch (Exception e)
            {
                _installEngine.Finished -= OnPostInstallHealthCheckFinished;
                _logger.Error(e, "Health check failed.");

                Finalize(new EngineOperationFinishedEventArgs(EngineOperationResult.HealthCheckFailed, false));
            }
        }

        private void OnPostInstallHealthCheckFinished(object sender, EngineOperationFinishedEventArgs args)
        {
            _installEngine.Finished -= OnPostInstallHealthCheckFinished;

            if (args.EngineOperationResult != EngineOperationResult.Success)
            {
                _logger.Error($"Health check post installation failed: {args.EngineOperationResult}");

                Finalize(args);
                return;
            }

            PerformSettingsMigration();
        }

        /// <summary>
        /// Deploys the settings migration tools, and their progress fills the second quarter of the
        /// bar. Both the already-installed path and the fresh-install path arrive here.
        /// </summary>
        private void PerformSettingsMigration()
        {
            _installEngine.Finished += OnMigrationToolsFinished;
            _installEngine.OverallProgressChanged += OnMigrationToolsProgressChanged;
            try
            {
                _installEngine.Deploy(_avirastMigrationPackagesProvider.GetMigrationTools());
            }
            catch (Exception e)
            {
                _installEngine.Finished -= OnMigrationToolsFinished;
                _installEngine.OverallProgressChanged -= OnMigrationToolsProgressChanged;
                _logger.Error(e, "Migration tools failed");
                Finalize(new EngineOperationFinishedEventArgs(EngineOperationResult.InstallationFailed, false));
            }
        }
        

        private void OnMigrationToolsProgressChanged(object sender, OverallProgressChangedEventArgs e)
        {
            InvokeProgressChanged(e, MigrationStep.MigrationTools);
        }

        /// <summary>
        /// The tools' result is not inspected, so the chain always continues to the SDK uninstall.
        /// Tool failures show up only through the logs read in TrackMigrationToolErrors.
        /// </summary>
        private void OnMigrationToolsFinished(object sender, EngineOperationFinishedEventArgs args)
        {
            _installEngine.Finished -= OnMigrationToolsFinished;
            _installEngine.OverallProgressChanged -= OnMigrationToolsProgressChanged;

            UninstallProtectionSdk();
        }

        /// <summary>
        /// Uses the separate uninstall engine, so its handlers are attached to and detached from
        /// that engine rather than the install engine.
        /// </summary>
        private void UninstallProtectionSdk()
        {
            _uninstallationEngine.Finished += OnProtectionSdkUninstallationEngineFinished;
            _uninstallationEngine.OverallProgressChanged += OnProtectionSdkUninstallEngineProgressChanged;
            try
            {
                _uninstallationEngine.Uninstall(_avirastMigrationPackagesProvider.GetProtectionSdkPackage());
            }
            catch (Exception e)
            {
                _uninstallationEngine.Finished -= OnProtectionSdkUninstallationEngineFinished;
                _uninstallationEngine.OverallProgressChanged -= OnProtectionSdkUninstallEngineProgressChanged;
                _logger.Error(e, "Endpoint Protection SDK Uninstallation failed.");
                Finalize(new EngineOperationFinishedEventArgs(EngineOperationResult.UninstallationFailed, false));
            }
        }

        private void OnProtectionSdkUninstallEngineProgressChanged(object sender, OverallProgressChangedEventArgs e)
        {
            InvokeProgressChanged(e, MigrationStep.EndpointProtectionUninstallation);
        }

        private void OnProtectionSdkUninstallationEngineFinished(object sender, EngineOperationFinishedEventArgs args)
        {
            _uninstallationEngine.Finished -= OnProtectionSdkUninstallationEngineFinished;
            _uninstallationEngine.OverallProgressChanged -= OnProtectionSdkUninstallEngineProgressChanged;

            // A non-success result stops the chain, so enabling features and removing the legacy
            // packages are skipped.
            if (args.EngineOperationResult != EngineOperationResult.Success)
            {
                _logger.Debug($"Endpoint Protection SDK uninstallation was not successful: {args.EngineOperationResult}");
                Finalize(args);
                return;
            }

            EnableFeatures();
        }

        /// <summary>
        /// The enable-features tool reports no progress, so the bar stays at the end of the SDK
        /// step until the legacy uninstall begins.
        /// </summary>
        private void EnableFeatures()
        {
            _installEngine.Finished += OnEnableFeaturesToolFinished;
            try
            {
                _installEngine.Deploy(_avirastMigrationPackagesProvider.GetEnableFeaturesTool());
            }
            catch (Exception e)
            {
                _installEngine.Finished -= OnEnableFeaturesToolFinished;
                _logger.Error(e, "Enable features failed.");

                Finalize(new EngineOperationFinishedEventArgs(EngineOperationResult.UninstallationFailed, false));
            }
        }

        private void OnEnableFeaturesToolFinished(object sender, EngineOperationFinishedEventArgs args)
        {
            _installEngine.Finished -= OnEnableFeaturesToolFinished;

            // A failure here is only logged, and the legacy uninstall still runs.
            if (args.EngineOperationResult != EngineOperationResult.Success)
            {
                _logger.Debug($"Features could not be enabled: {args.EngineOperationResult }");
            }

            UninstallLegacyDalrotiaPackages();
        }

        /// <summary>
        /// Last engine step, and its Finished handler is where a successful chain calls Finalize.
        /// </summary>
        private void UninstallLegacyDalrotiaPackages()
        {
            _uninstallationEngine.Finished += OnUninstallationEngineFinished;
            _uninstallationEngine.OverallProgressChanged += OnUninstallEngineProgressChanged;
            try
            {
                _uninstallationEngine.Uninstall(_avirastMigrationPackagesProvider.GetInstalledLegacyDalrotiaPackages());
            }
            catch (Exception e)
            {
                _uninstallationEngine.Finished -= OnUninstallationEngineFinished;
                _uninstallationEngine.OverallProgressChanged -= OnUninstallEngineProgressChanged;
                _logger.Error(e, "Dalrotia Legacy products uninstallation failed.");
                Finalize(new EngineOperationFinishedEventArgs(EngineOperationResult.UninstallationFailed, false));
            }
        }

        /// <summary>
        /// InvokeProgressChanged uses the highest value here as the number of slices and value
        /// minus one as the slice index. Values must therefore stay contiguous from 1: with 4 as
        /// the maximum, each step gets 25 percent.
        /// </summary>
        public enum MigrationStep
        {
            AvirastInstallation = 1,
            MigrationTools = 2,
            EndpointProtectionUninstallation = 3,
            SpotlightUninstallation = 4,
        }

        /// <summary>
        /// Runs from Finalize, so the logged errors of these four tools are reported on every
        /// ending path, whichever step failed.
        /// </summary>
        private void TrackMigrationToolErrors()
        {
            TrackToolErrors(_avirastMigrationLogs.GetErrorsFor(Core.Configuration.Migration.MigrationComponent.SettingsMigrationTool));
            TrackToolErrors(_avirastMigrationLogs.GetErrorsFor(Core.Configuration.Migration.MigrationComponent.QuarantineMigrationTool));
            TrackToolErrors(_avirastMigrationLogs.GetErrorsFor(Core.Configuration.Migration.MigrationComponent.ProduceStatisticsTool));
            TrackToolErrors(_avirastMigrationLogs.GetErrorsFor(Core.Configuration.Migration.MigrationComponent.HealthCheckTool));
        }

        /// <summary>
        /// Sends one tracking event per logged error. A null result or null error list sends
        /// nothing. An exception while building or sending one event is swallowed, so the remaining
        /// errors are still sent and Finalize is not interrupted.
        /// </summary>
        private void TrackToolErrors(Core.Configuration.Migration.MigrationToolErrorResult result)
        {
            if (result?.Errors == null)
            {
                return;
            }

            foreach (var error in result.Errors)
            {
                try
                {
                    var dic = new Dictionary<string, object>
                    {
                        {"Tool",  result.Component.ToString()},
                        {"Version", result.Version},
                        {"Context", error.Context},
                        {"Source", error.Source},
                        {"Error", error.Error},
                    };
                    EventTracker.MigrationToolError(dic);
                }
                catch
                {
                }
            }
        }

        private void OnUninstallEngineProgressChanged(object sender, OverallProgressChangedEventArgs e)
        {
            InvokeProgressChanged(e, MigrationStep.SpotlightUninstallation);
        }

        private void OnUninstallationEngineFinished(object sender, EngineOperationFinishedEventArgs args)
        {
            _uninstallationEngine.Finished -= OnUninstallationEngineFinished;
            _uninstallationEngine.OverallProgressChanged -= OnUninstallEngineProgressChanged;

            // The cleanup fallback is removed only when the legacy uninstall succeeded. The
            // security-center snapshot is tracked in both cases.
            if (args.EngineOperationResult == EngineOperationResult.Success)
            {
                _avirastMigrationCleanup.RemoveCleanupFallback();
            }            

            EventTracker.WscAntivirusProviders(GetWscStatusTrackingDictionary());
            Finalize(args);
        }

        /// <summary>
        /// Order matters: errors and the end event are tracked before Finished is raised, and the
        /// running flag is cleared only after OnFinishedChanged returns.
        /// </summary>
        private void Finalize(EngineOperationFinishedEventArgs args)
        {
            TrackMigrationToolErrors();
            TrackMigrationEnd(args);
            OnFinishedChanged(args);
            _migrationStatus.IsRunning = false;
        }

        /// <summary>
        /// Builds a snapshot of the antivirus products that Windows Security Center reports. With
        /// none, the dictionary is empty. With no enabled product, "Active Provider" is still
        /// added, with a null value. Each product is then keyed by its display name. A duplicate
        /// key makes Add throw, and the catch adds "Get Providers Error" while keeping the entries
        /// already added.
        /// </summary>
        private Dictionary<string, object> GetWscStatusTrackingDictionary()
        {
            var propertiesDictionary = new Dictionary<string, object>();
            try
            {
                var virusChecks = _windowsSecurityCenter.GetAvProducts();
                if (virusChecks.Length == 0)
                {
                    return propertiesDictionary;
                }

                // Only the first enabled product is described as the active provider, even if
                // several are enabled.
                var enabledVirusCheck = virusChecks.FirstOrDefault(info => info.ProductState.ProductState == WscSecurityProductState.Enabled);
                propertiesDictionary.Add("Active Provider", enabledVirusCheck?.DisplayName);
                if (enabledVirusCheck != null)
                {
                    propertiesDictionary.Add("Active Provider Status", enabledVirusCheck.ProductState.ProductState);
                    propertiesDictionary.Add("Active Provider Virus Signature State", enabledVirusCheck.ProductState.SignaturesState);
                }
                virusChecks.ForEach(info => propertiesDictionary.Add(info.DisplayName, info.ProductState.ProductState));
            }
            catch (Exception e)
            {
                propertiesDictionary.Add("Get Providers Error", e.ToString());
            }
            return propertiesDictionary;
        }
        
        private void TrackMigrationStart()
        {
            _logger.Info("Avirast migration started");
            EventTracker.AvirastMigrationStart();
        }

        private void TrackMigrationEnd(EngineOperationFinishedEventArgs args)
        {
            _logger.Info("Avirast migration ended");
            EventTracker.AvirastMigrationEnd(args);
        }

        /// <summary>
        /// Maps one step's progress into the overall 0 to 100 bar. With maxSteps 4, MigrationTools
        /// (2) and engine progress 50 give start 25 and progress 12.5, so 37 is reported after
        /// truncation to int.
        /// </summary>
        private void InvokeProgressChanged(OverallProgressChangedEventArgs args, MigrationStep step)
        {
            // Takes the largest enum value rather than the count of values, so gaps in the
            // numbering would change the slice width.
            var maxSteps = Enum.GetValues(typeof(MigrationStep)).Cast<int>().Max();

            var start = (((int)step - 1) * 100.0) / maxSteps;

            double progress = args.Progress * (1.0 / maxSteps);

            OnProgressChanged(new OverallProgressChangedEventArgs((int)(start + progress)));
        }
    }
}
