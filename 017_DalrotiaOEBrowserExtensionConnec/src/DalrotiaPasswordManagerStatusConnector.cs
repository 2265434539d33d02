/*
 * Reports status of the "passm" browser extension for Chrome and Firefox, with one monitor per
 * browser built from the session user's product info and the service model's install checks. It
 * keeps no per-user data of its own, so removing a user's info does nothing. The constructor runs
 * logon handling for the active session at once.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.BrowserExtensionConnector
{
    [Export(typeof(IServiceStatusProvider))]
    [Export(typeof(DalrotiaPasswordManagerStatusConnector))]
    public partial class DalrotiaPasswordManagerStatusConnector : BrowserExtensionConnector, IServiceStatusProvider
    {
        [ImportingConstructor]
        public DalrotiaPasswordManagerStatusConnector(
            IProductInfoFactory productInfoFactory,
            IDesktopApplications desktopApplications,
            ISessionManager sessionManager,
            IManifestReader manifestReader)
            : base(desktopApplications, "passm", sessionManager, productInfoFactory, manifestReader)
        {
            // Treats the session already active at construction as if it had just logged on.
            OnLogOn(this, new SessionChangedEventArgs(sessionManager.GetActiveSession()));
        }

        public string ServiceName => null;

        protected override Dictionary<Browser, IExtensionStatusMonitor> CreateExtensionMonitors(ServiceModel serviceModel, Session userSession)
        {
            // Chrome and Firefox are the only browsers that get a monitor; a fresh dictionary is
            // built on each call.
            return new Dictionary<Browser, IExtensionStatusMonitor>
            {
                {
                    Browser.Chrome,
                    CreateExtensionMonitor(
                        serviceModel.InstallChecks,
                        "chromeExtension",
                        GetChromeProductInfo(userSession.UserSid),
                        userSession)
                },
                {   
                    Browser.Firefox,
                    CreateExtensionMonitor(
                        serviceModel.InstallChecks,
                        "firefoxExtension",
                        GetFirefoxProductInfo(userSession.UserSid),
                        userSession)
                }
            };
        }      

        /// <summary>
        /// Nothing is cached per user in this class, so there is nothing to drop.
        /// </summary>
        protected override void RemoveExtensionInfo(string userSid)
        {
        }

        public string GetInstallLocation() => null;
    }
}
