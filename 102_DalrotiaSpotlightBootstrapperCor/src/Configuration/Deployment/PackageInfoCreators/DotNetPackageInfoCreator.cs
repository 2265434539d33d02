/*
 * Describes the "dotnet" package: a framework prerequisite detected by a minimum version,
 * downloaded per backend environment and installed quietly without restart. Unlike the other
 * creators, it uses runMode, which sets the third flag of several exit code descriptions. The
 * class does not derive from the shared certificate base and supplies its own two root
 * certificates. The log location matches the setup's html and txt logs in the temp path by
 * wildcard.
 */
using System;
using System.IO;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Download;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageInfoCreators {
    [ExportEx(typeof(IPackageInfoCreator))]
    public class DotNetPackageInfoCreator : IPackageInfoCreator {
        private readonly IDotNetDownloadInfoProvider _dotNetDownloadInfoProvider;

        public DotNetPackageInfoCreator(IDotNetDownloadInfoProvider dotNetDownloadInfoProvider) {
            _dotNetDownloadInfoProvider = dotNetDownloadInfoProvider;
        }

        /// <summary>
        /// Every listed exit code is Failed. The third flag is false for 1602 and true for 1641,
        /// 3010 and 0x40010004, and it follows runMode for 1603, 5100 and the extra description
        /// with code -1. Example: with RunMode.StartAfterInstall, 1603 carries true; with any other
        /// mode it carries false.
        /// </summary>
        public PackageInfo Create(BackendEnvironment environment, RunMode runMode) {
            // The same minimum version, 4.6.2, is used for both detection and update detection.
            // When detection succeeds, deployment is skipped.
            var packageInfo = new ApplicationPackageInfo {
                PackageId = "dotnet",
                DetectionInfo = new DotNetDetectionInfo(new Version(4, 6, 2)),
                UpdateDetectionInfo = new DotNetDetectionInfo(new Version(4, 6, 2)),
                WhenInstalled = DeployAction.Skip,
                RepairType = RepairType.Reinstall,
                DownloadInfo = _dotNetDownloadInfoProvider.GetDownloadInfo(environment),
                InstallInfo = new InstallInfo {
                    Arguments = "/q /norestart",
                    AverageDuration = TimeSpan.FromMinutes(7.8),
                    ExitCodes = new ExitCodeDescriptionDictionary(new[] {
                        new ExitCodeDescription(1602, OperationOutcome.Failed, false),
                        new ExitCodeDescription(1603, OperationOutcome.Failed, runMode == RunMode.StartAfterInstall),
                        new ExitCodeDescription(1641, OperationOutcome.Failed, true),
                        new ExitCodeDescription(3010, OperationOutcome.Failed, true),
                        new ExitCodeDescription(5100, OperationOutcome.Failed, runMode == RunMode.StartAfterInstall),
                        new ExitCodeDescription(0x40010004, OperationOutcome.Failed, true)
                    }, new ExitCodeDescription(-1, OperationOutcome.Failed, runMode == RunMode.StartAfterInstall)),
                    SignatureCheckInfo = CreateSignatureCheckInfo(),
                    RequiredCertificates = new CertificateInfo[] {
                        new CertificateInfo(new System.Security.Cryptography.X509Certificates.X509Certificate2(Properties.Resources.Microsoft_Root_Certificate_Authority_2011), System.Security.Cryptography.X509Certificates.StoreName.Root),
                        new CertificateInfo(new System.Security.Cryptography.X509Certificates.X509Certificate2(Properties.Resources.Microsoft_Root_Certificate_Authority_2010), System.Security.Cryptography.X509Certificates.StoreName.Root)
                    },
                    LogFileLocation = new LogFileLocation(Path.GetTempPath(), "Microsoft .NET Framework*Setup*.html", "Microsoft .NET Framework*Setup*.txt"),
                    InstallerType = InstallerType.Net
                }
            };

            return packageInfo;
        }
        /// <summary>
        /// Builds a third-party signature check bound to the publisher name given here, as a new
        /// object on each call.
        /// </summary>
        private static SignatureCheckInfo CreateSignatureCheckInfo() {
            return SignatureCheckInfo.ForThirdParty("Microsoft Corporation");
        }
    }
}
