/*
 * Describes the System Speedup package: it uses exact-name registry detection, an
 * environment-dependent download, an InnoSetup install with a long exit-code table, a log-file
 * location pattern for collecting installer logs, and an uninstall with its own arguments and
 * retry policy. Install arguments are produced by a delegate at install time. That delegate reads
 * the bundle id and download source when called, but uses the language captured in Create.
 * Uninstall arguments, by contrast, are computed eagerly in Create. Every log path goes through
 * GenerateLogFilePath, which stamps names in the temp folder to the millisecond.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Download;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Core.Translation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageInfoCreators
{
    /// <summary>
    /// Describes the System Speedup package. Detection needs the exact DisplayName "Dalrotia System
    /// Speedup", and the package is skipped when already installed.
    /// </summary>
    [ExportEx(typeof(IPackageInfoCreator))]
    public class SpeedupPackageInfoCreator : DalrotiaPackageInfoCreator, IPackageInfoCreator
    {
        /// <summary>
        /// Injected collaborators. The clock feeds both the log-file timestamps and the uninstall
        /// retry policy.
        /// </summary>
        private readonly ICurrentCultureProvider _currentCultureProvider;
        private readonly IBundleDetails _bundleDetails;
        private readonly IDownloadSourceProvider _downloadSourceProvider;
        private readonly IClock _clock;
        private readonly ISpeedupDownloadInfoProvider _downloadInfoProvider;

        public SpeedupPackageInfoCreator(
            ICurrentCultureProvider currentCultureProvider,
            IBundleDetails bundleDetails,
            IDownloadSourceProvider downloadSourceProvider,
            IClock clock,
            ISpeedupDownloadInfoProvider downloadInfoProvider)
        {
            _currentCultureProvider = currentCultureProvider;
            _bundleDetails = bundleDetails;
            _downloadSourceProvider = downloadSourceProvider;
            _clock = clock;
            _downloadInfoProvider = downloadInfoProvider;
        }

        /// <summary>
        /// Returns a fresh description on each call. Only DownloadInfo depends on the environment
        /// argument.
        /// </summary>
        public PackageInfo Create(BackendEnvironment environment, RunMode runMode)
        {
            // Captured once here and closed over by the GetArguments lambda, so a culture change
            // after Create is not seen. The bundle id and download source are different: the
            // lambda reads them each time it runs.
            var language = _currentCultureProvider.FourLetterLanguage.ToLowerInvariant();

            // In the exit-code table, code 8 maps to Retry and every other listed code maps to
            // Success. The LogFileLocation pattern "quaneto_setup_*.log" in the temp folder
            // matches the names that GenerateLogFilePath("quaneto_setup") produces, which lets the
            // engine locate the install log. The uninstall uses ArgumentsAppendMode.Replace
            // together with an AwaitRetryPolicy driven by the same injected clock.
            var packageInfo = new Engine.Configuration.ApplicationPackageInfo
            {
                PackageId = "speedup",
                DetectionInfo = new UninstallKeyDetectionInfo(
                    Microsoft.Win32.RegistryHive.LocalMachine,
                    "DisplayName",
                    new Regex("^Dalrotia System Speedup$")),
                WhenInstalled = DeployAction.Ignore,
                RepairType = Engine.Configuration.RepairType.Modify,
                DownloadInfo = _downloadInfoProvider.GetDownloadInfo(environment),
                InstallInfo = new InstallInfo
                {
                    GetArguments = () => GenerateInstallArguments(language, _bundleDetails.BundleId, _downloadSourceProvider.GetDownloadSource()),
                    AverageDuration = TimeSpan.FromSeconds(18),
                    ExitCodes = new ExitCodeDescriptionDictionary(
                        new ExitCodeDescription(8, OperationOutcome.Retry, true),
                        new ExitCodeDescription(1001, OperationOutcome.Success, false),
                        new ExitCodeDescription(1007, OperationOutcome.Success, false),
                        new ExitCodeDescription(1008, OperationOutcome.Success, false),
                        new ExitCodeDescription(1009, OperationOutcome.Success, false),
                        new ExitCodeDescription(1011, OperationOutcome.Success, false),
                        new ExitCodeDescription(1012, OperationOutcome.Success, false),
                        new ExitCodeDescription(1013, OperationOutcome.Success, false),
                        new ExitCodeDescription(1014, OperationOutcome.Success, false),
                        new ExitCodeDescription(1101, OperationOutcome.Success, false),
                        new ExitCodeDescription(1102, OperationOutcome.Success, false),
                        new ExitCodeDescription(1103, OperationOutcome.Success, false),
                        new ExitCodeDescription(1104, OperationOutcome.Success, false),
                        new ExitCodeDescription(1108, OperationOutcome.Success, false),
                        new ExitCodeDescription(1109, OperationOutcome.Success, false),
                        new ExitCodeDescription(1111, OperationOutcome.Success, false),
                        new ExitCodeDescription(1112, OperationOutcome.Success, false),
                        new ExitCodeDescription(1113, OperationOutcome.Success, false),
                        new ExitCodeDescription(1114, OperationOutcome.Success, false),
                        new ExitCodeDescription(1115, OperationOutcome.Success, false),
                        new ExitCodeDescription(1116, OperationOutcome.Success, false),
                        new ExitCodeDescription(1117, OperationOutcome.Success, false),
                        new ExitCodeDescription(1118, OperationOutcome.Success, false),
                        new ExitCodeDescription(1119, OperationOutcome.Success, false),
                        new ExitCodeDescription(1120, OperationOutcome.Success, false),
                        new ExitCodeDescription(1121, OperationOutcome.Success, false),
                        new ExitCodeDescription(1122, OperationOutcome.Success, false),
                        new ExitCodeDescription(1123, OperationOutcome.Success, false),
                        new ExitCodeDescription(1124, OperationOutcome.Success, false),
                        new ExitCodeDescription(1125, OperationOutcome.Success, false),
                        new ExitCodeDescription(1126, OperationOutcome.Success, false),
                        new ExitCodeDescription(1127, OperationOutcome.Success, false),
                        new ExitCodeDescription(1128, OperationOutcome.Success, false),
                        new ExitCodeDescription(1641, OperationOutcome.Success, true)              // success but restart required
                    ),
                    InstallerType = InstallerType.InnoSetup,
                    RequiredCertificates = RequiredDalrotiaCertificates,
                    LogFileLocation = new LogFileLocation(
                        Path.GetTempPath(),
                        "quaneto_setup_*.log",
                        "quaneto.exe.log"
                    )
                },
                UninstallInfo = new UninstallInfo
                {
                    AverageDuration = TimeSpan.FromMinutes(1),
                    Arguments = GenerateUninstallArguments(),
                    ArgumentsMode = UninstallInfo.ArgumentsAppendMode.Replace,
                    RetryPolicy = new AwaitRetryPolicy(_clock, 1, TimeSpan.FromSeconds(10), TimeSpan.FromMinutes(1))
                },
                IsSystemComponent = true
            };

            return packageInfo;
        }

        /// <summary>
        /// Builds one space-joined command line. Example: language "dede", bundle "b1" and source
        /// "web" give "/install /OTC= /EMAIL= /LOG="&lt;temp&gt;quaneto_setup_&lt;stamp&gt;.log"
        /// /VERYSILENT /SUPPRESSMSGBOXES /LANGUAGE=dede /NOSTART /NORESTART /bundle=b1
        /// /download=web /Spotlight". Unlike the VPN creator, empty values still emit their
        /// switches, for example "/bundle=".
        /// </summary>
        private string GenerateInstallArguments(string fourLetterLanguage, string bundleId, string downloadSource)
        {
            // A new path is generated on every call, so each invocation of the delegate gets its
            // own install log. The value is quoted because the temp folder may contain spaces.
            var logFilePath = GenerateLogFilePath("quaneto_setup");
            var arguments = new[]
            {
                "/install",
                "/OTC=",
                "/EMAIL=",
                "/LOG=\"" + logFilePath + "\"",
                "/VERYSILENT",
                "/SUPPRESSMSGBOXES",
                "/LANGUAGE=" + fourLetterLanguage,
                "/NOSTART",
                "/NORESTART",
                "/bundle=" + bundleId,
                "/download=" + downloadSource,
                "/Spotlight"
            };

            // Only the log path is quoted. A bundle id or download source containing spaces would
            // be split into separate arguments.
            return string.Join(" ", arguments);
        }

        /// <summary>
        /// Runs inside Create, so both uninstall log names carry timestamps from that moment. The
        /// two calls to GenerateLogFilePath can differ by a few milliseconds.
        /// </summary>
        private string GenerateUninstallArguments()
        {
            var arguments = new []
            {
                "/LOG=\"" + GenerateLogFilePath("quaneto_uninstall") + "\"",
                "/VERYSILENT",
                "/SUPPRESSMSGBOXES",
                "/NORESTART",
                "/OPTIMIZERHOSTLOGFILEPATH=\"" + GenerateLogFilePath("dalrotia_optimizer_host_uninstall_via_speedup") + "\"",
            };

            return string.Join(" ", arguments);
        }

        /// <summary>
        /// Adds a millisecond stamp to the prefix. For example, "quaneto_uninstall" becomes
        /// "&lt;temp&gt;\quaneto_uninstall_yyyyMMddHHmmssfff.log", which makes collisions between
        /// quickly repeated calls less likely than with the updater's second-level stamp.
        /// </summary>
        private string GenerateLogFilePath(string logFilePrefix)
        {
            return Path.Combine(Path.GetTempPath(), $"{logFilePrefix}_{_clock.Now:yyyyMMddHHmmssfff}.log");
        }
    }
}
