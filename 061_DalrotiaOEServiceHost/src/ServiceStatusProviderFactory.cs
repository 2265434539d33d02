/*
 * Picks and builds the status provider implementation for one service from its identifier and
 * install checks. Browser extension checks are tested first, then the antivirus identifier, and
 * every other service gets a desktop application connector.
 */
using System.Collections.Generic;
using System.Linq;
using Dalrotia.OE.AvConnector.Interface;
using Dalrotia.OE.BrowserExtension;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    using BrowserExtensionConnector = Dalrotia.OE.BrowserExtension.BrowserExtensionConnector;
    [System.ComponentModel.Composition.Export(typeof(IServiceStatusProviderFactory))]
    public class ServiceStatusProviderFactory : IServiceStatusProviderFactory
    {
        private readonly IDesktopApplications desktopApplications;
        private readonly ISessionManager sessionManager;
        private readonly IBrowserExtensions browserExtensions;
        private readonly IServiceModelListStorage serviceModelListStorage;

        [System.ComponentModel.Composition.ImportingConstructor]
        public ServiceStatusProviderFactory(IDesktopApplications desktopApplications, ISessionManager sessionManager, IChromeInfo chromeInfo, IFirefoxInfo firefoxInfo, IBrowserMonitor browserMonitor, IServiceModelListStorage serviceModelListStorage, IBrowserExtensions browserExtensions)
        {
            this.desktopApplications = desktopApplications;
            this.sessionManager = sessionManager;
            this.serviceModelListStorage = serviceModelListStorage;
            this.browserExtensions = browserExtensions;            
        }

        /// <summary>
        /// Order matters here: a service with a firefoxExtension or chromeExtension check gets the
        /// browser extension connector even if its identifier is antivirus. The event tracker
        /// receives the types of all its install checks, for example [chromeExtension,
        /// firefoxExtension].
        /// </summary>
        public IServiceStatusProvider Create(string serviceIdentifier, IEnumerable<InstallCheck> installChecks)
        {
            if (installChecks.Any(ic => ic.Type == "firefoxExtension" || ic.Type == "chromeExtension"))
            {
                return new BrowserExtensionConnector(serviceIdentifier, browserExtensions, sessionManager, new BrowserExtensionEventTracker(serviceIdentifier,
                    OeMixpanelEventTracker.Instance, serviceModelListStorage, installChecks.Select(ic => ic.Type).ToList()));
            }

            if (serviceIdentifier == "antivirus")
            {
                // The antivirus provider is not built here; it is resolved from the composition
                // container as the exported IAvConnector.
                return (IAvConnector)DiContainer.CompositionContainer.GetExportedValue<IAvConnector>();
            }
            return new DesktopApplicationConnector(desktopApplications, serviceIdentifier, sessionManager);
        }
    }
}
