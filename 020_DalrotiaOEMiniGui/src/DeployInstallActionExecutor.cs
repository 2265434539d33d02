/*
 * Carries out the deploy kind of install action by asking the communicator to deploy a service.
 * Execute first checks the communicator connection; when it is down it only logs an error and
 * returns, so no error page appears. When connected, it sends a deploy request for the service
 * identifier through the request sender. A false result from the sender opens the dashboard's
 * connection error page.
 */
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Utility;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.MiniGui
{
    public class DeployInstallActionExecutor : IInstallActionExecutor
    {
        private readonly ICommunicatorClientProxy communicatorClientProxy;
        private readonly IDashboardAccessor dashboardAccessor;
        private readonly IDeployRequestSender deployRequestSender;

        private readonly Lazy<ILogger> logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        public DeployInstallActionExecutor(ICommunicatorClientProxy communicatorClientProxy, IDashboardAccessor dashboardAccessor, IDeployRequestSender deployRequestSender)
        {
            this.communicatorClientProxy = communicatorClientProxy;
            this.dashboardAccessor = dashboardAccessor;
            this.deployRequestSender = deployRequestSender;
        }

        public void Execute(InstallActionData installAction, string serviceIdentifier)
        {
            if (!communicatorClientProxy.IsConnectedToCommunicator)
            {
                logger.Value.Error("Can not execute install action. Could not request SVC.DEPLOY_REQUEST. Not connected to communicator.");
                return;
            }

            bool success = TrySendDeployRequest(serviceIdentifier);
            if (!success)
            {
                dashboardAccessor.OpenConnectionErrorPage();
            }
        }

        private bool TrySendDeployRequest(string serviceIdentifier)
        {
            // Only the service identifier is passed, with null as the first argument. The boolean
            // result decides whether Execute opens the connection error page.
            return deployRequestSender.SendDeployRequest(null, serviceIdentifier);
        }
    }
}
