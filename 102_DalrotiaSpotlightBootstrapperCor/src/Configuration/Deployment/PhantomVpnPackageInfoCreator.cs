/*
 * Describes the "vpn" package as an NSIS installer that is downloaded per backend environment, run
 * silently and checked against the shared certificates from the base class. Create assembles a
 * fresh description on each call. It takes download details from the download provider and install
 * arguments from GenerateInstallArguments, which reads the current language and bundle id at that
 * moment. A matching local machine uninstall entry marks the package as already present.
 */
using System;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Download;
using DryIocAttributes;
using Microsoft.Win32;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Core.Translation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using System.Text.RegularExpressions;
using Dalrotia.Spotlight.Bootstrapper.Engine;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment
{
    [ExportEx(typeof(IPackageInfoCreator))]
    public class PhantomVpnPackageInfoCreator : DalrotiaPackageInfoCreator, IPackageInfoCreator
    {
        private readonly ICurrentCultureProvider _currentCultureProvider;
        private readonly IBundleDetailsProvider _bundleIdProvider;
        private readonly IPhantomVpnDownloadInfoProvider _downloadInfoProvider;

        public PhantomVpnPackageInfoCreator(ICurrentCultureProvider currentCultureProvider, IBundleDetailsProvider bundleIdProvider, 
            IPhantomVpnDownloadInfoProvider downloadInfoProvider)
        {
            _currentCultureProvider = currentCultureProvider;
            _bundleIdProvider = bundleIdProvider;
            _downloadInfoProvider = downloadInfoProvider;
        }

        /// <summary>
        /// Nothing is cached here: download info is looked up for the given environment and the
        /// argument string is built anew. A later change to the culture or bundle id therefore only
        /// shows up in a later call.
        /// </summary>
        public PackageInfo Create(BackendEnvironment environment, RunMode runMode)
        {
            // Detection matches a local machine uninstall entry whose DisplayName starts with
            // "Dalrotia" and ends with "VPN". When such an entry exists, the install is skipped and
            // never repaired. Install and uninstall both treat exit code 1223 as success.
            var phantomVpn = new ApplicationPackageInfo
            {
                PackageId = "vpn",
                DetectionInfo = new UninstallKeyDetectionInfo(RegistryHive.LocalMachine, "DisplayName",
                    new Regex("^Dalrotia.*VPN$")),
                WhenInstalled = DeployAction.Skip,
                RepairType = RepairType.NoRepair,
                DownloadInfo = _downloadInfoProvider.GetDownloadInfo(environment),
                InstallInfo = new InstallInfo
                {
                    Arguments = GenerateInstallArguments(),
                    AverageDuration = TimeSpan.FromSeconds(15),
                    ExitCodes = new ExitCodeDescriptionDictionary(
                        new ExitCodeDescription(exitCodeValue: 1223, outcome: OperationOutcome.Success)),
                    InstallerType = InstallerType.Nsis,
                    RequiredCertificates = RequiredDalrotiaCertificates,
                },
                UninstallInfo = new UninstallInfo
                {
                    AverageDuration = TimeSpan.FromSeconds(10),
                    ExitCodes = new ExitCodeDescriptionDictionary(
                        new ExitCodeDescription(exitCodeValue: 1223, outcome: OperationOutcome.Success))
                },
                IsSystemComponent = true
            };

            return phantomVpn;
        }

        /// <summary>
        /// Begins with the silent switch and appends each optional part only when its value is
        /// non-empty. A language L and bundle B give "/S /LANG=L /bundle=B", and with both empty
        /// the result is just "/S".
        /// </summary>
        private string GenerateInstallArguments()
        {
            // /S is the NSIS silent switch, matching the InstallerType.Nsis set in Create.
            string arguments = "/S";

            string language = _currentCultureProvider.FourLetterLanguage;
            if (!String.IsNullOrEmpty(language))
            {
                arguments += " /LANG=" + language;
            }

            // A null or empty bundle id leaves the /bundle switch out, the same as for the
            // language above.
            string bundleId = _bundleIdProvider.GetBundleId();
            if (!String.IsNullOrEmpty(bundleId))
            {
                arguments += " /bundle=" + bundleId;
            }

            return arguments;
        }
    }
}
