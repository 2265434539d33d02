/*
 * Chooses which browser extension install options to offer for a service. Only extension-type
 * install actions with a non-empty option list are considered. An option is kept when its browser
 * is installed and the service's extension is not yet enabled there for the active session's user.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.BrowserExtension;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    [Export(typeof(IBrowserInstallActionResolver))]
    public class BrowserInstallActionResolver : IBrowserInstallActionResolver
    {
        private readonly IBrowserExtensions browserExtensions;
        private readonly ISessionManager sessionManager;
        private readonly IBrowserInfo browserInfo;

        [ImportingConstructor]
        public BrowserInstallActionResolver(IBrowserExtensions browserExtensions, ISessionManager sessionManager, IBrowserInfo browserInfo)
        {
            this.browserExtensions = browserExtensions;
            this.sessionManager = sessionManager;
            this.browserInfo = browserInfo;
        }

        public List<ExtensionInstallOption> GetInstallationOptions(string serviceIdentifier, InstallActionData installActionData)
        {
            // Non-extension actions and null or empty option lists return a new empty list, so
            // callers never get null.
            if (installActionData.Type != InstallActionType.Extension ||
                installActionData.InstallOptions == null ||
                !installActionData.InstallOptions.Any())
            {
                return new List<ExtensionInstallOption>();
            }

            var extensionInstallOptions = new List<ExtensionInstallOption>();

            installActionData.InstallOptions.ForEach(
                option =>
                    {
                        // The installation check runs first, so the extension check and the
                        // active-session lookup are skipped for browsers that are not installed;
                        // the session is looked up again for each option.
                        if (browserInfo.IsBrowserInstalled(option.Browser.ToAcpBrowser())
                            &&
                            !browserExtensions.IsExtensionEnabled(
                                serviceIdentifier,
                                option.Browser.ToAcpBrowser(),
                                sessionManager.GetActiveSession().UserSid))
                        {
                            // Only Browser and Url are copied into a new option; the browser value
                            // is kept in its original form, and the ACP conversion is used just
                            // for the checks.
                            var extensionInstallOption = new ExtensionInstallOption
                                                             {
                                                                 Browser = option.Browser,
                                                                 Url = option.Url
                                                             };

                            extensionInstallOptions.Add(extensionInstallOption);
                        }
                    });

            return extensionInstallOptions;
        }
    }
}
