/*
 * Forwards deploy install requests to the deploy request sender. Whenever that sender raises a
 * deploy error, it opens the connection error page through the URI opener. Both Execute overloads
 * pass their arguments straight through, and the custom-property overload hands the dictionary on
 * unchanged.
 */
using Dalrotia.OE.WinCore.Interface.Utility;
using System.Collections.Generic;

namespace Dalrotia.OE.UiCore
{
    /// <summary>
    /// Instance of this class represents the executor for deploy install action
    /// </summary>
    public class DeployInstallActionExecutor : IInstallActionExecutor
    {
        private readonly IUriOpener uriOpener;
        private readonly IDeployRequestSender deployRequestSender;

        public DeployInstallActionExecutor(IUriOpener uriOpener, IDeployRequestSender deployRequestSender)
        {
            this.uriOpener = uriOpener;
            this.deployRequestSender = deployRequestSender;
            
            // The handler is attached once per instance and is never detached here, so it stays
            // registered for as long as the sender exists.
            this.deployRequestSender.OnDeployError += (sender, args) => this.uriOpener.OpenConnectionErrorPage();
        }

        public void Execute(string serviceIdentifier, string deploySource)
        {
            deployRequestSender.SendDeployRequest(serviceIdentifier, deploySource);
        }

        public void Execute(string serviceIdentifier, string deploySource, IDictionary<string, string> customProperties)
        {
            deployRequestSender.SendDeployRequest(serviceIdentifier, deploySource, customProperties);
        }
    }
}
