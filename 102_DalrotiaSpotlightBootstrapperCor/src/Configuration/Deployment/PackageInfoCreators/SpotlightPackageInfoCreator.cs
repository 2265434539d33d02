/*
 * Builds the package description the bootstrapper engine uses to detect, download, install,
 * uninstall, register and update the Spotlight application. Create assembles an
 * ApplicationPackageInfo from injected providers, and several parts of it are delegates the engine
 * calls later. Install arguments are generated on each call, so every run gets a fresh timestamped
 * log path. VerifyFileSystemAccess runs after installs and retries and attaches directory-access
 * diagnostics when the exit code is nonzero. TrackUpdateAction feeds the weekly update statistics.
 * The current bootstrapper action switches both the install arguments and the environment
 * variables between full-install and update modes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Download;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageDetectors;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageInfoCreators.Helpers;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Core.Translation;
using Dalrotia.Spotlight.Bootstrapper.Core.UpdateBridge.CommandParamsFactories;
using Dalrotia.Spotlight.Bootstrapper.Engine;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.ErrorReporting;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Statistics;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageInfoCreators
{
    [ExportEx(typeof(IPackageInfoCreator))]
    public class SpotlightPackageInfoCreator : DalrotiaPackageInfoCreator, IPackageInfoCreator
    {
        /// <summary>
        /// Matches the timestamped install logs written to the temp folder by GenerateLogFilePath,
        /// e.g. "dalrotia_spotlight_setup_20240101120000123.log"; the prefix here must stay in step
        /// with the one passed there.
        /// </summary>
        private const string LogFilesPattern = "dalrotia_spotlight_setup_*.log";

        private readonly ICurrentCultureProvider _currentCultureProvider;
        private readonly IDownloadSourceProvider _downloadSourceProvider;
        private readonly IEnvironment _environment;
        private readonly IClock _clock;
        private readonly ISpotlightDownloadInfoProvider _downloadInfoProvider;
        private readonly IFileSystemUtils _fileSystemUtils;
        private readonly ISpotlightCommandParamsFactory _commandParamsFactory;
        private readonly IProgramOptions _programOptions;
        private readonly IAccessInfoProvider _accessInfoProvider;
        private readonly IWeeklyUpdateStats _weeklyUpdateStats;

        public SpotlightPackageInfoCreator(ICurrentCultureProvider currentCultureProvider,
            IDownloadSourceProvider downloadSourceProvider,
            IEnvironment environment,
            IClock clock,
            ISpotlightDownloadInfoProvider downloadInfoProvider,
            IFileSystemUtils fileSystemUtils,
            ISpotlightCommandParamsFactory commandParamsFactory,
            IProgramOptions programOptions,
            IAccessInfoProvider accessInfoProvider,
            IWeeklyUpdateStats weeklyUpdateStats)
        {
            _currentCultureProvider = currentCultureProvider;
            _downloadSourceProvider = downloadSourceProvider;
            _environment = environment;
            _clock = clock;
            _downloadInfoProvider = downloadInfoProvider;
            _fileSystemUtils = fileSystemUtils;
            _commandParamsFactory = commandParamsFactory;
            _programOptions = programOptions;
            _accessInfoProvider = accessInfoProvider;
            _weeklyUpdateStats = weeklyUpdateStats;
        }

        /// <summary>
        /// The download source, the attempted-update version and the update command params are read
        /// once, when Create is called. Install arguments are deferred through a lambda, so
        /// GenerateInstallArguments, together with its log timestamp and its action check, runs
        /// only when the engine asks for it.
        /// </summary>
        public PackageInfo Create(BackendEnvironment environment, RunMode runMode)
        {
            // WhenInstalled is Update only for RunMode.Install and SkipPackage for every other
            // mode. Exit codes 2000 and 3010 are listed as success and 8 as failure. The uninstall
            // arguments, unlike the install ones, are computed here once, so their log timestamp
            // is fixed when the package info is created. The uninstall and modify commands point
            // at the bootstrapper under Program Files, quoted so that spaces in the path stay in
            // one argument.
            ApplicationPackageInfo packageInfo = new ApplicationPackageInfo
            {
                PackageId = "spotlight",
                DetectionInfo = SpotlightDetector.DetectionInfo,
                WhenInstalled = runMode == RunMode.Install ? DeployAction.Update : DeployAction.SkipPackage,
                RepairType = RepairType.None,
                DownloadInfo = _downloadInfoProvider.GetDownloadInfo(environment, _downloadSourceProvider.GetDownloadSource()),
                InstallInfo = new InstallInfo
                {
                    GetArguments = () => GenerateInstallArguments(environment),
                    AverageDuration = TimeSpan.FromSeconds(13),
                    ExitCodes = new ExitCodeDescriptionDictionary(new[]
                    {
                        new ExitCodeDescription(8, OperationOutcome.Failure, true),
                        new ExitCodeDescription(2000, OperationOutcome.Success, false),
                        new ExitCodeDescription(3010, OperationOutcome.Success, true)
                    }),
                    InstallerType = InstallerType.Exe,
                    RequiredCertificates = RequiredDalrotiaCertificates,
                    LogFileLocation = new LogFileLocation(Path.GetTempPath(), LogFilesPattern),
                    LogErrorDetection = new InnoSetupLogErrorDetectionStrategy(_fileSystemUtils, _environment),
                    EnvironmentVariables = GetEnvironmentVariables(),
                    PostRetryInstallAction = VerifyFileSystemAccess,
                    PostInstallAction = VerifyFileSystemAccess
                },
                HasGlobalUninstaller = true,
                UninstallInfo = new UninstallInfo
                {
                    RetryPolicy = new AwaitRetryPolicy(_clock, 1, TimeSpan.FromSeconds(10), TimeSpan.FromMinutes(1)),
                    Arguments = GenerateUninstallArguments(),
                    ArgumentsMode = UninstallInfo.ArgumentsAppendMode.Append,
                    AverageDuration = TimeSpan.FromMinutes(1)
                },
                UninstallerRegistrationInfo = new UninstallerRegistrationInfo
                {
                    DisplayName = "Dalrotia Security",
                    DisplayIcon = GetBootstrapperExePath(),
                    Publisher = "Dalrotia Operations GmbH",
                    UninstallString = $"\"{GetBootstrapperExePath()}\" Action=Uninstall ExecuteFromTemp=true",
                    ModifyPath = $"\"{GetBootstrapperExePath()}\" Action=Repair ExecuteFromTemp=true",
                },
                UpdateInfo = new UpdateInfo
                {
                    LastAttemptedUpdateVersion = _weeklyUpdateStats.GetAttemptedUpdateVersion(),
                    TrackUpdateAction = TrackUpdateAction,
                    UpdateRequestCommandParams = _commandParamsFactory.Create("fallbackupdater")
                },
                IsSystemComponent = true
            };

            return packageInfo;
        }

        /// <summary>
        /// Launched and LaunchFailed both count as an attempt for the version pair. Only
        /// LaunchFailed also counts a failure, so a failed launch increments both counters. Any
        /// other result records nothing.
        /// </summary>
        private void TrackUpdateAction(EngineOperationResult updateResult, string oldVersion, string newVersion)
        {
            if (updateResult == EngineOperationResult.Launched ||
                updateResult == EngineOperationResult.LaunchFailed)
            {
                _weeklyUpdateStats.IncrementAttempts(oldVersion, newVersion);
            }

            if (updateResult == EngineOperationResult.LaunchFailed)
            {
                _weeklyUpdateStats.IncrementFailures();
            }
        }

        private IEnumerable<TrackingProperty> VerifyFileSystemAccess(Engine.Execution.OperationResult operationResult)
        {
            // Only exit code 0 skips diagnostics. Any other code, including one mapped to success
            // such as 3010, triggers the directory probe.
            if (operationResult.ExitCode == 0)
            {
                return Enumerable.Empty<TrackingProperty>();
            }

            // Enumerating GetInfo here performs the actual create and delete probes. Each
            // directory adds Directories.<label>.IsAccessible, plus
            // Directories.<label>.AccessError when it is inaccessible. For example, four
            // directories with one failing produce five properties.
            return _accessInfoProvider.GetInfo()
                .Aggregate(new List<TrackingProperty>(), (trackingProperties, accessInfo) =>
                {
                    trackingProperties.Add(new TrackingProperty($"Directories.{accessInfo.PathLabel}.IsAccessible", accessInfo.IsAccessible));
                    if (!accessInfo.IsAccessible)
                    {
                        trackingProperties.Add(new TrackingProperty($"Directories.{accessInfo.PathLabel}.AccessError", accessInfo.AccessError));
                    }

                    return trackingProperties;
                });
        }

        private string GenerateInstallArguments(BackendEnvironment environment)
        {
            string installArguments = $"/LOG=\"{GenerateLogFilePath("dalrotia_spotlight_setup")}\" /VERYSILENT /SUPPRESSMSGBOXES /NORESTART";

            // For BootstrapperAction.Update, the language, service and certificate switches are
            // omitted and only the log and silent flags are returned. Every other action gets the
            // full set.
            if (_programOptions.Action == BootstrapperAction.Update)
            {
                return installArguments;
            }

            // The culture's four-letter language is lowercased, so for example "ENUS" becomes
            // "enus".
            string language = _currentCultureProvider.FourLetterLanguage.ToLowerInvariant();

            installArguments += $" /SP /LANGUAGE={language} /SYSTRAYAUTOSTARTENABLED=true /WITHSERVICESTOPPED=true /SKIPSERVICEREGISTRATION=true /CERTIFICATESVERSION=V4";

            // Only BackendEnvironment.Acc adds an /ENVIRONMENT switch; other environments pass
            // none.
            if (environment == BackendEnvironment.Acc)
            {
                installArguments += " /ENVIRONMENT=ACC";
            }
            return installArguments;
        }

        private string GenerateUninstallArguments()
        {
            // Uses a different prefix from the install log, so these uninstall logs do not match
            // LogFilesPattern.
            return $"/LOG=\"{GenerateLogFilePath("dalrotia_spotlight_uninstall")}\" /VERYSILENT /NORESTART /SUPPRESSMSGBOXES";
        }

        /// <summary>
        /// Produces, for example, "%TEMP%\dalrotia_spotlight_setup_20240101120000123.log" from the
        /// clock's current time.
        /// </summary>
        private string GenerateLogFilePath(string logFilePrefix)
        {
            return Path.Combine(Path.GetTempPath(), $"{logFilePrefix}_{_clock.Now:yyyyMMddHHmmssfff}.log");
        }

        private string GetBootstrapperExePath()
        {
            // Built from the injected ProgramFilesPath and called three times in Create, so the
            // icon, uninstall and modify entries all name the same executable.
            return Path.Combine(_environment.ProgramFilesPath, "Dalrotia\\Security\\Dalrotia.Spotlight.Bootstrapper.exe");
        }

        private Dictionary<string, string> GetEnvironmentVariables()
        {
            // In update mode, TEMP and TMP are set to the literal "{currentDirectory}" token; no
            // substitution happens here. Other actions add no variables.
            if (_programOptions.Action == BootstrapperAction.Update)
            {
                return new Dictionary<string, string>
                {
                    ["TEMP"] = "{currentDirectory}",
                    ["TMP"] = "{currentDirectory}"
                };
            }

            return new Dictionary<string, string>();
        }
    }
}
