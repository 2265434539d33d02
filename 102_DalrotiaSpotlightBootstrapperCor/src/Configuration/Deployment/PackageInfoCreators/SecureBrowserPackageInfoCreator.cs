/*
 * Describes an optional browser package and also reports, through
 * ISecureBrowserInstallationResult, whether that package was installed during this run. Create
 * wires three callbacks into InstallInfo. GetArguments reads the stored install decision when
 * arguments are requested. PreInstallAction writes campaign values to the 32-bit registry view.
 * PostInstallAction clears the decision and records whether the outcome was Success. Because the
 * decision is cleared in the post-install callback, it only affects arguments requested before
 * that callback runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageInfoCreators.SecureBrowser;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper.SecureBrowser;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.WindowsRegistry;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageInfoCreators
{
    /// <summary>
    /// Exported under two contracts. WasInstalledInCurrentSession only means something to readers
    /// that hold the same instance that ran the post-install callback.
    /// </summary>
    [ExportEx(typeof(IPackageInfoCreator))]
    [ExportEx(typeof(ISecureBrowserInstallationResult))]
    public class SecureBrowserPackageInfoCreator : DalrotiaPackageInfoCreator, IPackageInfoCreator, ISecureBrowserInstallationResult
    {
        private readonly IRegistry _registry;
        private readonly IInstallDecision _installDecision;
        /// <summary>
        /// Stays false until OnBrowserInstallationFinished runs, and is then overwritten on every
        /// completion.
        /// </summary>
        public bool WasInstalledInCurrentSession { get; private set; }

        public SecureBrowserPackageInfoCreator(IRegistry registry, IInstallDecision installDecision)
        {
            _registry = registry;
            _installDecision = installDecision;
        }

        /// <summary>
        /// Detection comes from the shared SecureBrowserDetector. The exit-code dictionary is
        /// empty, so no installer codes get a custom mapping here. The package is marked Optional.
        /// </summary>
        public PackageInfo Create(BackendEnvironment environment, RunMode runMode)
        {
            var packageInfo = new Engine.Configuration.ApplicationPackageInfo
            {
                PackageId = "browser",
                DetectionInfo = SecureBrowserDetector.DetectionInfo,
                WhenInstalled = DeployAction.Ignore,
                RepairType = Engine.Configuration.RepairType.None,
                DownloadInfo = new DownloadInfo(new Uri("https://cdn.browser-download.example/browser_setup.exe"), 6000000),
                InstallInfo = new InstallInfo
                {
                    GetArguments = GetArguments,
                    AverageDuration = TimeSpan.FromMinutes(2),
                    ExitCodes = new ExitCodeDescriptionDictionary(),
                    InstallerType = InstallerType.InnoSetup,
                    RequiredCertificates = RequiredDalrotiaCertificates,
                    PreInstallAction = SetCampaignDetails,
                    PostInstallAction = OnBrowserInstallationFinished
                },
                HasGlobalUninstaller = false,
                IsSystemComponent = false,
                Optional = true
            };

            return packageInfo;
        }

        /// <summary>
        /// Clears the decision whatever the outcome, so a later GetArguments call sees whatever Get
        /// returns after Clear. No tracking properties are added.
        /// </summary>
        private IEnumerable<TrackingProperty> OnBrowserInstallationFinished(OperationResult arg)
        {
            _installDecision.Clear();
            // Any outcome other than Success sets false. A failed later attempt therefore resets
            // an earlier true.
            WasInstalledInCurrentSession = arg.Outcome == OperationOutcome.Success;

            return Enumerable.Empty<TrackingProperty>();
        }

        /// <summary>
        /// Invoked through the GetArguments delegate, so the decision is read when install
        /// arguments are needed, not in Create. InstallAsDefaultBrowser adds " /make-default", and
        /// any other behavior leaves the base switches only.
        /// </summary>
        private string GetArguments()
        {
            var arguments = "/s /run_source=dalrotia_install_test";
            var optInToSetDefault = _installDecision.Get() == InstallBehavior.InstallAsDefaultBrowser;
            if (optInToSetDefault)
            {
                arguments += " /make-default";
            }

            return arguments;
        }

        /// <summary>
        /// Writes two string values before the installer starts. Using RegistryView.Registry32
        /// means that on 64-bit Windows they land in the WOW6432Node-redirected part of
        /// HKLM\SOFTWARE.
        /// </summary>
        private void SetCampaignDetails()
        {
            _registry.Write(@"HKEY_LOCAL_MACHINE\SOFTWARE\ASBCampaignData", "installSource", "sptl_new", RegistryView.Registry32);
            _registry.Write(@"HKEY_LOCAL_MACHINE\SOFTWARE\ASBCampaignData", "track", "T3", RegistryView.Registry32);
        }
    }
}
