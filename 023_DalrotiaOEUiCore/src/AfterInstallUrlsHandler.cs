/*
 * Opens the "/v2/afterinstall-urls" resource through the shared base accessor, optionally
 * reporting the result and HTTP status to a callback. It narrows the base's error test so that a
 * 400 reply is not treated as an error.
 */
using System;
using System.Net;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.Enums;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.UiCore
{
    public class AfterInstallUrlsHandler : ConnectWebAccessorBase, IConnectWebAccessor
    {
        public AfterInstallUrlsHandler(IAcpMessageBroker messageBroker, IUriOpener uriOpener) : base(messageBroker, uriOpener)
        {
        }

        public void Open(ConnectWebParameters parameters)
        {
            // The empty callback lets callers ignore the outcome while still going through the
            // two-argument overload.
            Open(parameters, (result, statusCode) => { });
        }

        public void Open(ConnectWebParameters parameters, Action<ConnectWebOpenResult, HttpStatusCode> onFinished)
        {
            base.Open("/v2/afterinstall-urls", parameters, onFinished);
        }

        protected override bool IsResponseError(CollectionResponse<WinCore.Interface.Acp.ResourceTypes.PaymentUrls> collectionResponse)
        {
            // 400 is let through before the range test, so it returns false although it lies
            // outside 2xx; 404 returns true, 204 returns false.
            if (collectionResponse.StatusCode == HttpStatusCode.BadRequest)
            {
                return false;
            }

            return collectionResponse.StatusCode < HttpStatusCode.OK || collectionResponse.StatusCode >= HttpStatusCode.MultipleChoices;
        }
    }
}
