/*
 * Builds the package description for the VPN product under id "vpn": registry detection, download
 * info chosen by backend environment, a silent InnoSetup install with optional language and bundle
 * switches, and uninstall timings. Create is the only entry point. It calls
 * GenerateInstallArguments once, so the install command line is fixed when Create runs and uses
 * the culture and bundle id of that moment. Both install and uninstall map exit code 1223 to
 * Success, so that code is not treated as a failure.
 */
using System;
using System.Text.RegularExpressions;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Download;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Core.Translation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageInfoCreators
{
    /// <summary>
    /// Registered through the DryIoc export attributes under the IPackageInfoCreator contract.
    /// </summary>
    [ExportEx(typeof(IPackageInfoCreator))]
    public class PhantomVpnPackageInfoCreator : DalrotiaPackageInfoCreator, IPackageInfoCreator
    {
        /// <summary>
        /// Injected collaborators. They are stored here and read only when Create runs, not during
        /// construction.
        /// </summary>
        private readonly ICurrentCultureProvider _currentCultureProvider;
        private readonly IBundleDetails _bundleDetails;
        private readonly IPhantomVpnDownloadInfoProvider _downloadInfoProvider;

        public PhantomVpnPackageInfoCreator(
            ICurrentCultureProvider currentCultureProvider,
            IBundleDetails bundleDetails,
            IPhantomVpnDownloadInfoProvider downloadInfoProvider)
        {
            _currentCultureProvider = currentCultureProvider;
            _bundleDetails = bundleDetails;
            _downloadInfoProvider = downloadInfoProvider;
        }

        /// <summary>
        /// Builds a fresh ApplicationPackageInfo on each call. Only DownloadInfo depends on the
        /// environment argument.
        /// </summary>
        public PackageInfo Create(BackendEnvironment environment, RunMode runMode)
        {
            // Detection matches any LocalMachine uninstall entry whose DisplayName starts with
            // "Dalrotia" and ends with "VPN". Anything may sit in between.
            var packageInfo = new Engine.Configuration.ApplicationPackageInfo
            {
                PackageId = "vpn",
                DetectionInfo = new UninstallKeyDetectionInfo(
                    Microsoft.Win32.RegistryHive.LocalMachine,
                    "DisplayName",
                    new Regex("^Dalrotia.*VPN$")),
                WhenInstalled = DeployAction.Ignore,
                RepairType = Engine.Configuration.RepairType.Modify,
                DownloadInfo = _downloadInfoProvider.GetDownloadInfo(environment),
                InstallInfo = new InstallInfo
                {
                    Arguments = GenerateInstallArguments(),
                    AverageDuration = TimeSpan.FromSeconds(11),
                    ExitCodes = new ExitCodeDescriptionDictionary(
                        new ExitCodeDescription(1223, OperationOutcome.Success, false)),
                    InstallerType = InstallerType.InnoSetup,
                    RequiredCertificates = RequiredDalrotiaCertificates
                },
                UninstallInfo = new UninstallInfo
                {
                    AverageDuration = TimeSpan.FromSeconds(10),
                    ExitCodes = new ExitCodeDescriptionDictionary(
                        new ExitCodeDescription(1223, OperationOutcome.Success, false))
                },
                IsSystemComponent = true
            };

            return packageInfo;
        }

        /// <summary>
        /// Computed eagerly inside Create, not through a GetArguments callback, so later culture or
        /// bundle changes do not reach this string. Example: language "enUS" and bundle id "b1"
        /// give "/S /LANG=enus /bundle=b1", and if both are empty the result is just "/S".
        /// </summary>
        private string GenerateInstallArguments()
        {
            var baseArguments = "/S";

            // Lowercased with the invariant culture so the switch text does not depend on the
            // machine's casing rules.
            var fourLetterLanguage = _currentCultureProvider.FourLetterLanguage.ToLowerInvariant();
            // An empty language leaves out the /LANG switch entirely instead of passing an empty
            // value.
            if (!string.IsNullOrEmpty(fourLetterLanguage))
            {
                baseArguments += " /LANG=" + fourLetterLanguage;
            }

            var bundleId = _bundleDetails.BundleId;
            // The bundle switch is added only when an id exists. The value is not quoted, so it is
            // passed exactly as stored.
            if (!string.IsNullOrEmpty(bundleId))
            {
                baseArguments += " /bundle=" + bundleId;
            }

            return baseArguments;
        }
    }
}
