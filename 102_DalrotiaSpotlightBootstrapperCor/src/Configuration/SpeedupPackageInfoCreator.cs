/*
 * Builds the package description for an Inno Setup installer with package ID "speedup", and DryIoc
 * registers it as an IPackageInfoCreator export. Create reads four inherited base-class values.
 * GetDownloadDomain supplies the download host for the environment, and TwoLetterLanguage,
 * BundleId and DownloadSource are pasted into the installer command line. Unlike the other
 * creators that use an uninstall key, detection here needs an exact DisplayName match. The
 * exit-code table sorts the installer's return values into success and error outcomes.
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
    public class SpeedupPackageInfoCreator : BasePackageInfoCreator, IPackageInfoCreator
    {
        /// <summary>
        /// The culture provider and setup file name provider are passed unchanged to the base
        /// class, which is where the inherited language, bundle and download values used in Create
        /// come from.
        /// </summary>
        public SpeedupPackageInfoCreator(ICurrentCultureProvider currentCultureProvider, ISetupFileNameInfoProvider setupFileNameInfoProvider)
            : base(currentCultureProvider, setupFileNameInfoProvider)
        { }

        public int Order
        {
            get
            {
                return 3;
            }
        }

        /// <summary>
        /// The detection pattern is anchored at both ends, so only a DisplayName of exactly
        /// "Dalrotia System Speedup" matches, and a longer name containing it does not. BundleId
        /// and DownloadSource are inserted unconditionally, unlike the updater's optional parts.
        /// Empty values therefore still emit "/bundle=" and "/download=" with nothing after the
        /// equals sign. "/OTC=" and "/EMAIL=" are always passed empty. With TwoLetterLanguage "en",
        /// the language switch reads "/LANGUAGE=en".
        /// </summary>
        public PackageInfo Create(BackendEnvironment environment)
        {
            // In the exit-code table, 0 is success. Codes 1 through 7 are errors, and 8 is also an
            // error but with the second flag true. The successful 1000-range codes are 1001 and
            // 1007–1014 without 1010. The successful 1100-range codes are 1101–1128 without
            // 1105–1107 and 1110. Code 1641 is success with the second flag true. Any code missing
            // from this dictionary is handled by code that reads InstallInfo, not here.
            return new ApplicationPackageInfo()
            {
                PackageId = "speedup",
                DetectionInfo = new UninstallKeyDetectionInfo(RegistryHive.LocalMachine, "DisplayName", new Regex("^Dalrotia System Speedup$")),
                DownloadInfo = new DownloadInfo(new Uri($"https://{GetDownloadDomain(DownloadServer.Download, environment)}/download/speedup-windows/quaneto.exe"), 27801088L),
                InstallInfo = new InstallInfo()
                {
                    Arguments = $"/install /OTC= /EMAIL= /VERYSILENT /SUPPRESSMSGBOXES /LANGUAGE={TwoLetterLanguage} /NOSTART /NORESTART /bundle={BundleId} /download={DownloadSource} /Spotlight",
                    AverageInstallTime = TimeSpan.FromSeconds(40),
                    ExitCodes = new Dictionary<int, ExitCodeDescription>()
                    {
                        { 0, new ExitCodeDescription(InstallationOutcome.Successful, false) },
                        { 1, new ExitCodeDescription(InstallationOutcome.Error, false) },
                        { 2, new ExitCodeDescription(InstallationOutcome.Error, false) },
                        { 3, new ExitCodeDescription(InstallationOutcome.Error, false) },
                        { 4, new ExitCodeDescription(InstallationOutcome.Error, false) },
                        { 5, new ExitCodeDescription(InstallationOutcome.Error, false) },
                        { 6, new ExitCodeDescription(InstallationOutcome.Error, false) },
                        { 7, new ExitCodeDescription(InstallationOutcome.Error, false) },
                        { 8, new ExitCodeDescription(InstallationOutcome.Error, true) },

                        { 1001, new ExitCodeDescription(InstallationOutcome.Successful, false) },
                        { 1007, new ExitCodeDescription(InstallationOutcome.Successful, false) },
                        { 1008, new ExitCodeDescription(InstallationOutcome.Successful, false) },
                        { 1009, new ExitCodeDescription(InstallationOutcome.Successful, false) },
                        { 1011, new ExitCodeDescription(InstallationOutcome.Successful, false) },
                        { 1012, new ExitCodeDescription(InstallationOutcome.Successful, false) },
                        { 1013, new ExitCodeDescription(InstallationOutcome.Successful, false) },
                        { 1014, new ExitCodeDescription(InstallationOutcome.Successful, false) },

                        { 1101, new ExitCodeDescription(InstallationOutcome.Successful, false) },
                        { 1102, new ExitCodeDescription(InstallationOutcome.Successful, false) },
                        { 1103, new ExitCodeDescription(InstallationOutcome.Successful, false) },
                        { 1104, new ExitCodeDescription(InstallationOutcome.Successful, false) },
                        { 1108, new ExitCodeDescription(InstallationOutcome.Successful, false) },
                        { 1109, new ExitCodeDescription(InstallationOutcome.Successful, false) },
                        { 1111, new ExitCodeDescription(InstallationOutcome.Successful, false) },
                        { 1112, new ExitCodeDescription(InstallationOutcome.Successful, false) },
                        { 1113, new ExitCodeDescription(InstallationOutcome.Successful, false) },
                        { 1114, new ExitCodeDescription(InstallationOutcome.Successful, false) },
                        { 1115, new ExitCodeDescription(InstallationOutcome.Successful, false) },
                        { 1116, new ExitCodeDescription(InstallationOutcome.Successful, false) },
                        { 1117, new ExitCodeDescription(InstallationOutcome.Successful, false) },
                        { 1118, new ExitCodeDescription(InstallationOutcome.Successful, false) },
                        { 1119, new ExitCodeDescription(InstallationOutcome.Successful, false) },
                        { 1120, new ExitCodeDescription(InstallationOutcome.Successful, false) },
                        { 1121, new ExitCodeDescription(InstallationOutcome.Successful, false) },
                        { 1122, new ExitCodeDescription(InstallationOutcome.Successful, false) },
                        { 1123, new ExitCodeDescription(InstallationOutcome.Successful, false) },
                        { 1124, new ExitCodeDescription(InstallationOutcome.Successful, false) },
                        { 1125, new ExitCodeDescription(InstallationOutcome.Successful, false) },
                        { 1126, new ExitCodeDescription(InstallationOutcome.Successful, false) },
                        { 1127, new ExitCodeDescription(InstallationOutcome.Successful, false) },
                        { 1128, new ExitCodeDescription(InstallationOutcome.Successful, false) },
                        { 1641, new ExitCodeDescription(InstallationOutcome.Successful, true) },
                    },
                    InstallerType = InstallerType.InnoSetup,
                },
                WhenInstalled = DeployAction.NoDeployment,
            };
        }
    }
}
