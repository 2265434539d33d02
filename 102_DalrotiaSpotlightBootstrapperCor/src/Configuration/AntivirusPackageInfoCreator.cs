/*
 * Describes how the antivirus package is found, fetched and installed, as one IPackageInfoCreator
 * exported to the DryIoc container. Create builds a fresh ApplicationPackageInfo on each call. The
 * download host and the culture segment come from BasePackageInfoCreator, so the environment
 * passed in and the current culture decide where the installer is fetched from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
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
    public class AntivirusPackageInfoCreator : BasePackageInfoCreator, IPackageInfoCreator
    {
        public AntivirusPackageInfoCreator(ICurrentCultureProvider currentCultureProvider, ISetupFileNameInfoProvider setupFileNameInfoProvider) : base(currentCultureProvider, setupFileNameInfoProvider)
        {
        }

        public int Order
        {
            // Fixed value 6; the creators in this document use 1, 2, 4, 6, 8 and 10.
            get { return 6; }
        }

        public PackageInfo Create(BackendEnvironment environment)
        {
            // Detection needs the LocalMachine DisplayName to equal one of four names exactly,
            // because the pattern is anchored at both ends. With culture "de-DE" the URI path ends
            // in "/win/de-de/" followed by a file name that repeats "de-de". The /INF path is
            // built from the folder of the executing assembly and wrapped in quotes, so a folder
            // with spaces stays one argument. Exit code 1000 is a plain success, 1012, 1042 and
            // 1043 are successes marked with the extra true flag, and 1044 is a failure with that
            // flag.
            return new ApplicationPackageInfo
            {
                PackageId = "antivirus",
                DetectionInfo = new UninstallKeyDetectionInfo(RegistryHive.LocalMachine, "DisplayName", new Regex("^(Dalrotia (Free Antivirus|Professional Security|Antivirus)|Antivirus Pro)$")),
                WhenInstalled = DeployAction.Skip,
                DownloadInfo = new DownloadInfo(new Uri("https://" + GetDownloadDomain(DownloadServer.Download, environment) + "/package/antivirus/win/" + FourLetterLanguage + "/dalrotia_antivirus_" + FourLetterLanguage + ".exe"), 207466104),
                InstallInfo = new InstallInfo
                {
                    Arguments = "/S /INF=\"" + Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "AntivirusSetup.Inf") + "\" /CONNECTLICENSE",
                    AverageInstallTime = TimeSpan.FromMinutes(2.5),
                    ExitCodes = new Dictionary<int, ExitCodeDescription>
                                {
                                    {1000, new ExitCodeDescription(InstallationOutcome.Success)},
                                    {1012, new ExitCodeDescription(InstallationOutcome.Success, true)},
                                    {1042, new ExitCodeDescription(InstallationOutcome.Success, true)},
                                    {1043, new ExitCodeDescription(InstallationOutcome.Success, true)},
                                    {1044, new ExitCodeDescription(InstallationOutcome.Failed, true)},
                                },
                    InstallerType = default(InstallerType)
                }
            };
        }
    }
}
