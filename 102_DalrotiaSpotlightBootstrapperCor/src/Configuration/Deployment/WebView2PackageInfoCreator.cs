/*
 * Builds the deployment description for the WebView2 runtime: Create ignores its environment and
 * run-mode arguments and returns a new optional ApplicationPackageInfo on each call. Detection,
 * download and installed-state behaviour are set in the initializer, then InstallInfo is attached
 * with silent-install arguments, exit-code outcomes, a third-party signature check, two root
 * certificates and a log file location in the temp folder.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Properties;
using Dalrotia.Spotlight.Bootstrapper.Engine;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIoc.Attributes;
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment
{
    [ExportEx(typeof(IPackageInfoCreator))]
    public class WebView2PackageInfoCreator : IPackageInfoCreator
    {
        public PackageInfo Create(BackendEnvironment environment, RunMode runMode)
        {
            // Detection reads the "pv" value under the EdgeUpdate client key, and the ".*" pattern
            // puts no limit on its content. DownloadInfo gets 1793816 as its second argument and
            // null as its third.
            var packageInfo = new ApplicationPackageInfo
            {
                PackageId = "webview2",
                Optional = true,
                DetectionInfo = new RegistryInfo(
                    "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\EdgeUpdate\\Clients\\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}",
                    "pv",
                    new Regex(".*")),
                WhenInstalled = DeployAction.None,
                RepairType = RepairType.NoRepair,
                DownloadInfo = new DownloadInfo(
                    new Uri("https://go.microsoft.com/fwlink/p/?LinkId=2124703"), // WebView2
                    1793816,
                    null)
            };


            // Five exit codes are mapped: 1602, 1603 and 5100 count as handled errors with no
            // reboot, while 1641 and 3010 count as success that requires a reboot. AverageDuration
            // is a fixed seven-minute estimate, and the log folder comes from Path.GetTempPath()
            // at the moment Create runs.
            packageInfo.InstallInfo = new InstallInfo
            {
                Arguments = "/silent /install",
                AverageDuration = TimeSpan.FromMinutes(7),
                ExitCodes = new ExitCodeDescriptionDictionary(
                    new ExitCodeDescription(
                        exitCode: 1602,
                        outcome: OperationOutcome.HandledError,
                        rebootRequired: false),
                    new ExitCodeDescription(
                        exitCode: 1603,
                        outcome: OperationOutcome.HandledError,
                        rebootRequired: false),
                    new ExitCodeDescription(
                        exitCode: 1641,
                        outcome: OperationOutcome.Success,
                        rebootRequired: true),
                    new ExitCodeDescription(
                        exitCode: 3010,
                        outcome: OperationOutcome.Success,
                        rebootRequired: true),
                    new ExitCodeDescription(
                        exitCode: 5100,
                        outcome: OperationOutcome.HandledError,
                        rebootRequired: false)),
                SignatureCheckInfo = CreateSignatureCheckInfo(),
                RequiredCertificates = new[]
                {
                    new CertificateInfo(
                        new X509Certificate2(Resources.Microsoft_Root_Certificate_Authority_2010),
                        StoreName.Root),
                    new CertificateInfo(
                        new X509Certificate2(Resources.Microsoft_Root_Certificate_Authority_2011),
                        StoreName.Root),
                },
                InstallerType = InstallerType.WebView2,

                LogFileLocation = new LogFileLocation(
                    folderAbsolutePath: Path.GetTempPath(),
                    logFileName: "msedge_installer.log")
            };

            // Each call returns a separate instance, so a caller can change it without affecting
            // later results.
            return packageInfo;
        }

        /// <summary>
        /// Expects the installer's signer company name to be "Microsoft Corporation" and uses the
        /// third-party check mode.
        /// </summary>
        private static SignatureCheckInfo CreateSignatureCheckInfo()
        {
            return SignatureCheckInfo.ForThirdParty(expectedCompanyName: "Microsoft Corporation");
        }
    }
}
