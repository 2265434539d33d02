/*
 * Describes an optional WebView2 runtime package for the engine: detection through a registry
 * value, download info from an injected provider, a fixed silent install command, exit-code
 * meanings, and signature and certificate requirements. If detection finds the value, the package
 * is skipped in every run mode. No repair, uninstall or update info is set, so the engine gets
 * only install behaviour for this package.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Download;
using Dalrotia.Spotlight.Bootstrapper.Core.Properties;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageInfoCreators
{
    [ExportEx(typeof(IPackageInfoCreator))]
    public class WebView2PackageInfoCreator : IPackageInfoCreator
    {
        private readonly IWebView2DownloadInfoProvider _downloadInfoProvider;

        public WebView2PackageInfoCreator(IWebView2DownloadInfoProvider downloadInfoProvider)
        {
            _downloadInfoProvider = downloadInfoProvider;
        }

        /// <summary>
        /// The environment only selects the download info; runMode is not used.
        /// </summary>
        public PackageInfo Create(BackendEnvironment environment, RunMode runMode)
        {
            // Detection reads the pv value under the EdgeUpdate client key, and ".*" places no
            // constraint on its text. Exit codes 1641 and 3010 count as success, while 1602, 1603
            // and 5100 count as failure. Two root certificates loaded from embedded resources are
            // required in the Root store. The installer log is looked for as msedge_installer.log
            // in the user temp path.
            ApplicationPackageInfo packageInfo = new ApplicationPackageInfo
            {
                PackageId = "webview2",
                Optional = true,
                DetectionInfo = new RegistryInfo("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\EdgeUpdate\\Clients\\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}", "pv", new Regex(".*")),
                WhenInstalled = DeployAction.SkipPackage,
                RepairType = RepairType.None,
                DownloadInfo = _downloadInfoProvider.GetDownloadInfo(environment),
                InstallInfo = new InstallInfo
                {
                    Arguments = "/silent /install",
                    AverageDuration = TimeSpan.FromMinutes(1.2),
                    ExitCodes = new ExitCodeDescriptionDictionary(new[]
                    {
                        new ExitCodeDescription(1602, OperationOutcome.Failure, false),
                        new ExitCodeDescription(1603, OperationOutcome.Failure, false),
                        new ExitCodeDescription(1641, OperationOutcome.Success, true),
                        new ExitCodeDescription(3010, OperationOutcome.Success, true),
                        new ExitCodeDescription(5100, OperationOutcome.Failure, false),
                    }),
                    SignatureCheckInfo = CreateSignatureCheckInfo(),
                    RequiredCertificates = new[]
                    {
                        new CertificateInfo(new System.Security.Cryptography.X509Certificates.X509Certificate2(Resources.Microsoft_Root_Certificate_Authority_2010), System.Security.Cryptography.X509Certificates.StoreName.Root), 
                        new CertificateInfo(new System.Security.Cryptography.X509Certificates.X509Certificate2(Resources.Microsoft_Root_Certificate_Authority_2011), System.Security.Cryptography.X509Certificates.StoreName.Root)
                    },
                    InstallerType = InstallerType.Exe,
                    LogFileLocation = new LogFileLocation(Path.GetTempPath(), "msedge_installer.log"),
                }
            };

            return packageInfo;
        }

        /// <summary>
        /// The signature requirement is for a third-party publisher named Microsoft Corporation. A
        /// new instance is built on each Create call.
        /// </summary>
        private static SignatureCheckInfo CreateSignatureCheckInfo()
        {
            return SignatureCheckInfo.ForThirdParty("Microsoft Corporation");
        }
    }
}
