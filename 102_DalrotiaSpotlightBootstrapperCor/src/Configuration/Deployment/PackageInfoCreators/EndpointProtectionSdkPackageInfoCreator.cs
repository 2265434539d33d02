/*
 * Builds the deployment description of the Endpoint Protection SDK package and supplies the
 * callbacks the engine runs around its installer and uninstaller. Create records whether the
 * current repair targets only this package, and PostInstallAction later reads that flag, so Create
 * has to run before those callbacks fire. The download address is assembled from the OS
 * architecture, the package domain and code-signing support. After a successful uninstall the
 * callbacks clear EPP registry values, clean up a running Avirast migration, and wait for the
 * SDK's registry keys to disappear without changing the reported outcome.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Engine;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageDetectors;
using Dalrotia.Spotlight.Bootstrapper.Engine.WindowsRegistry;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper.MigrationCleanup;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.Avirast;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageInfoCreators
{
    /// <summary>
    /// Exported under both interfaces so it can be resolved as a general package creator or
    /// specifically as the protection SDK creator; RequiredDalrotiaCertificates comes from the
    /// DalrotiaPackageInfoCreator base.
    /// </summary>
    [ExportEx(typeof(IPackageInfoCreator))]
    [ExportEx(typeof(IProtectionSdkPackageInfoCreator))]
    public class EndpointProtectionSdkPackageInfoCreator : DalrotiaPackageInfoCreator, IProtectionSdkPackageInfoCreator, IPackageInfoCreator
    {
        /// <summary>
        /// Key read for the SDK version in uninstall tracking data and cleared of configuration
        /// markers after a successful uninstall.
        /// </summary>
        private const string AntivirusLocalMachineRegKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Dalrotia\\Security\\Antivirus";
        /// <summary>
        /// Uninstall argument for every operation except module downloads and patches, which pass
        /// an empty string instead.
        /// </summary>
        private const string RepairFlowUninstallArgument = " repair";

        private readonly ILogger _logger = LoggerFactory.GetLogger<EndpointProtectionSdkPackageInfoCreator>();
        
        private readonly IEnvironment _environment;
        private readonly IEndpointProtectionSdkConfigFile _configFile;
        private readonly IRegistry _registry;
        private readonly ISpotlightService _spotlightService;
        private readonly ISingleRepairPackage _singleRepairPackage;
        private readonly IEndpointProtectionInstallArguments _installArguments;
        private readonly IAzureCodeSigning _azureCodeSigning;
        private readonly IOperationContext _operationContext;
        private readonly IAvirastMigrationCleanup _avirastMigrationCleanup;
        private readonly IAvirastMigrationStatus _avirastMigrationStatus;
        private readonly IEndpointProtectionService _endpointProtectionService;
        private readonly IDownloadSourceProvider _downloadSourceProvider;
        private readonly IProtectionSdkUninstallMonitor _protectionSdkUninstallMonitor;
        /// <summary>
        /// Set on each Create call and read by PostInstallAction at callback time, so a later
        /// Create changes how callbacks from an earlier description behave.
        /// </summary>
        private bool _isEpSdkSinglePackageRepair;

        public EndpointProtectionSdkPackageInfoCreator(IEnvironment environment,
            IEndpointProtectionSdkConfigFile configFile, 
            IRegistry registry, 
            ISpotlightService spotlightService, 
            ISingleRepairPackage singleRepairPackage,
            IEndpointProtectionInstallArguments installArguments,
            IAzureCodeSigning azureCodeSigning,
            IOperationContext operationContext,
            IAvirastMigrationCleanup avirastMigrationCleanup,
            IAvirastMigrationStatus avirastMigrationStatus,
            IEndpointProtectionService endpointProtectionService,
            IDownloadSourceProvider downloadSourceProvider,
            IProtectionSdkUninstallMonitor protectionSdkUninstallMonitor)
        {
            _environment = environment;
            _configFile = configFile;
            _registry = registry;
            _spotlightService = spotlightService;
            _singleRepairPackage = singleRepairPackage;
            _installArguments = installArguments;
            _azureCodeSigning = azureCodeSigning;
            _operationContext = operationContext;
            _avirastMigrationCleanup = avirastMigrationCleanup;
            _avirastMigrationStatus = avirastMigrationStatus;
            _endpointProtectionService = endpointProtectionService;
            _downloadSourceProvider = downloadSourceProvider;
            _protectionSdkUninstallMonitor = protectionSdkUninstallMonitor;
        }

        /// <summary>
        /// Has a side effect: it refreshes _isEpSdkSinglePackageRepair before building the
        /// description, so the flag reflects the most recent call.
        /// </summary>
        public PackageInfo Create(BackendEnvironment environment, RunMode runMode)
        {
            // Example: a repair requested for "protectionsdk" sets the flag, giving
            // RepairType.Full and letting PostInstallAction stop Spotlight; any other id gives
            // RepairType.Available.
            _isEpSdkSinglePackageRepair = _singleRepairPackage.PackageId == "protectionsdk";
            
            // The installer runs as NSIS with a 10-minute timeout and writes logs matching the
            // wildcard in the temp folder; the uninstall arguments are read from the operation
            // context at this moment, so the choice between empty and repair argument is fixed
            // when the description is built.
            return new ApplicationPackageInfo
            {
                PackageId = "protectionsdk",
                DetectionInfo = EndpointProtectionSdkDetector.DetectionInfo,
                WhenInstalled = DeployAction.Skip,
                RepairType = _isEpSdkSinglePackageRepair ? RepairType.Full : RepairType.Available,
                DownloadInfo = GetDownloadInfo(environment),
                InstallInfo = new InstallInfo
                {
                    Arguments = _installArguments.For(environment),
                    AverageDuration = TimeSpan.FromMinutes(2.2),
                    ExitCodes = new ExitCodeDescriptionDictionary
                    {
                        new ExitCodeDescription(8, OperationOutcome.Meh)
                        {
                            // Install exit codes 8 and 3017 map to Meh and 3010 to Success, each
                            // logged verbosely.
                            Verbose = true
                        },
                        new ExitCodeDescription(3010, OperationOutcome.Success)
                        {
                            Verbose = true
                        },
                        new ExitCodeDescription(3017, OperationOutcome.Meh)
                        {
                            Verbose = true
                        }
                    },
                    InstallerType = InstallerType.Nsis,
                    RequiredCertificates = RequiredDalrotiaCertificates,
                    LogFileLocation = new LogFileLocation(Path.GetTempPath(),
                        "dalrotia_endpoint_protection_sdk_setup_*.log"),
                    PreInstallAction = PreInstallAction,
                    PostInstallAction = PostInstallAction,
                    Timeout = TimeSpan.FromMinutes(10)
                },
                UninstallInfo = new UninstallInfo
                {
                    AverageDuration = TimeSpan.FromMinutes(1),
                    Arguments = _operationContext.OperationType == OperationType.ModuleDownload || _operationContext.OperationType == OperationType.ModulePatch ? string.Empty : RepairFlowUninstallArgument,
                    ExitCodes = new ExitCodeDescriptionDictionary
                    {
                        new ExitCodeDescription(8, OperationOutcome.Meh)
                        {
                            // The uninstall mapping is wider: 8 is Meh, 3010 Success, 258 and 1460
                            // Ok, 1223 and 15608 Fail; only Success triggers the post-uninstall
                            // cleanup and only Meh adds tracking properties.
                            Verbose = true
                        }, 
                        new ExitCodeDescription(3010, OperationOutcome.Success)
                        {
                            Verbose = true
                        },
                        new ExitCodeDescription(258, OperationOutcome.Ok),
                        new ExitCodeDescription(1460, OperationOutcome.Ok),
                        new ExitCodeDescription(1223, OperationOutcome.Fail),
                        new ExitCodeDescription(15608, OperationOutcome.Fail)
                    },
                    PostUninstallAction = PostUninstallAction,
                    UninstallTrackingProperties = UninstallTrackingProperties
                },
                IsSystemComponent = true
            };
        }

        /// <summary>
        /// Adds diagnostics only for a Meh uninstall: the EPP service status and the SDK version
        /// read from the registry with an empty-string default; every other outcome yields no
        /// properties.
        /// </summary>
        private IEnumerable<TrackingProperty> UninstallTrackingProperties(OperationResult arg)
        {
            if (arg.Outcome == OperationOutcome.Meh)
            {
                return new List<TrackingProperty>
                {
                    new TrackingProperty("epp_service_status", _endpointProtectionService.GetStatus().ToString()),
                    new TrackingProperty("epp_sdk_version", _registry.Read(AntivirusLocalMachineRegKey, "EppSdkVersion", string.Empty))
                };
            }
            return Enumerable.Empty<TrackingProperty>();
        }

        /// <summary>
        /// Runs before the installer so the SDK configuration file exists when setup starts.
        /// </summary>
        private void PreInstallAction()
        {
            _configFile.Generate();
        }

        private IEnumerable<TrackingProperty> PostInstallAction(OperationResult operationResult)
        {
            // In the individual repair flow, after installing the package, ensure Spotlight is not running.
            if (_isEpSdkSinglePackageRepair && operationResult.Outcome == OperationOutcome.Success)
            {
                _spotlightService.TryStop();
            }
            return Enumerable.Empty<TrackingProperty>();
        }

        /// <summary>
        /// Fail, Meh and Ok results pass through untouched; only Success clears the EPP registry
        /// markers, runs Avirast cleanup when that migration is in progress, and then waits for
        /// registry cleanup.
        /// </summary>
        private OperationResult PostUninstallAction(OperationResult operationResult)
        {
            if (operationResult.Outcome == OperationOutcome.Success)
            {
                _logger.Debug("Performing post uninstall actions");
                ResetEppConfigurationStatus();
                if (_avirastMigrationStatus.IsRunning)
                {
                    // Both migration cleanup steps run only while the Avirast migration reports
                    // itself as running, after the EPP markers have already been deleted.
                    _avirastMigrationCleanup.CreateCleanupFallback();
                    _avirastMigrationCleanup.RemoveProductHints();
                }
                return WaitForRegistryCleanup(operationResult);
            }
            return operationResult;
        }

        /// <summary>
        /// Returns the original result on completion, on timeout and on exception alike, so the
        /// wait affects only logging and timing, never the outcome.
        /// </summary>
        private OperationResult WaitForRegistryCleanup(OperationResult originalResult)
        {
            try
            {
                _logger.Info("Waiting for Endpoint Protection SDK registry key cleanup...");
                
                if (_protectionSdkUninstallMonitor.WaitForUninstallCompletion())
                {
                    _logger.Info("Endpoint Protection SDK registry key cleanup completed successfully");
                    return originalResult;
                }
                
                _logger.Warn("Timeout waiting for Endpoint Protection SDK registry key cleanup - uninstaller succeeded but registry keys may still be present");
                return originalResult;
            }
            catch (Exception ex)
            {
                // Exceptions from the monitor are logged and swallowed rather than turning a
                // successful uninstall into a failure.
                _logger.Error(ex, "Error occurred while waiting for Endpoint Protection SDK registry cleanup");
                return originalResult;
            }
        }

        private DownloadInfo GetDownloadInfo(BackendEnvironment environment)
        {
            // ARM64 is checked first so it wins even if the 64-bit check would also be true; only
            // a non-64-bit OS gets x86.
            var architecture = _environment.IsArm64OperatingSystem ? "arm64" : _environment.Is64BitOperatingSystem ? "x64" : "x86";
            var packageDomain = DalrotiaHostedPackageSettings.GetPackageDomain(environment, _downloadSourceProvider.GetDownloadSource());
            // Selects the signing folder: "installer" when Azure code signing is supported,
            // "noacs" otherwise.
            var signVariant = _azureCodeSigning.IsSupported() ? "installer" : "noacs";
            // Example: an x64 OS with code-signing support gets
            // download/endpoint-protection-sdk/installer/endpoint-protection-installer-x64.exe on
            // the package domain.
            return new DownloadInfo(new Uri($"https://{packageDomain}/download/endpoint-protection-sdk/{signVariant}/endpoint-protection-installer-{architecture}.exe"), 235244088, null);
        }

        /// <summary>
        /// Deletes three configuration markers under the antivirus key so they do not remain once
        /// the SDK has been uninstalled successfully.
        /// </summary>
        private void ResetEppConfigurationStatus()
        {
            _registry.Delete(AntivirusLocalMachineRegKey, "NetProtectionConfigured");
            _registry.Delete(AntivirusLocalMachineRegKey, "UsbNotifierDefaultStateConfigured");
            _registry.Delete(AntivirusLocalMachineRegKey, "NetProtectionPagesHash");
        }
    }
}
