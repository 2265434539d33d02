/*
 * Opens the payment page by passing the "/v2/payment-urls" path to the base class's Open, which
 * does the work; the one-argument overload discards the outcome.
 */
using System;
using Dalrotia.Acp;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.UiCore
{
    public class PaymentUrlsHandler : ConnectWebAccessorBase, IConnectWebAccessor
    {
        public PaymentUrlsHandler(IAcpMessageBroker messageBroker, IUriOpener uriOpener) : base(messageBroker, uriOpener) { }

        public void Open(ConnectWebParameters parameters) => Open(parameters, delegate { });

        public void Open(ConnectWebParameters parameters, Action<ConnectWebOpenResult, System.Net.HttpStatusCode> onFinished) =>
            base.Open("/v2/payment-urls", parameters, onFinished);
    }
}
