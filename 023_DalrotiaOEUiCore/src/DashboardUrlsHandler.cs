/*
 * Opens the "/v2/dashboard-urls" resource through the shared base accessor; with no override here,
 * the base's own rules decide whether a response is an error.
 */
using System;
using System.Net;
using Dalrotia.Acp;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.UiCore
{
    public class DashboardUrlsHandler : ConnectWebAccessorBase, IConnectWebAccessor
    {
        public DashboardUrlsHandler(IAcpMessageBroker messageBroker, IUriOpener uriOpener) : base(messageBroker, uriOpener)
        {
        }

        public void Open(ConnectWebParameters parameters)
        {
            // Callers that need neither the result nor the status get an empty callback and still
            // go through the two-argument overload.
            Open(parameters, (result, statusCode) => { });
        }

        public void Open(ConnectWebParameters parameters, Action<ConnectWebOpenResult, HttpStatusCode> onFinished)
        {
            base.Open("/v2/dashboard-urls", parameters, onFinished);
        }
    }
}
