/*
 * Holds the communicator calls that service connectors share: queueing a deploy request for a
 * service and sending a restart request. Both first check that the view model host, its
 * communicator proxy and the connection exist. If any of them is missing, they return without
 * doing anything.
 */
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.MiniGui
{
    using System;
    using System.Threading;

    public class ServiceConnectorBase
    {
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        /// <summary>
        /// Checks each link in order, so a null host or proxy gives false instead of a null
        /// reference.
        /// </summary>
        private static bool IsConnectedToCommunicator()
        {
            return ViewModelHost.Instance != null
                   && ViewModelHost.Instance.CommunicatorProxy != null
                   && ViewModelHost.Instance.CommunicatorProxy.IsConnectedToCommunicator;
        }

        protected void RequestInstallingTheServiceAsync(string serviceIdentifier)
        {
            // The request runs on a pool thread, so a caller on the UI thread is not blocked while
            // the message is sent.
            ThreadPool.QueueUserWorkItem(o => this.RequestInstallingTheService(serviceIdentifier));
        }

        private void RequestInstallingTheService(string serviceIdentifier)
        {
            if (!IsConnectedToCommunicator())
            {
                return;
            }

            var message = CommonMessages.GetServiceDeployRequestMessage(serviceIdentifier, null, null);

            var isRequestSent = false;
            try
            {
                // Uses the authenticated send when the user can authenticate and the
                // unauthenticated send otherwise. Only the Success flag of the result is kept.
                isRequestSent = ViewModelHost.Instance.CommunicatorProxy.CanUserAuthenticate()
                                    ? ViewModelHost.Instance.CommunicatorProxy.SendMessageWithAuthentication(message, null).Success
                                    : ViewModelHost.Instance.CommunicatorProxy.SendMessageWithoutAuthentication(message, null).Success;
            }
            catch (Exception e)
            {
                this.logger.Value.Warn(
                    "Could not request SVC.DEPLOY_REQUEST {0}",
                    e.Message);
            }

            // Both a thrown exception and an unsuccessful result reach this point and open the
            // connection error page. A missing connection returns earlier and shows no page.
            if (!isRequestSent)
            {
                DashboardAccessor.Instance.OpenConnectionErrorPage();
            }
        }

        protected void RequestRestartComputer()
        {
            if (!IsConnectedToCommunicator())
            {
                return;
            }

            LoggerFacade.GetCurrentClassLogger().Debug("RequestRestartComputer sent");
            var message = Message.CreateNotification("SVC.RESTART_REQUEST"); // the same id-less message; its constructor is protected now

            // Dispatched on the calling thread, unlike the deploy request, and no result is
            // checked.
            ViewModelHost.Instance.CommunicatorProxy.DispatchMessage(message, null);
        }
    }
}
