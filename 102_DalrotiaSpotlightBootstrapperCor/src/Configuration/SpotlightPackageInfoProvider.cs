/*
 * Builds the "spotlight" Inno Setup package description, and DryIoc registers it as an
 * IPackageInfoCreator export. The download host, language and download source come from the
 * inherited base-class members. The backend environment shapes the result in three ways: it picks
 * the download domain, it adds an ACC switch to the installer arguments, and it is captured by the
 * pre-install action. That action hands the same environment to the injected environment helper.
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
    public class SpotlightPackageInfoProvider : BasePackageInfoCreator, IPackageInfoCreator
    {
        /// <summary>
        /// This field is only read inside the PreInstallAction lambda, so the helper must stay
        /// usable for as long as the returned PackageInfo might run that action.
        /// </summary>
        private readonly ISpotlightEnvironmentHelper _environmentHelper;

        public SpotlightPackageInfoProvider(ICurrentCultureProvider currentCultureProvider, ISetupFileNameInfoProvider setupFileNameInfoProvider, ISpotlightEnvironmentHelper environmentHelper)
            : base(currentCultureProvider, setupFileNameInfoProvider)
        {
            // The helper is stored, not used here, because SetEnvironment is deferred until
            // PreInstallAction is invoked.
            _environmentHelper = environmentHelper;
        }

        public int Order
        {
            get
            {
                return 7;
            }
        }

        /// <summary>
        /// DownloadInfo gets null as its third argument when DownloadSource is empty. Otherwise it
        /// gets a name built from that source, for example "web" gives
        /// "dalrotia_spotlight_setup_web.exe". "/ENVIRONMENT=ACC" is appended only for
        /// BackendEnvironment.Acc. Other environments leave a trailing space after the language
        /// switch. The lambda captures the environment parameter, so SetEnvironment later receives
        /// the value Create was called with.
        /// </summary>
        public PackageInfo Create(BackendEnvironment environment)
        {
            // DisplayName must start with "Dalrotia" and end with "Security", with anything in
            // between.
            return new ApplicationPackageInfo()
            {
                PackageId = "spotlight",
                DetectionInfo = new UninstallKeyDetectionInfo(RegistryHive.LocalMachine, "DisplayName", new Regex("^Dalrotia.*Security$")),
                DownloadInfo = new DownloadInfo(new Uri($"https://{GetDownloadDomain(DownloadServer.Download, environment)}/download/spotlight-windows/dalrotia_spotlight_setup.exe"), 7164744L, DownloadSource == string.Empty ? null : $"dalrotia_spotlight_setup_{DownloadSource}.exe"),
                InstallInfo = new InstallInfo()
                {
                    Arguments = $"/LOG /SP /VERYSILENT /SUPPRESSMSGBOXES /NORESTART /LANGUAGE={TwoLetterLanguage} {(environment == BackendEnvironment.Acc ? "/ENVIRONMENT=ACC" : string.Empty)}",
                    AverageInstallTime = TimeSpan.FromSeconds(10),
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
                    },
                    InstallerType = InstallerType.InnoSetup,
                },
                WhenInstalled = DeployAction.NoDeployment,
                PreInstallAction = () => { _environmentHelper.SetEnvironment(environment); }
            };
        }
    }
}
