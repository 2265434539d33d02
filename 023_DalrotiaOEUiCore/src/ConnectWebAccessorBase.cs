// The base of the web-page accessors (dashboard, payment, after-install, login URLs); first commit lacks it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Dalrotia.Acp;
using Dalrotia.Acp.Extensions;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;

namespace Dalrotia.OE.UiCore
{
    /// <summary>Asks the backend for a page's URL (a urls resource) and opens it.</summary>
    public abstract class ConnectWebAccessorBase
    {
        protected ConnectWebAccessorBase(IAcpMessageBroker messageBroker, IUriOpener uriOpener)
        {
            MessageBroker = messageBroker;
            UriOpener = uriOpener;
        }

        protected IAcpMessageBroker MessageBroker { get; private set; }

        protected IUriOpener UriOpener { get; private set; }

        /// <summary>GETs the backend's urls resource at path and opens its first URL with the parameters' extra arguments.</summary>
        protected void Open(string path, ConnectWebParameters parameters, Action<ConnectWebOpenResult, HttpStatusCode> onFinished)
        {
            MessageBroker.DispatchRequest<PaymentUrls>(Request.Create("GET", "backend", path), response =>
            {
                var url = IsResponseError(response) ? null : response.Payload?.Data?.FirstOrDefault()?.Attributes?.Url;
                if (string.IsNullOrEmpty(url))
                {
                    onFinished(ConnectWebOpenResult.Error, response.StatusCode);
                    return;
                }

                KeepConnectionOpen();
                UriOpener.OpenUri(AddParameters(url, parameters?.XaParams));
                onFinished(ConnectWebOpenResult.Success, response.StatusCode);
            });
        }

        protected virtual bool IsResponseError(CollectionResponse<PaymentUrls> collectionResponse)
        {
            return !collectionResponse.StatusCode.IsSuccess();
        }

        /// <summary>Asks the service host to keep the backend connection open while the user is on the page (its /actions command).</summary>
        protected void KeepConnectionOpen()
        {
            MessageBroker.DispatchRequest(Request.Create("POST", "launcher", "/actions", new Resource<Actions> { Type = "actions", Attributes = new Actions { Command = "keepConnectionOpen" } }), response => { });
        }

        /// <summary>Appends the parameters to the URL's query, escaped.</summary>
        protected static string AddParameters(string url, Dictionary<string, string> parameters)
        {
            if (parameters == null || parameters.Count == 0)
            {
                return url;
            }

            var query = string.Join("&", parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? string.Empty)));
            return url + (url.Contains("?") ? "&" : "?") + query;
        }
    }
}
