/*
 * Builds the deployment object for a product based on the kind of its info. Browser extensions get
 * a deployment that drives per-browser extension deployers. Apps get a deployment with a
 * downloader, an installer and, for some prototypes, a license applier. The tracker, authorization
 * context and signature checker given to the factory are shared with what it builds, while
 * downloaders, copy clients and message receivers are created fresh on each call.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

using Dalrotia.Connect.Installer.Deployment.App;
using Dalrotia.Connect.Installer.Deployment.Extension;
using Dalrotia.Connect.Installer.Deployment.Licensing;
using Dalrotia.Connect.Installer.Security;
using Dalrotia.Connect.Installer.Utility;
using Dalrotia.Connect.Installer.REST;

namespace Dalrotia.Connect.Installer.Deployment
{
    public class ProductDeploymentFactory : IProductDeploymentFactory
    {
        private readonly IPackageSignatureChecker packageSignatureChecker;
        private readonly IAuthorizationContext authorizationContext;
        private readonly IDeploymentTracker deploymentTracker;

        public ProductDeploymentFactory(
            IPackageSignatureChecker packageSignatureChecker,
            IAuthorizationContext authorizationContext,
            IDeploymentTracker deploymentTracker)
        {
            this.deploymentTracker = deploymentTracker;
            this.authorizationContext = authorizationContext;
            this.packageSignatureChecker = packageSignatureChecker;
        }

        public IProductDeployment Create(IProductInfo productInfo)
        {
            // Cases are tried in order, so info that implements both interfaces is treated as a
            // browser extension. Anything that matches neither reaches the exception below.
            switch (productInfo)
            {
                case IBrowserExtensionInfo browserExtensionInfo:
                    var extensionDeployers = CreateExtensionDeployers(browserExtensionInfo);

                    return new BrowserExtensionDeployment(browserExtensionInfo, deploymentTracker, extensionDeployers);

                case IAppInfo appInfo:
                    // Each app deployment gets its own downloader with its own cache object and
                    // MaxAttempts set to 10.
                    var appDownloader = new FileDownloader.FileDownloader(new SomeDownloadCache())
                    {
                        MaxAttempts = 10
                    };
                    var appInstaller =
                        new AppInstaller(new AppInstallerMessageReceiver(), authorizationContext, packageSignatureChecker);
                    // This may be null, because only Pas and Vpn get a license applier.
                    var licenseApplier = GetLicenseApplier(appInfo);

                    return new AppDeployment(
                        appInfo,
                        appDownloader,
                        appInstaller,
                        licenseApplier,
                        deploymentTracker,
                        authorizationContext);
            }

            throw new Exception($"Unable to create {nameof(IProductDeployment)}, type of {nameof(productInfo)} is not known.");
        }

        /// <summary>
        /// Adds one deployer for each browser that qualifies when the factory runs, each with its
        /// own elevated copy client. If neither browser qualifies, the list is empty.
        /// </summary>
        private List<IExtensionDeployer> CreateExtensionDeployers(IBrowserExtensionInfo browserExtensionInfo)
        {
            var deployers = new List<IExtensionDeployer>();

            if (browserExtensionInfo.CanBeInstalledForChrome())
            {
                deployers.Add(new ChromeExtensionDeployer(
                    new ElevatedCopyClient(authorizationContext, new AppInstallerMessageReceiver())));
            }

            if (browserExtensionInfo.CanBeInstalledForFirefox())
            {
                deployers.Add(new FirefoxExtensionDeployer(
                    new FileDownloader.FileDownloader(new SomeDownloadCache()) {MaxAttempts = 10},
                    new ElevatedCopyClient(authorizationContext, new AppInstallerMessageReceiver())));
            }

            return deployers;
        }

        private ILicenseApplier GetLicenseApplier(IAppInfo appInfo)
        {
            var applierStartInfo = GetApplierProcessStartInfo(appInfo.Prototype);
            var tokenPath = GetTokenDestinationPath(appInfo.Prototype);
            // An applier needs both a process to run and a token file path, so a prototype missing
            // either gets none.
            if (applierStartInfo == null || tokenPath == null)
            {
                return null;
            }

            return new TokenBasedLicenseApplier(
                appInfo.Prototype,
                BackendApi.Instance,
                new ElevatedAccountInfoWriter(tokenPath, authorizationContext, new AppInstallerMessageReceiver()),
                new AccountInfoApplier(applierStartInfo));
        }

        private ProcessStartInfo GetApplierProcessStartInfo(AppPrototype appPrototype)
        {
            switch (appPrototype)
            {
                case AppPrototype.Pas:
                    // For Pas, the license is applied by asking launchctl to start a named job.
                    return new ProcessStartInfo
                    {
                        FileName = "launchctl",
                        Arguments = "start com.dalrotia.servicehub.license"
                    };

                case AppPrototype.Vpn:
                    // The script path is wrapped in quotes because it contains spaces; without
                    // them, sh would split it into several arguments.
                    return new ProcessStartInfo
                    {
                        FileName = "sh",
                        Arguments =
                            "\"/Applications/Dalrotia Phantom VPN.app/Contents/Resources/apply_license.sh\""
                    };

                // Other prototypes have no license step.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Handles the same prototypes as GetApplierProcessStartInfo, so both methods return null
        /// for the same prototypes.
        /// </summary>
        private string GetTokenDestinationPath(AppPrototype appPrototype)
        {
            switch (appPrototype)
            {
                case AppPrototype.Pas:
                    return "/Library/Application Support/Dalrotia/MyDalrotia/account.json";
                case AppPrototype.Vpn:
                    return "/Library/Application Support/Dalrotia/VPN/account.json";
                default:
                    return null;
            }
        }
    }
}
