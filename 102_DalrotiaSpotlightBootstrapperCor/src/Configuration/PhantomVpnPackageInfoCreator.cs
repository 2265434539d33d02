/*
 * Describes the VPN package, whose installer is fetched from the download server for the given
 * environment. It runs silently, with optional language and bundle arguments taken from
 * BasePackageInfoCreator.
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
    public class PhantomVpnPackageInfoCreator : BasePackageInfoCreator, IPackageInfoCreator
    {
        public PhantomVpnPackageInfoCreator(ICurrentCultureProvider currentCultureProvider, ISetupFileNameInfoProvider setupFileNameInfoProvider)
            : base(currentCultureProvider, setupFileNameInfoProvider)
        {
        }

        public int Order
        {
            // Fixed value 4, which falls between the connect client (2) and the antivirus package
            // (6) in this document.
            get { return 4; }
        }

        public PackageInfo Create(BackendEnvironment environment)
        {
            // Detection needs a LocalMachine DisplayName that starts with the vendor prefix and
            // ends in "VPN". Each optional argument is added, with its own leading space, only
            // when its value is not empty. Culture "de-DE" with bundle "b1" gives "/S /LANG=de-de
            // /bundle=b1", and the invariant culture with no bundle leaves just "/S". Exit codes 0
            // and 1223 are both plain successes without the extra flag.
            return new ApplicationPackageInfo
                   {
                       PackageId = "vpn",
                       DetectionInfo = new UninstallKeyDetectionInfo(RegistryHive.LocalMachine, "DisplayName", new Regex("^Dalrotia.*VPN$")),
                       WhenInstalled = DeployAction.Skip,
                       DownloadInfo = new DownloadInfo(new Uri("https://" + GetDownloadDomain(DownloadServer.Download, environment) + "/download/vpn-win/package/VpnInstaller.exe"), 7543928),
                       InstallInfo = new InstallInfo
                                     {
                                         Arguments = "/S" +
                                                     (FourLetterLanguage == string.Empty ? string.Empty : " /LANG=" + FourLetterLanguage) +
                                                     (BundleId == string.Empty ? string.Empty : " /bundle=" + BundleId),
                                         AverageInstallTime = TimeSpan.FromSeconds(15),
                                         ExitCodes = new Dictionary<int, ExitCodeDescription>
                                                     {
                                                         {0, new ExitCodeDescription(InstallationOutcome.Success)},
                                                         {1223, new ExitCodeDescription(InstallationOutcome.Success)},
                                                     },
                                         InstallerType = default(InstallerType)
                                     }
                   };
        }
    }
}
