/*
 * Builds the description the bootstrapper uses to detect, download, install and uninstall one
 * application package, and exports it to the DryIoc container as an IPackageInfoCreator. Create
 * gathers detection, download, install and uninstall settings into one ApplicationPackageInfo.
 * Install arguments come from a delegate, so the log file name and language are only worked out
 * when GetArguments is invoked, not when Create runs. The log file pattern matches the names
 * GenerateInstallArguments writes into the temp directory, which lets the log location and
 * InnoSetup error detection find those logs. The uninstaller registration points back at the
 * bootstrapper executable under the program files path.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment
{
    using System;
    using System.IO;

    using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Download;
    using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageDetectors;
    using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
    using Dalrotia.Spotlight.Bootstrapper.Core.Translation;
    using Dalrotia.Spotlight.Bootstrapper.Engine;
    using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
    using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;
    using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.ErrorReporting;
    using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
    using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;

    using DryIocAttributes;

    [ExportEx(typeof(IPackageInfoCreator))]
    public class SpotlightPackageInfoCreator : DalrotiaPackageInfoCreator, IPackageInfoCreator
    {
        /// <summary>
        /// Must stay in step with the name built in GenerateInstallArguments, which is this prefix,
        /// a 17-digit timestamp and ".log". If the two differ, the installer's logs are no longer
        /// matched in the temp directory.
        /// </summary>
        private const string LogFilesPattern = "dalrotia_spotlight_setup_*.log";

        private readonly ICurrentCultureProvider _currentCultureProvider;
        private readonly IDownloadSourceProvider _downloadSourceProvider;
        private readonly IEnvironment _environment;
        private readonly IClock _clock;
        private readonly ISpotlightDownloadInfoProvider _downloadInfoProvider;

        private readonly IFileSystemUtils _fileSystemUtils;

        public SpotlightPackageInfoCreator(
            ICurrentCultureProvider currentCultureProvider,
            IDownloadSourceProvider downloadSourceProvider,
            IEnvironment environment,
            IClock clock,
            ISpotlightDownloadInfoProvider downloadInfoProvider,
            IFileSystemUtils fileSystemUtils)
        {
            _currentCultureProvider = currentCultureProvider;
            _downloadSourceProvider = downloadSourceProvider;
            _environment = environment;
            _clock = clock;
            _downloadInfoProvider = downloadInfoProvider;
            _fileSystemUtils = fileSystemUtils;
        }

        /// <summary>
        /// In RunMode.User an already installed package is marked for uninstall; in any other run
        /// mode nothing is done with it. The download source and download info are resolved once,
        /// while Create runs. Install arguments are left to the GetArguments delegate.
        /// </summary>
        public PackageInfo Create(BackendEnvironment environment, RunMode runMode)
        {
            var packageInfo = new ApplicationPackageInfo
            {
                PackageId = "spotlight",
                DetectionInfo = SpotlightDetector.DetectionInfo,
                WhenInstalled = runMode == RunMode.User ? DeployAction.Uninstall : DeployAction.None,
                RepairType = RepairType.None,
                DownloadInfo = _downloadInfoProvider.GetDownloadInfo(environment, _downloadSourceProvider.GetDownloadSource()),
                InstallInfo = new InstallInfo
                {
                    GetArguments = () => GenerateInstallArguments(environment),
                    AverageDuration = TimeSpan.FromSeconds(10),
                    ExitCodes = new ExitCodeDescriptionDictionary(
                        new ExitCodeDescription(8, OperationOutcome.Failure, true),
                        new ExitCodeDescription(2000, OperationOutcome.Success, false),
                        new ExitCodeDescription(3010, OperationOutcome.Success, true)
                        ),
                    InstallerType = InstallerType.InnoSetup,
                    RequiredCertificates = RequiredDalrotiaCertificates,
                    LogFileLocation = new LogFileLocation(Path.GetTempPath(), LogFilesPattern, new string[0]),
                    LogErrorDetection = new InnoSetupLogErrorDetectionStrategy(_fileSystemUtils, _environment)
                },
                HasGlobalUninstaller = true,
                UninstallInfo = new UninstallInfo
                {
                    Arguments = "/VERYSILENT",
                    ArgumentsMode = UninstallInfo.ArgumentsAppendMode.Prepend,
                    AverageDuration = TimeSpan.FromMinutes(1),
                    Condition = UninstallCondition.Always
                },
                UninstallerRegistrationInfo = new UninstallerRegistrationInfo
                {
                    DisplayName = "Dalrotia Security",
                    DisplayIcon = GetBootstrapperExePath(),
                    Publisher = "Dalrotia Operations GmbH & Co. KG",
                    UninstallString = "\"" + GetBootstrapperExePath() + "\" Action=Uninstall ExecuteFromTemp=true",
                    ModifyPath = "\"" + GetBootstrapperExePath() + "\" Action=Repair ExecuteFromTemp=true"
                },
                IsSystemComponent = true
            };

            return packageInfo;
        }

        /// <summary>
        /// Builds a silent InnoSetup command line. It adds the log path, the four-letter language
        /// from the culture provider and fixed setup switches, then adds the environment switch
        /// when it applies.
        /// </summary>
        private string GenerateInstallArguments(BackendEnvironment environment)
        {
            // The timestamp has 17 digits: year through seconds, then milliseconds. Each call
            // therefore gets a log name of its own that still matches LogFilesPattern.
            var logFilePath = Path.Combine(Path.GetTempPath(), $"dalrotia_spotlight_setup_{_clock.Now:yyyyMMddHHmmssfff}.log");
            var preferredLanguage = _currentCultureProvider.FourLetterLanguage;

            var install = $"/LOG=\"{logFilePath}\" " +
                          "/SP " +
                          "/VERYSILENT " +
                          "/SUPPRESSMSGBOXES " +
                          "/NORESTART " +
                          $"/LANGUAGE={preferredLanguage} " +
                          "/SYSTRAYAUTOSTARTENABLED=true " +
                          "/WITHSERVICESTOPPED=true " +
                          "/SKIPSERVICEREGISTRATION=true " +
                          "/CERTIFICATESVERSION=V4";

            // Only the Acc backend adds the ENVIRONMENT switch. Every other environment gets the
            // base arguments unchanged. The switch starts with a space because the base string has
            // no trailing one.
            if (environment == BackendEnvironment.Acc)
            {
                install += " /ENVIRONMENT=ACC";
            }

            return install;
        }

        /// <summary>
        /// Create calls this three times. The path is used as is for the display icon and wrapped
        /// in quotes for the uninstall and modify commands, so a program files path that contains
        /// spaces stays one argument.
        /// </summary>
        private string GetBootstrapperExePath()
        {
            return Path.Combine(_environment.ProgramFilesPath, @"Dalrotia\Security\Dalrotia.Spotlight.Bootstrapper.exe");
        }
    }
}
