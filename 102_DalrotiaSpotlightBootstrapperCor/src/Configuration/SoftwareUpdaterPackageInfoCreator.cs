/*
 * Builds the package description for the updater MSI, and DryIoc registers it as an
 * IPackageInfoCreator export. The download host comes from the inherited GetDownloadDomain for the
 * given environment. The installer arguments are built from the inherited BundleId and
 * DownloadSource values. Nothing else in the result depends on the environment.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Core.Translation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using DryIocAttributes;

using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration
{
    [ExportEx(typeof(IPackageInfoCreator))]
    public class SoftwareUpdaterPackageInfoCreator : BasePackageInfoCreator, IPackageInfoCreator
    {
        public SoftwareUpdaterPackageInfoCreator(ICurrentCultureProvider currentCultureProvider, ISetupFileNameInfoProvider setupFileNameInfoProvider)
            : base(currentCultureProvider, setupFileNameInfoProvider)
        { }

        public int Order
        {
            get
            {
                return 5;
            }
        }

        /// <summary>
        /// Optional argument parts are appended, each with a leading space, only when they are
        /// non-empty. For example, BundleId "b1" with an empty DownloadSource gives
        /// "channel=release bundle=b1", and two empty values give just "channel=release". Exit code
        /// 1618 counts as successful like 0, but with the second ExitCodeDescription argument set
        /// to true.
        /// </summary>
        public PackageInfo Create(BackendEnvironment environment)
        {
            // Detection matches "Dalrotia Software Updater" anywhere in DisplayName, since the
            // pattern has no anchors.
            return new ApplicationPackageInfo()
            {
                PackageId = "updater",
                DetectionInfo = new UninstallKeyDetectionInfo(RegistryHive.LocalMachine, "DisplayName", new Regex("Dalrotia Software Updater")),
                DownloadInfo = new DownloadInfo(new Uri($"https://{GetDownloadDomain(DownloadServer.Download, environment)}/download/DalrotiaSoftwareUpdater/DalrotiaSoftwareUpdater.msi"), 63393792L),
                InstallInfo = new InstallInfo()
                {
                    Arguments = $"channel=release{(BundleId == string.Empty ? string.Empty : $" bundle={BundleId}")}{(DownloadSource == string.Empty ? string.Empty : $" download={DownloadSource}")}",
                    AverageInstallTime = TimeSpan.FromSeconds(30),
                    ExitCodes = new Dictionary<int, ExitCodeDescription>()
                    {
                        { 0, new ExitCodeDescription(InstallationOutcome.Successful, false) },
                        { 1618, new ExitCodeDescription(InstallationOutcome.Successful, true) },
                    },
                    InstallerType = InstallerType.Msi,
                },
                WhenInstalled = DeployAction.NoDeployment,
            };
        }
    }
}
