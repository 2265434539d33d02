/*
 * Builds the deployment description for the package with id "antivirus": how to detect it, where
 * to download it, how to run its setup and uninstaller, and how to read their exit codes. Create
 * reads the injected services at call time, so the repair type, download info and log paths
 * reflect the machine and the backend environment at the moment of the call. The certificate list
 * comes from the base class, which keeps it in one static array shared with other creators.
 * Nothing is cached between calls, and each call yields a fresh ApplicationPackageInfo.
 */
using System;
using System.IO;
using System.Reflection;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Download;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Legacy;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageDetectors;
using Dalrotia.Spotlight.Bootstrapper.Core.Properties;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.WindowsRegistry;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageInfoCreators {
    /// <summary>
    /// ExportEx registers the class with the DryIoc container under IPackageInfoCreator, the same
    /// contract every other creator here is exported under, so consumers resolve it among them
    /// rather than by its concrete type.
    /// </summary>
    [ExportEx(typeof(IPackageInfoCreator))]
    public class AntivirusPackageInfoCreator : DalrotiaPackageInfoCreator, IPackageInfoCreator {
        /// <summary>
        /// Constructor-injected collaborators, read only inside Create: download info per backend
        /// environment, environment variables, the current time, and the detector that decides the
        /// repair type.
        /// </summary>
        private readonly IAntivirusDownloadInfoProvider _antivirusDownloadInfoProvider;
        private readonly IEnvironment _environment;
        private readonly IClock _clock;
        private readonly IEndpointProtectionSdkDetector _eppDetector;

        public AntivirusPackageInfoCreator(IAntivirusDownloadInfoProvider antivirusDownloadInfoProvider, IEnvironment environment, IClock clock,
                                           IEndpointProtectionSdkDetector eppDetector) {
            _antivirusDownloadInfoProvider = antivirusDownloadInfoProvider;
            _environment = environment;
            _clock = clock;
            _eppDetector = eppDetector;
        }

        /// <summary>
        /// Ignores runMode, so only environment changes the result, and only through the download
        /// info.
        /// </summary>
        public PackageInfo Create(BackendEnvironment environment, RunMode runMode) {
            // Timestamp to the second keeps separate uninstall runs from sharing a log, e.g.
            // dalrotia_antivirus_uninstall_20240131142501.log; two runs within the same second
            // would reuse one name.
            var uninstallLogfile = Path.Combine(Path.GetTempPath(), $"dalrotia_antivirus_uninstall_{_clock.Now:yyyyMMddHHmmss}.log");

            // RepairType is fixed here: if the endpoint protection detector reports itself
            // installed, a repair reconfigures the product, otherwise it reinstalls. The INF path
            // is taken from the running assembly's directory and is quoted because that directory
            // may contain spaces. The setup log goes under %windir%\Temp, while the uninstall log
            // goes to the user temp path. Install codes 1012, 1042, 1043 and 1044 pair with
            // uninstall codes 12, 42, 43 and 44 and get the same outcomes. The retry policy uses
            // the same injected clock as the log timestamp.
            var applicationPackageInfo = new ApplicationPackageInfo {
                PackageId = "antivirus",
                DetectionInfo = LegacyAVDetector.DetectionInfo,
                WhenInstalled = DeployAction.Skip,
                RepairType = _eppDetector.IsInstalled() ? RepairType.ConfigureAntivirus : RepairType.Reinstall,
                DownloadInfo = _antivirusDownloadInfoProvider.GetDownloadInfo(environment),
                InstallInfo = new InstallInfo() {
                    Arguments = $"/S /INF=\"{Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "AntivirusSetup.Inf")}\" /CONNECTLICENSE",
                    AverageDuration = TimeSpan.FromMinutes(2.7),
                    ExitCodes = new ExitCodeDescriptionDictionary(new[] {
                        new ExitCodeDescription(1000, OperationOutcome.Success, false),
                        new ExitCodeDescription(1012, OperationOutcome.Success),
                        new ExitCodeDescription(1042, OperationOutcome.Success),
                        new ExitCodeDescription(1043, OperationOutcome.Success),
                        new ExitCodeDescription(1044, OperationOutcome.Failed)
                    }),
                    InstallerType = InstallerType.Inno,
                    UnpackedExecutableName = "presetup.exe",
                    RequiredCertificates = RequiredDalrotiaCertificates,
                    LogFileLocation = new LogFileLocation(Path.Combine(_environment.GetEnvironmentVariable("windir"), "Temp"), "dalrotia_antivirus_setup.log")
                },
                UninstallInfo = new UninstallInfo {
                    RetryPolicy = new AwaitRetryPolicy(_clock, 16, TimeSpan.FromSeconds(30), TimeSpan.FromMinutes(20)),
                    Arguments = $"/REMSILENTNOREBOOT /UNSETUPLOG=\"{uninstallLogfile}\"",
                    ArgumentsMode = UninstallInfo.ArgumentsAppendMode.Overwrite,
                    AverageDuration = TimeSpan.FromMinutes(1),
                    ExitCodes = new ExitCodeDescriptionDictionary(new[] {
                        // Self-updates sometimes cause the uninstall command to return 12, which should be seen as success. The uninstallation will
                        // be retried after a waiting time.
                        new ExitCodeDescription(12, OperationOutcome.Success),
                        new ExitCodeDescription(13, OperationOutcome.Success),
                        new ExitCodeDescription(42, OperationOutcome.Success),
                        new ExitCodeDescription(43, OperationOutcome.Success),
                        new ExitCodeDescription(44, OperationOutcome.Failed)
                    })
                },

                IsSystemComponent = true
            };

            return applicationPackageInfo;
        }
    }
}
