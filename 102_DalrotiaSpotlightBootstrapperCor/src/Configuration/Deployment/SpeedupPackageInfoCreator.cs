/*
 * Describes the speedup package for the deployment engine. Create combines exact-name registry
 * detection, environment-specific download data, an InnoSetup install with mapped exit codes and a
 * silent uninstall into one ApplicationPackageInfo. The install command line is not built during
 * Create. The GetArguments delegate keeps the language read at creation time, but it asks the
 * bundle and download-source providers and the clock again each time it runs. The export attribute
 * adds the class alongside other IPackageInfoCreator registrations.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Download;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Core.Translation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;
using Microsoft.Win32;
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment
{
    [ExportEx(typeof(IPackageInfoCreator), IfAlreadyExported.AppendNotKeyed)]
    public class SpeedupPackageInfoCreator : DalrotiaPackageInfoCreator, IPackageInfoCreator
    {
        private readonly ICurrentCultureProvider _currentCultureProvider;
        private readonly IBundleDetailsProvider _bundleIdProvider;
        private readonly IDownloadSourceProvider _downloadSourceProvider;
        /// <summary>
        /// Gives the timestamp in the install log file name. It is read when the arguments are
        /// generated, not when Create runs.
        /// </summary>
        private readonly IClock _clock;
        /// <summary>
        /// This is the only source of DownloadInfo, and it receives the same environment that was
        /// passed to Create.
        /// </summary>
        private readonly ISpeedupDownloadInfoProvider _downloadInfoProvider;

        public SpeedupPackageInfoCreator(
            ICurrentCultureProvider currentCultureProvider,
            IBundleDetailsProvider bundleIdProvider,
            IDownloadSourceProvider downloadSourceProvider,
            IClock clock,
            ISpeedupDownloadInfoProvider downloadInfoProvider)
        {
            _currentCultureProvider = currentCultureProvider;
            _bundleIdProvider = bundleIdProvider;
            _downloadSourceProvider = downloadSourceProvider;
            _clock = clock;
            _downloadInfoProvider = downloadInfoProvider;
        }

        public PackageInfo Create(BackendEnvironment environment, RunMode runMode)
        {
            // The language is read once here and captured by the delegate. A culture change
            // between Create and installation therefore leaves /LANGUAGE unchanged, while the
            // bundle id and download source are fetched only when the arguments are requested.
            string language = _currentCultureProvider.FourLetterLanguage;
            // The detection regex is anchored at both ends, so it matches only a DisplayName
            // exactly equal to the product name, and a name with a version or suffix is not
            // detected. An installed copy is skipped, and a repair uninstalls it and then
            // reinstalls. Exit code 8 maps to Cancelled and 1641 to Normal, and both carry the
            // dependence-issue flag. Only the specific listed codes from 1001 to 1128 map to
            // Normal, since the range has gaps. The log-location pattern quaneto_setup_*.log in
            // the temp folder matches the timestamped log that GenerateInstallArguments passes via
            // /LOG.
            var result = new ApplicationPackageInfo()
            {
                PackageId = "speedup",
                DetectionInfo = new UninstallKeyDetectionInfo(RegistryHive.LocalMachine, "DisplayName", new Regex(@"^Dalrotia System Speedup$")),
                WhenInstalled = DeployAction.Skip,
                RepairType = RepairType.UninstallAndInstall,
                DownloadInfo = _downloadInfoProvider.GetDownloadInfo(environment),
                InstallInfo = new InstallInfo
                {
                    GetArguments = () => GenerateInstallArguments(language, _bundleIdProvider.GetBundleId(), _downloadSourceProvider.GetDownloadSource()),
                    AverageDuration = TimeSpan.FromSeconds(40),
                    ExitCodes = new ExitCodeDescriptionDictionary(new[]
                    {
                        new ExitCodeDescription(8, OperationOutcome.Cancelled, dependenceIssue: true),
                        new ExitCodeDescription(1001, OperationOutcome.Normal),
                        new ExitCodeDescription(1007, OperationOutcome.Normal),
                        new ExitCodeDescription(1008, OperationOutcome.Normal),
                        new ExitCodeDescription(1009, OperationOutcome.Normal),
                        new ExitCodeDescription(1011, OperationOutcome.Normal),
                        new ExitCodeDescription(1012, OperationOutcome.Normal),
                        new ExitCodeDescription(1013, OperationOutcome.Normal),
                        new ExitCodeDescription(1014, OperationOutcome.Normal),
                        new ExitCodeDescription(1101, OperationOutcome.Normal),
                        new ExitCodeDescription(1102, OperationOutcome.Normal),
                        new ExitCodeDescription(1103, OperationOutcome.Normal),
                        new ExitCodeDescription(1104, OperationOutcome.Normal),
                        new ExitCodeDescription(1108, OperationOutcome.Normal),
                        new ExitCodeDescription(1109, OperationOutcome.Normal),
                        new ExitCodeDescription(1111, OperationOutcome.Normal),
                        new ExitCodeDescription(1112, OperationOutcome.Normal),
                        new ExitCodeDescription(1113, OperationOutcome.Normal),
                        new ExitCodeDescription(1114, OperationOutcome.Normal),
                        new ExitCodeDescription(1115, OperationOutcome.Normal),
                        new ExitCodeDescription(1116, OperationOutcome.Normal),
                        new ExitCodeDescription(1117, OperationOutcome.Normal),
                        new ExitCodeDescription(1118, OperationOutcome.Normal),
                        new ExitCodeDescription(1119, OperationOutcome.Normal),
                        new ExitCodeDescription(1120, OperationOutcome.Normal),
                        new ExitCodeDescription(1121, OperationOutcome.Normal),
                        new ExitCodeDescription(1122, OperationOutcome.Normal),
                        new ExitCodeDescription(1123, OperationOutcome.Normal),
                        new ExitCodeDescription(1124, OperationOutcome.Normal),
                        new ExitCodeDescription(1125, OperationOutcome.Normal),
                        new ExitCodeDescription(1126, OperationOutcome.Normal),
                        new ExitCodeDescription(1127, OperationOutcome.Normal),
                        new ExitCodeDescription(1128, OperationOutcome.Normal),
                        new ExitCodeDescription(1641, OperationOutcome.Normal, dependenceIssue: true) // Restart requested
                    }),
                    InstallerType = InstallerType.InnoSetup,
                    RequiredCertificates = DalrotiaPackageInfoCreator.RequiredDalrotiaCertificates,
                    // ReSharper disable once PossibleNullReferenceException
                    LogFileLocation = new LogFileLocation(Path.GetTempPath(), "quaneto_setup_*.log", "quaneto.exe.log")
                },
                UninstallInfo = new UninstallInfo()
                {
                    AverageDuration = TimeSpan.FromMinutes(1),
                    Arguments = "/VERYSILENT",
                    ArgumentsMode = UninstallInfo.ArgumentsAppendMode.Append
                },
            };

            // This is set on every result, whatever the environment or run mode.
            result.IsSystemComponent = true;

            return result;
        }

        /// <summary>
        /// Builds one space-joined command line; only the log path is quoted, so any other value
        /// containing spaces splits into separate tokens.
        /// </summary>
        private string GenerateInstallArguments(string fourLetterLanguage, string bundleId, string downloadSource)
        {
            // Millisecond timestamp keeps each run's log distinct, e.g. a clock of 2024-03-05
            // 14:07:09.123 gives quaneto_setup_20240305140709123.log.
            var logfile = Path.Combine(Path.GetTempPath(), $@"quaneto_setup_{_clock.Now:yyyyMMddHHmmssfff}.log");
            // Provider values are concatenated without escaping. A null bundle id or download
            // source therefore yields a bare /bundle= or /download=, and a value containing spaces
            // breaks into extra tokens.
            string[] arguments = 
            {
                "/install",
                // Activation code
                "/OTC=",
                // Email
                "/EMAIL=",
                // Logfile
                "/LOG=\"" + logfile + "\"",
                // Headless installation
                "/VERYSILENT",
                "/SUPPRESSMSGBOXES",
                // Language
                "/LANGUAGE=" + fourLetterLanguage,
                // Do not start application after install
                "/NOSTART",
                // Do not restart
                "/NORESTART",
                // BundleID
                "/bundle=" + bundleId,
                // Download source
                "/download=" + downloadSource,
                // Based on DalrotiaApps convention
                "/Spotlight",
            };
            // For example, language deDE, bundle b1 and source web give: /install /OTC= /EMAIL=
            // /LOG="<temp>quaneto_setup_<timestamp>.log" /VERYSILENT /SUPPRESSMSGBOXES
            // /LANGUAGE=deDE /NOSTART /NORESTART /bundle=b1 /download=web /Spotlight.
            return string.Join(" ", arguments);
        }
    }
}
