/*
 * Fetches a login URL from the launcher through the message broker and opens it with the URI
 * opener, optionally appending extra parameters. Open sends a GET for "/login-urls", and the reply
 * arrives in HandleResponse through the broker callback. HandleResponse reports Error on NotFound
 * or when no URL comes back. Otherwise it keeps the connection open, opens the URL and reports
 * Success. Each outcome passes the response's status code to the callback.
 */
using System;
using System.Linq;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;

namespace Dalrotia.OE.UiCore
{
    public class LoginUrlsHandler : ConnectWebAccessorBase, IConnectWebAccessor
    {
        public LoginUrlsHandler(IAcpMessageBroker messageBroker, IUriOpener uriOpener) : base(messageBroker, uriOpener)
        {

        }

        public void Open(ConnectWebParameters parameters)
        {
            // Passes a no-op callback, so the outcome and status code are discarded.
            Open(parameters, (result,statusCode) => { });
        }
        public void Open(ConnectWebParameters parameters, Action<ConnectWebOpenResult, System.Net.HttpStatusCode> onFinished)
        {
            var request = Request.Create("GET", "launcher", "/login-urls");

            MessageBroker.DispatchRequest<LoginUrls>(request, collectionResponse => { HandleResponse(collectionResponse, onFinished, parameters); });
        }

        private void HandleResponse(CollectionResponse<LoginUrls> collectionResponse, Action<ConnectWebOpenResult, System.Net.HttpStatusCode> onFinished, ConnectWebParameters parameters)
        {
            if (collectionResponse.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                onFinished(ConnectWebOpenResult.Error, collectionResponse.StatusCode);
                return;
            }

            // Only the first returned entry is used; a null payload, null data or empty list all
            // lead to the Error branch below.
            var resource = collectionResponse.Payload?.Data?.FirstOrDefault();
            if (resource == null)
            {
                onFinished(ConnectWebOpenResult.Error, collectionResponse.StatusCode);
                return;
            }

            KeepConnectionOpen();
            UriOpener.OpenUri(AddXaParameter(resource.Attributes.Url, parameters));
            onFinished(ConnectWebOpenResult.Success, collectionResponse.StatusCode);
        }

        private string AddXaParameter(string loginUrl, ConnectWebParameters parameters)
        {
            // Null parameters or null XaParams leave the login URL unchanged.
            if (parameters?.XaParams != null)
                return AddParameters(loginUrl, parameters.XaParams);
            else
                return loginUrl;
        }
    }
}
