/*
 * Describes the .NET Framework prerequisite as an application package. It has detection built from
 * version 4.6.2, a download chosen per backend environment by the injected provider, and a quiet
 * install. That install carries an exit code table, a publisher signature rule, two required root
 * certificates and setup log patterns in the temp folder. When the package is already installed
 * nothing is done, and no repair type is set.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Download;
using DryIocAttributes;
using Dalrotia.Spotlight.Bootstrapper.Core.Properties;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment
{
    [ExportEx(typeof(IPackageInfoCreator))]
    public class DotNetPackageInfoCreator : IPackageInfoCreator
    {
        private readonly IDotNetDownloadInfoProvider _dotNetDownloadInfoProvider;

        public DotNetPackageInfoCreator(IDotNetDownloadInfoProvider dotNetDownloadInfoProvider)
        {
            _dotNetDownloadInfoProvider = dotNetDownloadInfoProvider;
        }
        /// <summary>
        /// Every listed exit code and the default entry are marked Error. The run mode only decides
        /// couldRequireReboot for 1603, 5100 and the default entry, which is true exactly when
        /// runMode is Weak, so the same code is flagged differently in the two modes.
        /// </summary>
        public PackageInfo Create(BackendEnvironment environment, RunMode runMode)
        {
            return new ApplicationPackageInfo
            {
                PackageId = "dotnet",
                DetectionInfo = new DotNetDetectionInfo(new Version(4, 6, 2)),
                WhenInstalled = DeployAction.AlwaysDoNothing,
                RepairType = RepairType.None,
                DownloadInfo = _dotNetDownloadInfoProvider.GetDownloadInfo(environment),
                InstallInfo = new InstallInfo
                {
                    Arguments = "/q /norestart",
                    AverageDuration = TimeSpan.FromMinutes(7),
                    ExitCodes = new ExitCodeDescriptionDictionary(new[]
                    {
                        new ExitCodeDescription(1602, OperationOutcome.Error, couldRequireReboot: false),
                        new ExitCodeDescription(1603, OperationOutcome.Error, couldRequireReboot: runMode == RunMode.Weak),
                        new ExitCodeDescription(1641, OperationOutcome.Error, couldRequireReboot: true),
                        new ExitCodeDescription(3010, OperationOutcome.Error, couldRequireReboot: true),
                        new ExitCodeDescription(5100, OperationOutcome.Error, couldRequireReboot: runMode == RunMode.Weak),
                        new ExitCodeDescription(unchecked((int) 0x40010004), OperationOutcome.Error, couldRequireReboot: true),
                    }, defaultExitCode:new ExitCodeDescription(-1, OperationOutcome.Error, couldRequireReboot: runMode == RunMode.Weak)),
                    SignatureCheckInfo = CreateSignatureCheckInfo(),
                    RequiredCertificates = new[] { new CertificateInfo(new X509Certificate2(Resources.Microsoft_Root_Certificate_Authority_2011), StoreName.Root),
                        new CertificateInfo(new X509Certificate2(Resources.Microsoft_Root_Certificate_Authority_2010), StoreName.Root)},
                    LogFileLocation = new LogFileLocation(Path.GetTempPath(), "Microsoft .NET Framework*Setup*.html", "Microsoft .NET Framework*Setup*.txt"),
                    InstallerType = InstallerType.Default
                }
            };
        }

        /// <summary>
        /// The signature check is configured from the publisher name string alone, as a third-party
        /// signer, and is built anew on every Create call.
        /// </summary>
        private static SignatureCheckInfo CreateSignatureCheckInfo()
        {
            return SignatureCheckInfo.ForThirdParty("Microsoft Corporation");
        }
    }
}
