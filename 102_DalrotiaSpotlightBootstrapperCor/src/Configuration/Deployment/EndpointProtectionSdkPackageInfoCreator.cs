/*
 * Builds the application package for the endpoint protection SDK installer. Create assembles a
 * silent-install command line from local paths, the update server and the config file path. The
 * paths are a license beside the running assembly, a timestamped temp log, the shared data folder,
 * the install directory and two helper executables. A download chosen by OS bitness and backend
 * environment goes with it. The update server depends first on the download source, then on the
 * environment, and a Dev tracking project appends extra arguments. After a successful uninstall, a
 * registry value under the antivirus key is deleted.
 */
using System;
using System.IO;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageDetectors;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using DryIocAttributes;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.WindowsRegistry;
using Dalrotia.Spotlight.Bootstrapper.Logging;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment
{
    [ExportEx(typeof(IPackageInfoCreator))]
    public class EndpointProtectionSdkPackageInfoCreator : DalrotiaPackageInfoCreator, IPackageInfoCreator
    {
        /// <summary>
        /// Created directly rather than injected; only PostUninstallAction writes to it.
        /// </summary>
        private readonly ILogger<EndpointProtectionSdkPackageInfoCreator> _logger = new Logger<EndpointProtectionSdkPackageInfoCreator>();
        /// <summary>
        /// Key holding the NetProtectionConfigured value that PostUninstallAction removes.
        /// </summary>
        private const string AntivirusLocalMachineRegKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Dalrotia\Security\Antivirus";
        private readonly IDownloadSourceProvider _downloadSourceProvider;
        private readonly IEnvironment _environment;
        private readonly IClock _clock;
        private readonly ITrackingOptions _trackingOptions;
        private readonly IEndpointProtectionSdkConfigFile _configFile;
        private readonly IRegistry _registry;

        public EndpointProtectionSdkPackageInfoCreator(
            IDownloadSourceProvider downloadSourceProvider,
            IEnvironment environment,
            IClock clock,
            ITrackingOptions trackingOptions,
            IEndpointProtectionSdkConfigFile configFile,
            IRegistry registry)
        {
            _downloadSourceProvider = downloadSourceProvider;
            _environment = environment;
            _clock = clock;
            _trackingOptions = trackingOptions;
            _configFile = configFile;
            _registry = registry;
        }

        /// <summary>
        /// runMode is unused here, while environment drives both the download domain and the update
        /// server. The clock is read on every call, so calls in different seconds get different log
        /// paths.
        /// </summary>
        public PackageInfo Create(BackendEnvironment environment, RunMode runMode)
        {
            // Paths
            var licensePath = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "EndpointProtectionSDK.lic");
            // The timestamp keeps each run's log separate, e.g.
            // dalrotia_endpoint_protection_sdk_setup_20240131093005.log; the LogFileLocation
            // pattern below must keep matching this name.
            var logPath = Path.Combine(Path.GetTempPath(), $"dalrotia_endpoint_protection_sdk_setup_{_clock.Now:yyyyMMddHHmmss}.log");
            var appDataPath = Path.Combine(_environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dalrotia");
            var caclAppPath = Path.Combine(_environment.ProgramFilesPath, @"Dalrotia\Security\Dalrotia.Spotlight.UI.AdministrativeRightsProvider.exe");
            var uiPath = Path.Combine(_environment.ProgramFilesPath, @"Dalrotia\Security\Dalrotia.Spotlight.UI.Application.exe");
            var wscAppName = "Dalrotia Security";
            // The install directory uses the architecture-dependent Program Files base, while the
            // two executable paths above use ProgramFilesPath, so changing one base does not move
            // the other. Every path is wrapped in double quotes in the argument string.
            var dir = Path.Combine(_environment.OsArchitectureDependentProgramFilesPath, @"Dalrotia");

            // Update server
            var updateServerUrl = GetUpdateServerUrl(environment);

            // Tracking options
            var trackingParam = _trackingOptions.TrackingProject == TrackingProject.Dev
                ? GetDevArguments()
                : string.Empty;

            // Create package info
            var packageInfo = new ApplicationPackageInfo
            {
                PackageId = "protectionsdk",
                DetectionInfo = ProtectionSdkDetector.DetectionInfo,
                WhenInstalled = DeployAction.AlwaysDoNothing,
                RepairType = RepairType.MsiExec,
                DownloadInfo = GetDownloadInfo(environment),
                InstallInfo = new InstallInfo
                {
                    Arguments = "/SP /VERYSILENT /SUPPRESSMSGBOXES /NORESTART "
                    + $"/DIR=\"{dir}\" /AppData=\"{appDataPath}\" /License=\"{licensePath}\" /Log=\"{logPath}\" "
                    + $"/CACApplication=\"{caclAppPath}\" /WscAppName=\"{wscAppName}\" /UpdateServer=\"{updateServerUrl}\" /UiPath=\"{uiPath}\""
                    + $" /Config=\"{_configFile.GetPath()}\" /UpdateAfterInstall=off {trackingParam}",
                    AverageDuration = TimeSpan.FromMinutes(1),
                    ExitCodes = new ExitCodeDescriptionDictionary(new[]
                    {
                        new ExitCodeDescription(8, OperationOutcome.Error, couldRequireReboot: true),
                        new ExitCodeDescription(3010, OperationOutcome.Successful, couldRequireReboot: true),
                        new ExitCodeDescription(3017, OperationOutcome.Error, couldRequireReboot: true),
                    }),
                    InstallerType = InstallerType.Default,
                    RequiredCertificates = RequiredDalrotiaCertificates,
                    LogFileLocation = new LogFileLocation(Path.GetTempPath(), "dalrotia_endpoint_protection_sdk_setup_*.log")
                },
                UninstallInfo = new UninstallInfo
                {
                    AverageDuration = TimeSpan.FromMinutes(1),
                    ExitCodes = new ExitCodeDescriptionDictionary(new[]
                    {
                        new ExitCodeDescription(8, OperationOutcome.Error, couldRequireReboot: true),
                        new ExitCodeDescription(3010, OperationOutcome.Successful, couldRequireReboot: true),
                    }),
                    PostUninstallAction = PostUninstallAction
                },
                IsSystemComponent = true
            };

            // Install treats 3010 as Successful but 8 and 3017 as Error, all possibly needing a
            // reboot. The uninstall entry sets no Arguments and holds a delegate to this
            // instance's PostUninstallAction, so the package info keeps this creator's registry
            // and logger reachable.
            return packageInfo;

        }

        /// <summary>
        /// Passes the result through unchanged. Only a Successful outcome triggers deleting the
        /// NetProtectionConfigured value; any other outcome leaves it in place.
        /// </summary>
        private OperationResult PostUninstallAction(OperationResult operationResult)
        {
            if (operationResult.Outcome == OperationOutcome.Successful)
            {
                _logger.Debug("Performing post uninstall actions");
                _registry.Delete(AntivirusLocalMachineRegKey, "NetProtectionConfigured", RegistryView.Default);
            }
            return operationResult;
        }

        /// <summary>
        /// Appended only for the Dev tracking project; otherwise an empty string takes its place at
        /// the end of the command line.
        /// </summary>
        private static string GetDevArguments()
        {
            return " /UniqueId=\"r@Nd0m73$71D~CI_AUTOMATION_TESTS_\" /InfoTelemetry=\"off\" /LogLevel=\"Debug\"";
        }
        /// <summary>
        /// Bitness comes from the operating system, not the process, so a 32-bit process on a
        /// 64-bit OS still gets the file ending in -x64.exe. The file is always taken from the
        /// latest folder under the package domain that the shared hosted-package settings give for
        /// the environment.
        /// </summary>
        private DownloadInfo GetDownloadInfo(BackendEnvironment environment)
        {
            var architecture = _environment.Is64BitOperatingSystem ? "x64" : "x86";
            var domain = DalrotiaHostedPackageSettings.GetPackageDomain(environment);
            return new DownloadInfo(new Uri($"https://{domain}/download/endpoint-protection-sdk/latest/endpoint-protection-installer-{architecture}.exe"), 85626432);
        }

        /// <summary>
        /// The download source is lower-cased, so "Beta" or "BETA" selects the beta server
        /// regardless of environment. A null source or any other value falls through to the
        /// environment check, where Acc gets its own server and every other environment gets the
        /// default one.
        /// </summary>
        private Uri GetUpdateServerUrl(BackendEnvironment environment)
        {
            var downloadSource = _downloadSourceProvider.GetDownloadSource()?.ToLower();

            if (downloadSource == "beta")
            {
                return new Uri("https://beta.updates.example/download/");
            }
            else
            {
                if (environment == BackendEnvironment.Acc)
                {
                    return new Uri("https://10.120.44.100/download/");
                }
                else
                {
                    return new Uri("https://download.updates.example/download/");
                }
            }
        }
    }
}
