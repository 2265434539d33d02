/*
 * Builds the deployment description for the spotlight package: how to detect an existing install,
 * where to download its setup, and how to run it silently and judge its exit code. Create puts
 * these into a new ApplicationPackageInfo for the given backend environment. The download host
 * comes from DalrotiaHostedPackageSettings and the command line from GenerateInstallArguments.
 * Language, download source and required certificates come from inherited members of
 * DalrotiaPackageInfoCreator.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
    using Dalrotia.Spotlight.Bootstrapper.Core.Translation;
    using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
    using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
    using DryIocAttributes;
    using Microsoft.Win32;

    /// <summary>
    /// Registers the class with the DryIoc container under IPackageInfoCreator, so it is resolved
    /// through that interface.
    /// </summary>
    [ExportEx(typeof(IPackageInfoCreator))]
    public class SpotlightPackageInfoProvider : DalrotiaPackageInfoCreator, IPackageInfoCreator
    {
        /// <summary>
        /// Hands both providers to the base class and keeps no state of its own.
        /// </summary>
        public SpotlightPackageInfoProvider(
            ICurrentCultureProvider currentCultureProvider,
            ISetupFileNameInfoProvider setupFileNameInfoProvider)
            : base(currentCultureProvider, setupFileNameInfoProvider)
        {
        }

        /// <summary>
        /// The environment changes two things: the host name in the download URL and whether the
        /// ACC switch is added to the install arguments. Since WhenInstalled is Nothing, a detected
        /// existing install leads to no deploy action.
        /// </summary>
        public PackageInfo Create(BackendEnvironment environment, RunMode runMode)
        {
            // Only exit code 0 counts as success. Codes missing from the table fall back to
            // Failure, and 8 differs from 1-7 only in its flag. The DisplayName regex matches any
            // HKLM uninstall entry that starts with "Dalrotia" and ends with "Security". The
            // download is expected to be 7164744 bytes. An empty DownloadSource passes a null file
            // name instead of a suffixed one.
            var spotlightPackageInfo = new ApplicationPackageInfo
            {
                PackageId = "spotlight",
                DetectionInfo = new UninstallKeyDetectionInfo(RegistryHive.LocalMachine, "DisplayName", new Regex("^Dalrotia.*Security$")),
                WhenInstalled = DeployAction.Nothing,
                DownloadInfo = new DownloadInfo(new Uri("https://" + DalrotiaHostedPackageSettings.GetPackageDomain(environment) + "/download/spotlight-windows/dalrotia_spotlight_setup.exe"), 7164744L, DownloadSource == string.Empty ? null : $"dalrotia_spotlight_setup_{DownloadSource}.exe"),
                InstallInfo = new InstallInfo
                {
                    Arguments = GenerateInstallArguments(environment),
                    AverageInstallTime = TimeSpan.FromSeconds(10),
                    ExitCodes = new ExitCodeDescriptionCollection(new ExitCodeDescription(InstallationOutcome.Failure, false))
                    {
                        SpecificExitCodes =
                            new Dictionary<int, ExitCodeDescription>
                            {
                                { 0, new ExitCodeDescription(InstallationOutcome.Success, false)
                                },
                                { 1, new ExitCodeDescription(InstallationOutcome.Failure, false)
                                },
                                { 2, new ExitCodeDescription(InstallationOutcome.Failure, false)
                                },
                                { 3, new ExitCodeDescription(InstallationOutcome.Failure, false)
                                },
                                { 4, new ExitCodeDescription(InstallationOutcome.Failure, false)
                                },
                                { 5, new ExitCodeDescription(InstallationOutcome.Failure, false)
                                },
                                { 6, new ExitCodeDescription(InstallationOutcome.Failure, false)
                                },
                                { 7, new ExitCodeDescription(InstallationOutcome.Failure, false)
                                },
                                { 8, new ExitCodeDescription(InstallationOutcome.Failure, true)
                                }
                            }
                    },
                    InstallerType = InstallerType.Inno,
                    RequiredCertificates = RequiredDalrotiaCertificates
                }
            };

            // Each call returns a newly built object, so callers cannot affect one another's
            // package info.
            return spotlightPackageInfo;
        }

        /// <summary>
        /// Builds the Inno Setup command line from fixed switches and then adds optional ones in a
        /// fixed order: language first, then environment.
        /// </summary>
        private string GenerateInstallArguments(BackendEnvironment environment)
        {
            // These switches run the installer silently with logging, without message boxes and
            // without restarting the machine.
            string defaultSpotlightArguments = "/LOG /SP /VERYSILENT /SUPPRESSMSGBOXES /NORESTART";
            // The language switch is left out when FourLetterLanguage is null or empty. For
            // example, a value of "abcd" gives "... /NORESTART /LANGUAGE=abcd".
            if (!string.IsNullOrEmpty(FourLetterLanguage))
            {
                defaultSpotlightArguments += $" /LANGUAGE={FourLetterLanguage}";
            }

            // Only Acc adds a switch. Every other environment uses the installer's default
            // environment.
            if (environment == BackendEnvironment.Acc)
            {
                defaultSpotlightArguments += $" /ENVIRONMENT=ACC";
            }

            return defaultSpotlightArguments;
        }
    }
}
