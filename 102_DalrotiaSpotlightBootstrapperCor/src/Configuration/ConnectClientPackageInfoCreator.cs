/*
 * Describes the connect client package: detection by install location, download from the package
 * server and a quiet installer command line. Unlike the other creators here, it is marked to
 * deploy even when it is detected. Values from the setup file name (language, tracking id, token
 * and regulated download source) flow into the download URI and the installer arguments, and the
 * Acc environment adds extra server and logging properties.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Dalrotia.Spotlight.Bootstrapper.Core.Translation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using DryIocAttributes;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration
{
    [ExportEx(typeof(IPackageInfoCreator))]
    public class ConnectClientPackageInfoCreator : BasePackageInfoCreator, IPackageInfoCreator
    {
        /// <summary>
        /// Appended to the installer arguments only for BackendEnvironment.Acc; other environments
        /// get an empty string in its place.
        /// </summary>
        private const string AcceptanceArguments = "SERVER_URL=\"wss://ssldev.oesacc.vendor.example\" V1_API_SERVER_URL=\"https://oeacc.vendor.example/v1\" HTTPS_SERVER_URL=\"https://api.oeacc.vendor.example\" ACP_LOG_LEVEL=\"Verbose\"";
        /// <summary>
        /// Kept here because the base class holds its copy privately, and
        /// GenerateConnectDownloadUri needs fields the base exposes no property for.
        /// </summary>
        private readonly ISetupFileNameInfoProvider _setupFileNameInfoProvider;

        public ConnectClientPackageInfoCreator(ICurrentCultureProvider currentCultureProvider, ISetupFileNameInfoProvider setupFileNameInfoProvider)
            : base(currentCultureProvider, setupFileNameInfoProvider)
        {
            _setupFileNameInfoProvider = setupFileNameInfoProvider;
        }

        public int Order
        {
            get { return 2; }
        }

        public PackageInfo Create(BackendEnvironment environment)
        {
            // Detection matches an InstallLocation that ends in a fixed folder with a trailing
            // backslash. The arguments always end with the language part, a space and then the Acc
            // part. With language "de" outside Acc they end in "LANGUAGE=de ", and with no
            // language the empty parts leave extra spaces. Exit codes 1641 and 3010 are successes
            // marked with the extra true flag.
            return new ApplicationPackageInfo
            {
                PackageId = "connect",
                DetectionInfo = new UninstallKeyDetectionInfo(RegistryHive.LocalMachine, "InstallLocation", new Regex(@".*\\Dalrotia\\Launcher\\$")),
                WhenInstalled = DeployAction.Deploy,
                DownloadInfo = new DownloadInfo(GenerateConnectDownloadUri(environment), 6168576),
                InstallInfo = new InstallInfo
                {
                    Arguments = "/install /quiet /norestart NOAFTERINSTALLPAGE=1 DEFAULT_UI=spotlight " +
                                (FilenameLanguage == string.Empty? string.Empty : "LANGUAGE=" + FilenameLanguage) + " " +
                                (environment == BackendEnvironment.Acc ? AcceptanceArguments : string.Empty),
                    AverageInstallTime = TimeSpan.FromSeconds(60),
                    ExitCodes = new Dictionary<int, ExitCodeDescription>
                                {
                                    {0, new ExitCodeDescription(InstallationOutcome.Success)},
                                    {1641, new ExitCodeDescription(InstallationOutcome.Success, true)},
                                    {3010, new ExitCodeDescription(InstallationOutcome.Success, true)},
                                },
                    InstallerType = default(InstallerType)
                }
            };
        }

        /// <summary>
        /// Example: language "de", tracking id "T1" and no token or download source give a file
        /// name ending in "_de__T1__.exe".
        /// </summary>
        private Uri GenerateConnectDownloadUri(BackendEnvironment environment)
        {
            // Each placeholder is replaced even when its value is missing, yielding empty segments
            // such as "dalrotia___.exe" rather than a literal placeholder.
            return new Uri(("https://" + GetDownloadDomain(DownloadServer.Package, environment) + "/download/connect-client-win/package/dalrotia_%LANGUAGE%__%TRACKING%_%TOKEN%_%DOWNLOADSOURCE%.exe")
                    .Replace("%LANGUAGE%", FilenameLanguage)
                    .Replace("%TRACKING%", _setupFileNameInfoProvider.SetupFileNameInfo?.TrackingId ?? string.Empty)
                    .Replace("%TOKEN%", _setupFileNameInfoProvider.SetupFileNameInfo?.Token ?? string.Empty)
                    .Replace("%DOWNLOADSOURCE%", _setupFileNameInfoProvider.SetupFileNameInfo?.DownloadSource?.RegulatedDownloadSource ?? string.Empty));
        }
    }
}
