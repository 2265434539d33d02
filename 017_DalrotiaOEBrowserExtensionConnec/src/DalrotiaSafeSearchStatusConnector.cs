/*
 * Reports status of the "safesearch" browser extension for Chrome and Firefox, with one monitor
 * per browser built from the session user's product info and the service model's install checks.
 * It holds no per-user state, so removing a user's info is a no-op. The constructor runs logon
 * handling for the active session at once.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.BrowserExtensionConnector
{
    [Export(typeof(IServiceStatusProvider))]
    [Export(typeof(DalrotiaSafeSearchStatusConnector))]
    public partial class DalrotiaSafeSearchStatusConnector : BrowserExtensionConnector, IServiceStatusProvider
    {
        [ImportingConstructor]
        public DalrotiaSafeSearchStatusConnector(
            IProductInfoFactory productInfoFactory,
            IDesktopApplications desktopApplications,
            ISessionManager sessionManager, IManifestReader manifestReader)
            :
            base(
                desktopApplications,
                "safesearch",
                sessionManager,
                productInfoFactory,
                manifestReader)
        {
            // Treats the session already active at construction as if it had just logged on.
            OnLogOn(this, new SessionChangedEventArgs(sessionManager.GetActiveSession()));
        }

        public string ServiceName => null;

        protected override Dictionary<Browser, IExtensionStatusMonitor> CreateExtensionMonitors(ServiceModel serviceModel, Session userSession)
        {
            // A new two-entry dictionary is built on each call, with monitors only for Chrome and
            // Firefox.
            return new Dictionary<Browser, IExtensionStatusMonitor>
            {
                {Browser.Chrome, CreateExtensionMonitor( serviceModel.InstallChecks, "chromeExtension", GetChromeProductInfo(userSession.UserSid), userSession) },                                
                { Browser.Firefox, CreateExtensionMonitor( serviceModel.InstallChecks, "firefoxExtension", GetFirefoxProductInfo(userSession.UserSid), userSession) },
            };
        }

        /// <summary>
        /// No per-user data is kept here, so there is nothing to remove.
        /// </summary>
        protected override void RemoveExtensionInfo(string userSid)
        {
        }

        public string GetInstallLocation() => null;
    }
}
