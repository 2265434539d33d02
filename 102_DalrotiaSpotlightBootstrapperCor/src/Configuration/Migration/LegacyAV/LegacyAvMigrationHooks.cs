/*
 * Migration hook for the "antivirus" package that replaces the legacy antivirus with the
 * protectionsdk package. It applies when the legacy antivirus is installed, the
 * AntivirusMigrationToProtectionSdk feature is on and SHA-2 is available. OnStarting records a
 * migration timestamp and then deploys synchronously: it subscribes OnDeployFinished to the
 * engine's Finished event, calls Deploy and blocks on a ManualResetEvent. The handler stores the
 * result in _deploymentResult before setting that event. OnCompleted tries to start the Spotlight
 * service, and Dispose closes the wait handle.
 */
using IPackagesProvider = Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageProviders.IPackagesProvider;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Legacy;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageDetectors;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageProviders;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.LegacyAV
{
    [ExportEx(typeof(IMigrationHooks))]
    public class LegacyAvMigrationHooks : IMigrationHooks, IDisposable
    {
        private readonly ILegacyAVDetector _legacyAvDetector;
        private readonly IEndpointProtectionSdkDetector _endpointProtectionSdkDetector;
        private readonly IInstallationEngine _installationEngine;
        private readonly IPackagesProvider _packagesProvider;
        private readonly ISpotlightService _spotlightService;
        private readonly ISha2AvailabilityProvider _sha2AvailabilityProvider;
        private readonly IFeature _feature;
        private readonly IClock _clock;
        private readonly IDalrotiaSecurityRegistry _dalrotiaSecurityRegistry;

        private readonly ILogger _logger = LoggerFactory.GetLogger<LegacyAvMigrationHooks>();
        private readonly ManualResetEvent _deployFinishedEvent = new ManualResetEvent(false);
        /// <summary>
        /// Carries the result from the Finished handler to the waiting DeployProtectionSdk call; it
        /// is preset to Success before each deployment.
        /// </summary>
        private EngineOperationResult _deploymentResult;

        public string PackageId => "antivirus";

        /// <summary>
        /// Exit code that makes GetRetryArguments return /repairSdk for the retry attempt.
        /// </summary>
        private const int RepairRequiredExitCode = 1638;
        private const string MigrationRegistrySubKey = "Migration";
        private const string MigrationDateRegistryValueName = "AvMigrationTimestamp";
        private const string EndpointProtectionRepairParam = "/repairSdk";

        public LegacyAvMigrationHooks(
            ILegacyAVDetector legacyAvDetector,
            IEndpointProtectionSdkDetector endpointProtectionSdkDetector,
            IInstallationEngine installationEngine,
            IPackagesProvider packagesProvider,
            ISpotlightService spotlightService,
            ISha2AvailabilityProvider sha2AvailabilityProvider,
            IFeature feature,
            IClock clock,
            IDalrotiaSecurityRegistry dalrotiaSecurityRegistry)
        {
            _legacyAvDetector = legacyAvDetector;
            _endpointProtectionSdkDetector = endpointProtectionSdkDetector;
            _installationEngine = installationEngine;
            _packagesProvider = packagesProvider;
            _spotlightService = spotlightService;
            _sha2AvailabilityProvider = sha2AvailabilityProvider;
            _feature = feature;
            _clock = clock;
            _dalrotiaSecurityRegistry = dalrotiaSecurityRegistry;
        }

        public void Dispose()
        {
            _deployFinishedEvent.Close();
        }

        public bool CanExecute()
        {
            // The conditions are evaluated left to right and stop at the first false, so the
            // feature and SHA-2 checks run only when the legacy antivirus is detected.
            return _legacyAvDetector.IsInstalled() &&
                   _feature.IsEnabled("AntivirusMigrationToProtectionSdk", true) &&
                   _sha2AvailabilityProvider.IsAvailable();
        }

        public void OnCompleted()
        {
            _spotlightService.TryStart();
        }

        public EngineOperationResult? OnStarting()
        {
            // An SDK that is already installed skips both the timestamp and the deployment, and
            // null lets the operation continue.
            if (_endpointProtectionSdkDetector.IsInstalled())
            {
                _logger.Debug("Endpoint Protection SDK already installed.");
                return null;
            }

            // The timestamp is written before deploying, and OnDeployFinished deletes it for any
            // non-Success result, including Reboot, so it remains only when the engine reports
            // Success.
            _dalrotiaSecurityRegistry.Write(MigrationRegistrySubKey, MigrationDateRegistryValueName,
                DateUtils.ToString(_clock.UtcNow));

            var opStatus = DeployProtectionSdk();

            // Success maps to null so the caller proceeds; any other result, such as Reboot or
            // SilentReboot, becomes the hook's outcome.
            return opStatus == EngineOperationResult.Success ? null : (EngineOperationResult?)opStatus;
        }

        /// <summary>
        /// Assigned as the package's RetryArguments delegate. For example, an attempt ending with
        /// exit code 1638 yields "/repairSdk" for the retry, and any other exit code yields an
        /// empty string.
        /// </summary>
        private string GetRetryArguments(OperationResult result)
        {
            if (result.ExitCode == RepairRequiredExitCode)
            {
                return EndpointProtectionRepairParam;
            }

            return string.Empty;
        }

        private void OnDeployFinished(object sender, EngineOperationFinishedEventArgs e)
        {
            // Unsubscribes first so that this handler reacts to only one Finished event per
            // deployment.
            _installationEngine.Finished -= OnDeployFinished;

            _deploymentResult = e.EngineOperationResult;

            if (e.EngineOperationResult == EngineOperationResult.Success)
            {
                _logger.Info($"Endpoint Protection SDK deployed successfully. Restart required : {e.RestartRequired}");
            }
            else
            {
                _dalrotiaSecurityRegistry.Delete(MigrationRegistrySubKey, MigrationDateRegistryValueName);

                _logger.Error($"Endpoint Protection SDK deployment failed. Result : {e.EngineOperationResult}");
            }

            // Set last, after the result is stored and any registry cleanup is done, so the
            // waiting thread reads the final _deploymentResult.
            _deployFinishedEvent.Set();
        }

        private EngineOperationResult DeployProtectionSdk()
        {
            _deploymentResult = EngineOperationResult.Success;

            _installationEngine.Finished += OnDeployFinished;

            var packages = GetProtectionSdkDeploymentInfo();

            _installationEngine.Deploy(packages);

            // Waits without a timeout until OnDeployFinished signals the event.
            _deployFinishedEvent.WaitOne();

            // A Reboot result becomes SilentReboot when the first package's install Arguments
            // contain "/repairSdk". For example, Reboot with Arguments "/quiet /repairSdk" gives
            // SilentReboot, while Reboot with Arguments "/quiet" stays Reboot.
            if (_deploymentResult == EngineOperationResult.Reboot &&
                GetInstallArguments(packages).Contains(EndpointProtectionRepairParam))
            {
                return EngineOperationResult.SilentReboot;
            }

            return _deploymentResult;
        }

        private ICollection<PackageInfo> GetProtectionSdkDeploymentInfo()
        {
            var packages = _packagesProvider.GetForIds(new[] { "protectionsdk" });

            // Only the first package gets the retry delegate, and only when it is an
            // ApplicationPackageInfo with InstallInfo; in every other case the packages are
            // returned unchanged.
            var firstPackage = packages.FirstOrDefault() as ApplicationPackageInfo;

            if (firstPackage?.InstallInfo != null)
            {
                firstPackage.InstallInfo.RetryArguments = GetRetryArguments;
            }


            return packages;
        }

        private static string GetInstallArguments(ICollection<PackageInfo> packages)
        {
            // Reads the same first package that GetProtectionSdkDeploymentInfo configured; an
            // empty collection, a non-application package or missing InstallInfo gives an empty
            // string.
            var legacyAvPackageInfo = packages.FirstOrDefault() as ApplicationPackageInfo;

            if (legacyAvPackageInfo?.InstallInfo == null)
            {
                return string.Empty;
            }

            return legacyAvPackageInfo.InstallInfo.Arguments;
        }
    }
}
