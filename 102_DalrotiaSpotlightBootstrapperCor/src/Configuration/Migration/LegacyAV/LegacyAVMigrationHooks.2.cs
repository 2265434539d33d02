/*
 * Runs a migration away from a legacy antivirus install. It applies only when the legacy product
 * is detected, the machine is in a given experiment group, extracted legacy settings exist in the
 * registry and SHA-2 is available. Before migration starts, it installs the protection SDK package
 * if that is absent, blocking on a reset event until the installation engine raises Finished, and
 * throws if that deployment failed. After migration, it starts the service named by
 * ProductDefinitions.ServiceName if it is stopped or stopping.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Legacy;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageDetectors;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;
using Dalrotia.Spotlight.Bootstrapper.Engine.WindowsRegistry;
using DryIocAttributes;
using Dalrotia.Spotlight.Bootstrapper.Logging;


namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.LegacyAV
{
    [ExportEx(typeof(IMigrationHooks))]
    public class LegacyAVMigrationHooks : IMigrationHooks, IDisposable
    {
        private const string LegacyAVMigrationExperimentId = "spotlightep2";
        private const string LegacyAVMigrationExperimentGroupRelease = "release";
        private const string LegacyAVMigrationExperimentGroupIhp = "producttest";
        private const string MigrationRegKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Dalrotia\Security\Migration";
        private const string LegacyAVSettingsValueName = "ExtractedSettings";


        public LegacyAVMigrationHooks(ILegacyAVDetector legacyAVDetector,
            IProtectionSdkDetector protectionSdkDetector,
            IExperimentProvider experimentProvider,
            IRegistry registry,
            IInstallationEngine installationEngine,
            IDeploymentInfoCreator deploymentInfoCreator,
            IWindowsServiceUtils serviceUtils,
            ISha2AvailabilityProvider sha2AvailabilityProvider)
        {
            _legacyAVDetector = legacyAVDetector;
            _protectionSdkDetector = protectionSdkDetector;
            _experimentProvider = experimentProvider;
            _registry = registry;
            _installationEngine = installationEngine;
            _deploymentInfoCreator = deploymentInfoCreator;
            _serviceUtils = serviceUtils;
            _sha2AvailibilityProvider = sha2AvailabilityProvider;
        }

        public void Dispose()
        {
            // Releases the handle of the event that DeployProtectionSdk waits on, so the instance
            // must not deploy after this.
            _deployFinishedEvent.Close();
        }

        /// <summary>
        /// All four checks must pass. Because &amp;&amp; short-circuits, the experiment lookup,
        /// registry read and SHA-2 check run only when the legacy product is detected.
        /// </summary>
        public bool CanExecute()
        {
            return _legacyAVDetector.IsInstalled()
                   && IsPartOfLegacyAVMigrationExperiment()
                   && AreLegacyAVSettingsCollected()
                   && _sha2AvailibilityProvider.IsAvailable();
        }

        public void OnCompleted()
        {
            StartSpotlightService();
        }

        /// <summary>
        /// When the SDK is not yet detected, DeployProtectionSdk blocks and may throw, and that
        /// exception leaves OnStarting.
        /// </summary>
        public void OnStarting()
        {
            if (!_protectionSdkDetector.IsInstalled())
            {
               DeployProtectionSdk();
            }
        }

        /// <summary>
        /// Unsubscribes first so later engine operations do not re-enter this handler. It records
        /// success in _protectionSdkDeployed and sets the event last, so the waiting thread finds
        /// the flag already written.
        /// </summary>
        private void OnDeployFinished(object sender, EngineOperationFinishedEventArgs e)
        {
            _installationEngine.Finished -= OnDeployFinished;
            if (e.EngineOperationResult == EngineOperationResult.Success)
            {
                _protectionSdkDeployed = true;
                _logger.Info($"Endpoint Protection SDK deployed successfully. Restart required : {e.RestartRequired}");
            }
            else
            {
                _logger.Error($"Endpoint Protection SDK deployment failed. Result : {e.EngineOperationResult}");
            }
            _deployFinishedEvent.Set();
        }

        /// <summary>
        /// Clears the flag, subscribes before calling Deploy so a Finished event raised early is
        /// not missed, then waits with no timeout. If Finished is never raised, this call does not
        /// return.
        /// </summary>
        private void DeployProtectionSdk()
        {
            _protectionSdkDeployed = false;
            
            _installationEngine.Finished += OnDeployFinished;

            _installationEngine.Deploy(
                GetProtectionSdkDeploymentInfo(),
                OperationType.Install);

            _deployFinishedEvent.WaitOne();

            // Any engine result other than Success arrives here as a false flag and becomes an
            // exception.
            if (!_protectionSdkDeployed)
            {
                throw new Exception("Endpoint Protection SDK deployment failed.");
            }
        }

        private DeploymentInfo GetProtectionSdkDeploymentInfo()
        {
            // Asks for deployment info for the "protectionsdk" id alone. An empty package list
            // gives null and skips the change, while a first package that is not an
            // ApplicationPackageInfo makes the cast throw.
            var deploymentInfo = _deploymentInfoCreator.CreateForPackageIds(new []{"protectionsdk"});
            var package = (ApplicationPackageInfo) deploymentInfo.PackageInfos.FirstOrDefault();
            if (package?.InstallInfo != null)
                package.InstallInfo.PostInstallAction = (_) => {}; // skip restart for EPS SDK

            return deploymentInfo;
        }

        private void StartSpotlightService()
        {
            ServiceControllerStatus svcStatus;
            // A failed status read starts nothing. Of the readable states, only Stopped or
            // StopPending lead to Start with the 30-second timeout.
            if (_serviceUtils.TryGetStatus(ProductDefinitions.ServiceName, out svcStatus))
            {
                if (svcStatus.Equals(ServiceControllerStatus.Stopped)
                    || svcStatus.Equals(ServiceControllerStatus.StopPending))
                {
                    _serviceUtils.Start(ProductDefinitions.ServiceName, _serviceOperationTimeout);
                }
            }
        }

        private bool AreLegacyAVSettingsCollected()
        {
            // The empty-string default means a missing value and an empty value both count as not
            // collected.
            return !string.IsNullOrEmpty(_registry.Read(MigrationRegKey, LegacyAVSettingsValueName, string.Empty));
        }

        private bool IsPartOfLegacyAVMigrationExperiment()
        {
            var experiment = _experimentProvider.GetExperiment();
            // Plain == compares ordinally and case-sensitively, so the id must be exactly
            // "spotlightep2" and the group exactly "release" or "producttest".
            return experiment.Id == LegacyAVMigrationExperimentId &&
                   (experiment.Group == LegacyAVMigrationExperimentGroupRelease 
                    || experiment.Group == LegacyAVMigrationExperimentGroupIhp);
        }

        public string PackageId => "antivirus";
        private readonly TimeSpan _serviceOperationTimeout = TimeSpan.FromSeconds(30);
        
        private readonly ILogger<LegacyAVMigrationHooks> _logger = new Logger<LegacyAVMigrationHooks>();
        /// <summary>
        /// Starts unsignaled and is set only by OnDeployFinished.
        /// </summary>
        private readonly ManualResetEvent _deployFinishedEvent = new ManualResetEvent(false);
        private readonly ILegacyAVDetector _legacyAVDetector;
        private readonly IProtectionSdkDetector _protectionSdkDetector;
        private readonly IExperimentProvider _experimentProvider;
        private readonly IRegistry _registry;
        private readonly IInstallationEngine _installationEngine;
        private readonly IDeploymentInfoCreator _deploymentInfoCreator;
        private readonly IWindowsServiceUtils _serviceUtils;
        private readonly ISha2AvailabilityProvider _sha2AvailibilityProvider;
        /// <summary>
        /// Written by OnDeployFinished before the event is set, and read by DeployProtectionSdk
        /// after the wait returns.
        /// </summary>
        private bool _protectionSdkDeployed;
    }
}
