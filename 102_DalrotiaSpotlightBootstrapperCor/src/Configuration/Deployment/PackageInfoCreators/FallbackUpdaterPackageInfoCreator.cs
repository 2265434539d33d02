/*
 * Describes the optional fallback updater package, detected by an uninstall registry entry whose
 * DisplayName equals the configured uninstall key name. Download info and update request
 * parameters come from injected providers. Install and uninstall both drive the same package
 * through Action arguments that register or remove the updater.
 */
using System;
using System.Text.RegularExpressions;
using Dalrotia.Spotlight.Bootstrapper.Engine;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Download;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.FallbackUpdater;
using Dalrotia.Spotlight.Bootstrapper.Core.UpdateBridge.CommandParamsFactories;
using DryIocAttributes;
using Microsoft.Win32;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageInfoCreators
{
    /// <summary>
    /// Internal, and discovered through its IPackageInfoCreator export; the certificate list comes
    /// from the DalrotiaPackageInfoCreator base.
    /// </summary>
    [ExportEx(typeof(IPackageInfoCreator))]
    internal class FallbackUpdaterPackageInfoCreator : DalrotiaPackageInfoCreator, IPackageInfoCreator
    {
        private readonly IFallbackUpdaterDownloadInfoProvider _downloadInfoProvider;
        private readonly IBootstrapperCommandParamsFactory _commandParamsFactory;
        /// <summary>
        /// Its Name is placed inside a regex anchored with ^ and $, so DisplayName must match it
        /// from start to end rather than merely contain it.
        /// </summary>
        private readonly IUninstallRegistryKey _uninstallRegistryKey;

        public FallbackUpdaterPackageInfoCreator(IFallbackUpdaterDownloadInfoProvider downloadInfoProvider, IBootstrapperCommandParamsFactory commandParamsFactory, IUninstallRegistryKey uninstallRegistryKey)
        {
            _downloadInfoProvider = downloadInfoProvider;
            _commandParamsFactory = commandParamsFactory;
            _uninstallRegistryKey = uninstallRegistryKey;
        }

        /// <summary>
        /// runMode only drives the WhenInstalled choice, and the backend environment only feeds the
        /// download info.
        /// </summary>
        public PackageInfo Create(BackendEnvironment environment, RunMode runMode)
        {
            // Interactive UI runs install the package even when it is already present, while every
            // other run mode skips it. Uninstall arguments are prepended to the uninstaller's own
            // command, and both install and uninstall pass AllowMultipleInstances=true. Update
            // requests use command parameters created for the fallbackupdater id.
            return new ApplicationPackageInfo
            {
                PackageId = "fallbackupdater",
                Optional = true,
                DetectionInfo = new UninstallKeyDetectionInfo(RegistryHive.LocalMachine, "DisplayName",
                    new Regex($"^{_uninstallRegistryKey.Name}$")),
                WhenInstalled = (runMode == RunMode.UiInteractive) ? DeployAction.Install : DeployAction.Skip,
                RepairType = RepairType.Full,
                DownloadInfo = _downloadInfoProvider.GetDownloadInfo(environment),
                InstallInfo = new InstallInfo
                {
                    Arguments = "Action=RegisterFallbackUpdater AllowMultipleInstances=true UnpackInCurrentDirectory=true",
                    AverageDuration = TimeSpan.FromSeconds(7),
                    InstallerType = InstallerType.Nsis,
                    RequiredCertificates = RequiredDalrotiaCertificates
                },
                HasGlobalUninstaller = true,
                UninstallInfo = new UninstallInfo
                {
                    AverageDuration = TimeSpan.FromSeconds(10),
                    Arguments = "Action=RemoveFallbackUpdater AllowMultipleInstances=true",
                    ArgumentsMode = UninstallInfo.ArgumentsAppendMode.Prepend
                },
                IsSystemComponent = true,
                UpdateInfo = new UpdateInfo
                {
                    UpdateRequestCommandParams = _commandParamsFactory.Create("fallbackupdater")
                }
            };
        }
    }
}
