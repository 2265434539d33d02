/*
 * Builds the deployment description for the endpoint protection SDK package. Create gathers paths
 * from the executing assembly's folder, the temp folder, common application data and program
 * files. It rewrites placeholder tokens in the bundled JSON config file on disk, then packs
 * everything into a silent Inno Setup command line along with detection, download, exit-code and
 * uninstall settings. Calling Create therefore has a side effect on that file, and it throws if
 * the file is missing. The download URL depends on OS bitness and backend environment, and the
 * update server URL depends on the setup file's download source and then the environment. The
 * returned package carries a post-install callback that restarts the security service when it is
 * stopped or stopping.
 */
using System;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;
using Microsoft.Win32;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment
{
    /// <summary>
    /// Registered as one more IPackageInfoCreator next to any other exports rather than replacing
    /// them, so consumers that resolve all creators also see this one.
    /// </summary>
    [ExportEx(typeof(IPackageInfoCreator), IfAlreadyExported.AppendNotKeyed)]
    public class ProtectionSdkPackageInfoCreator : DalrotiaPackageInfoCreator, IPackageInfoCreator
    {
        /// <summary>
        /// Service name shared by the status check and the start call in the post-install step.
        /// </summary>
        private const string DalrotiaSecurityServiceName = "DalrotiaSecurity";

        /// <summary>
        /// The base class also receives this provider, but this class keeps its own reference
        /// because GetUpdateServerUrl reads the setup's download source from it.
        /// </summary>
        private readonly ISetupFileNameInfoProvider _setupFileNameInfoProvider;

        private readonly IEnvironment _environment;
        private readonly IClock _clock;
        private readonly IWindowsServiceUtils _serviceUtils;
        private readonly IFileSystemUtils _fileSystemUtils;

        /// <summary>
        /// Upper bound handed to the service start in ProtectionSdkPostInstall.
        /// </summary>
        private readonly TimeSpan _serviceOperationTimeout = TimeSpan.FromSeconds(30);

        public ProtectionSdkPackageInfoCreator(
            ISetupFileNameInfoProvider setupFileNameInfoProvider,
            IEnvironment environment,
            IClock clock,
            IWindowsServiceUtils serviceUtils,
            IFileSystemUtils fileSystemUtils)
            : base(setupFileNameInfoProvider)
        {
            _environment = environment;
            _setupFileNameInfoProvider = setupFileNameInfoProvider;
            _clock = clock;
            _serviceUtils = serviceUtils;
            _fileSystemUtils = fileSystemUtils;
        }
        public PackageInfo Create(BackendEnvironment environment, RunMode runMode)
        {
            // The license file and the config file are both expected next to the running assembly,
            // not in the installation folder.
            var licenseFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "EndpointProtectionSDK.lic");
            // The file name is stamped to the second with 14 digits. The LogFileLocation below
            // uses the matching wildcard pattern in the same temp folder, so the installer's log
            // can be found later.
            var setupLogPath = Path.Combine(Path.GetTempPath(), $"dalrotia_endpoint_protection_sdk_setup_{_clock.Now:yyyyMMddHHmmss}.log");
            var configurationPath =
                Path.Combine(_environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dalrotia");
            var adminRightsProviderPath = Path.Combine(
                 _environment.ProgramFilesPath,
                 "Dalrotia\\Security\\Dalrotia.Spotlight.UI.AdministrativeRightsProvider.exe");
            var uiAppPath = Path.Combine(
                                    _environment.ProgramFilesPath,
                                    "Dalrotia\\Security\\Dalrotia.Spotlight.UI.Application.exe");

            var endpointProtectionConfigfilePath =
                Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "EndpointProtectionConfiguration.json");
            // This must run before the package is returned, because the /Config argument points at
            // this same file, which is rewritten in place. It throws FileNotFoundException if the
            // file is absent, so Create fails without building a package.
            AdjustEndpointProtectionConfig(endpointProtectionConfigfilePath);

            var appName = "Dalrotia Security";
            // The install folder uses the architecture-dependent program files path, while the UI
            // and rights-provider paths passed to the installer use ProgramFilesPath.
            var installationFolder = Path.Combine(_environment.OsArchitectureDependentProgramFilesPath, "Dalrotia");
            var updateServerUrl = GetUpdateServerUrl(environment);

            // The package is detected by an uninstall-registry DisplayName starting with "Endpoint
            // Protection SDK", and an existing install is uninstalled. Of the installer exit
            // codes, 1 to 8 are failures and 3010 is a success. Only 8 and 3010 carry the extra
            // true flag, and they are also the only two codes listed for uninstall.
            var packageInfo = new ApplicationPackageInfo
                              {
                                  PackageId = "protectionsdk",
                                  DetectionInfo = new UninstallKeyDetectionInfo(
                                      RegistryHive.LocalMachine,
                                      "DisplayName",
                                      new System.Text.RegularExpressions.Regex("^Endpoint Protection SDK")),
                                  WhenInstalled = DeployAction.Uninstall,
                                  RepairType = RepairType.Reinstallation,
                                  DownloadInfo = GetDownloadInfo(environment),
                                  InstallInfo = new InstallInfo
                                                {
                                                    Arguments =
                                                        "/SP " +
                                                        "/VERYSILENT " +
                                                        "/SUPPRESSMSGBOXES " +
                                                        "/NORESTART " +
                                                        $"/DIR=\"{installationFolder}\" " +
                                                        $"/AppData=\"{configurationPath}\" " +
                                                        $"/License=\"{licenseFilePath}\"" +
                                                        $" /Log=\"{setupLogPath}\"" +
                                                        $" /CACApplication=\"{adminRightsProviderPath}\"" +
                                                        $" /WscAppName=\"{appName}\"" +
                                                        $" /UpdateServer=\"{updateServerUrl}\"" +
                                                        $" /UiPath=\"{uiAppPath}\"" +
                                                        $" /Config=\"{endpointProtectionConfigfilePath}\"",
                                                    AverageDuration = TimeSpan.FromMinutes(1),
                                                    ExitCodes = new ExitCodeDescriptionDictionary(
                                                        new ExitCodeDescription(1, OperationOutcome.Failure),
                                                        new ExitCodeDescription(2, OperationOutcome.Failure),
                                                        new ExitCodeDescription(3, OperationOutcome.Failure),
                                                        new ExitCodeDescription(4, OperationOutcome.Failure),
                                                        new ExitCodeDescription(5, OperationOutcome.Failure),
                                                        new ExitCodeDescription(6, OperationOutcome.Failure),
                                                        new ExitCodeDescription(7, OperationOutcome.Failure),
                                                        new ExitCodeDescription(8, OperationOutcome.Failure, true),
                                                        new ExitCodeDescription(3010, OperationOutcome.Success, true)),
                                                    InstallerType = InstallerType.Innosetup,
                                                    RequiredCertificates = RequiredDalrotiaCertificates,
                                                    LogFileLocation = new LogFileLocation(
                                                        Path.GetTempPath(),
                                                        "dalrotia_endpoint_protection_sdk_setup_*.log")
                                                },
                                  UninstallInfo = new UninstallInfo
                                                  {
                                                      AverageDuration = TimeSpan.FromMinutes(1),
                                                      ExitCodes = new ExitCodeDescriptionDictionary(
                                                          new ExitCodeDescription(8, OperationOutcome.Failure, true),
                                                          new ExitCodeDescription(3010, OperationOutcome.Success, true))
                                                  },
                                  IsSystemComponent = true,
                                  PostInstallAction = operationResult => ProtectionSdkPostInstall()
                              };
            return packageInfo;
        }

        private void AdjustEndpointProtectionConfig(string endpointProtectionConfigfilePath)
        {
            // Precondition: the bundled config file must exist before any token replacement is
            // attempted.
            if(!_fileSystemUtils.FileExists(endpointProtectionConfigfilePath))
                throw new FileNotFoundException("The path to the endpoint protection sdk config file does not exist!", endpointProtectionConfigfilePath);

            var content = _fileSystemUtils.ReadAllText(endpointProtectionConfigfilePath);
            // Backslashes are doubled because the values land inside JSON strings. For example,
            // C:\Program Files becomes C:\\Program Files. The &regpath& literal is already written
            // with doubled separators and gains the WOW6432Node segment only on a 64-bit OS.
            content = content.Replace("&programfiles&", _environment.ProgramFilesPath.Replace("\\", "\\\\"))
                .Replace("&programdata&", _environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData).Replace("\\", "\\\\"))
                .Replace("&regpath&", @"HKEY_LOCAL_MACHINE\\SOFTWARE" + (_environment.Is64BitOperatingSystem ? @"\\WOW6432Node" : string.Empty));

            // The file is overwritten with the substituted text. A later Create call finds no
            // tokens left, so Replace leaves the content unchanged and the first substitution
            // stays in effect.
            _fileSystemUtils.WriteAllText(endpointProtectionConfigfilePath, content);
        }

        private void ProtectionSdkPostInstall()
        {
            ServiceControllerStatus status;
            // If the service cannot be found, TryGetStatus returns false and nothing is done. Only
            // Stopped or StopPending leads to a start, and a running or starting service is left
            // alone.
            if (_serviceUtils.TryGetStatus(DalrotiaSecurityServiceName, out status))
            {
                if (status.Equals(ServiceControllerStatus.Stopped) || status.Equals(ServiceControllerStatus.StopPending))
                {
                    _serviceUtils.Start(DalrotiaSecurityServiceName, _serviceOperationTimeout);
                }
            }
        }

        private DownloadInfo GetDownloadInfo(BackendEnvironment environment)
        {
            // OS bitness selects which installer executable is downloaded, for example x64 on a
            // 64-bit OS.
            string architectureSpecificComponentPart = _environment.Is64BitOperatingSystem ? "x64" : "x86";
            // The host name depends on the backend environment, so each environment downloads from
            // its own package domain.
            string domain = DalrotiaHostedPackageSettings.GetPackageDomain(environment);
            // The expected size is a fixed value supplied together with the URL, and the URL
            // always points at the "latest" path.
            return new DownloadInfo(
                new Uri($"https://{domain}/download/endpoint-protection-sdk/latest/endpoint-protection-installer-{architectureSpecificComponentPart}.exe"),
                size: 85626432);
        }

        private Uri GetUpdateServerUrl(BackendEnvironment environment)
        {
            // Any null link in the chain yields null, which does not equal "beta", so control
            // falls through. The comparison ignores case through ToLower, and a beta source takes
            // precedence over the backend environment.
            if (_setupFileNameInfoProvider?.SetupFileNameInfo?.DownloadSource?.Source?.ToLower() == "beta")
                return new Uri("https://beta.updates.example/download/");
            // Only the Acc environment gets its own update server, and every other environment
            // gets the default one.
            if(environment == BackendEnvironment.Acc)
                return new Uri("https://10.120.44.100/download/");
            return new Uri("https://download.updates.example/download/");
        }
    }
}
