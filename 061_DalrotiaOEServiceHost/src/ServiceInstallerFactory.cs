/*
 * Builds the installer for a service model. Browser extensions get a composite of a Chrome and a
 * Firefox extension installer, with ids taken from the model's install checks filtered by check
 * type. Every other service gets a ServiceInstaller assembled from fresh downloader and
 * batch-installer objects. The imported dependencies are stored only to be passed into these
 * installers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Dalrotia.OE.BrowserExtension;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    [Export(typeof(IServiceInstallerFactory))]
    public class ServiceInstallerFactory : IServiceInstallerFactory
    {
        private readonly IDesktopApplications desktopApplications;
        private readonly ISessionManager sessionManager;
        private readonly IMessageBroker messageBroker;
        private readonly IWindowsInstallerServiceHelper windowsInstallerServiceHelper;
        private readonly ISecureDirectoryCreator secureDirectoryCreator;
        private readonly IChromeInfo chromeInfo;
        private readonly IFirefoxInfo firefoxInfo;

        [ImportingConstructor]
        public ServiceInstallerFactory(
            IDesktopApplications desktopApplications, 
            ISessionManager sessionManager, 
            IMessageBroker messageBroker,
            IWindowsInstallerServiceHelper windowsInstallerServiceHelper,
            ISecureDirectoryCreator secureDirectoryCreator,
            IChromeInfo chromeInfo,
            IFirefoxInfo firefoxInfo)
        {
            this.desktopApplications = desktopApplications;
            this.sessionManager = sessionManager;
            this.messageBroker = messageBroker;
            this.windowsInstallerServiceHelper = windowsInstallerServiceHelper;
            this.secureDirectoryCreator = secureDirectoryCreator;
            this.chromeInfo = chromeInfo;
            this.firefoxInfo = firefoxInfo;
        }

        public IServiceInstaller Create(ServiceModel serviceModel)
        {
            // The browser-extension test looks at the install checks, not at the service
            // identifier.
            if (KnownServices.IsBrowserExtension(serviceModel.InstallChecks))
            {
                return CreateBrowserExtensionInstallers(serviceModel);
            }
            // Each call creates its own MultiFileDownloader, BatchInstaller and
            // ApplicationInstallerFactory, while DeviceInformation.Instance is shared.
            return new ServiceInstaller(messageBroker, new MultiFileDownloader(new FileDownloaderFactory()), new BatchInstaller(new ApplicationInstallerFactory(messageBroker, sessionManager, windowsInstallerServiceHelper)), desktopApplications, sessionManager, DeviceInformation.Instance, secureDirectoryCreator);
        }

        private IServiceInstaller CreateBrowserExtensionInstallers(ServiceModel serviceModel)
        {
            // The local named for Chrome holds the firefoxExtension values, which go to
            // FirefoxExtensionInstaller; the one named for Firefox holds the chromeExtension
            // values, which go to ChromeExtensionInstaller.
            IEnumerable<string> chromeBrowserExtensionIds = GetExtensionIds(serviceModel.InstallChecks, "firefoxExtension");
            IEnumerable<string> firefoxBrowserExtensionIds = GetExtensionIds(serviceModel.InstallChecks, "chromeExtension");
            return new CompositeBrowserExtensionInstaller(new List<IBrowserExtensionInstaller>
            {
                new ChromeExtensionInstaller(new RegistryAccess(), chromeInfo, firefoxBrowserExtensionIds.ToList()),
                new FirefoxExtensionInstaller(firefoxInfo, new FileDownloaderFactory(), new ZipFileHandler(), SystemIOWrapper.Instance, chromeBrowserExtensionIds.ToList()), 
            });
        }

        private IEnumerable<string> GetExtensionIds(IEnumerable<InstallCheck> installChecks, string typeName)
        {
            // Null install checks give an empty list, so each extension installer receives an
            // empty id list rather than null.
            if (installChecks == null)
            {
                return new List<string>();
            }
            // Type must match the given string exactly, and each Value is turned into a string
            // with ToString, so a null Value throws.
            return installChecks.Where(i => i.Type == typeName).Select(i => i.Value.ToString()).ToList();
        }
    }
}
