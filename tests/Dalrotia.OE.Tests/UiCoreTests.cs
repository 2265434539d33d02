/*
 * Checks the payment-page handler against an in-process broker. A backend resource returns the
 * page URL, a launcher resource records the action command, and a recording opener collects what
 * would be opened. The backend resource reads its answer status from a captured variable. The
 * second Open call therefore sees a failure without anything being registered again.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.UiCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
using Xunit;

namespace Dalrotia.OE.Tests
{
    public class UiCoreTests
    {
        // The payment page (licence purchase): its URL comes from the backend's /v2/payment-urls, the connection is kept
        // open for it, and a failed answer reports an error without opening anything.
        [Fact]
        public void PaymentPageOpensTheBackendUrl()
        {
            var broker = new AcpMessageBroker("launcher");
            var status = HttpStatusCode.OK;
            // The closure reads status on each request, so changing it below changes this
            // resource's answer.
            broker.RegisterResource(new ResourceLocation("backend", "/v2/payment-urls"), r => broker.HandleResponse(Response.CreateCollection(r.Id, status,
                new[] { new Resource<PaymentUrls> { Id = "1", Type = "payment-urls", Attributes = new PaymentUrls { Url = "https://127.0.0.1/buy?x=1" } } })));
            string command = null;
            // Records the command of whatever request reaches /actions.
            broker.RegisterResource(new ResourceLocation("launcher", "/actions"), r => command = new Request<Actions>(r).PayloadDataAttributes.Command);
            var opener = new Opener();
            var handler = new PaymentUrlsHandler(broker, opener);
            var results = new List<ConnectWebOpenResult>();

            // XaParams are appended to the URL. The URL already has a query, so src is joined with
            // '&' and its space is escaped as %20.
            handler.Open(new ConnectWebParameters { XaParams = new Dictionary<string, string> { { "src", "tray app" } } }, (result, code) => results.Add(result));
            status = HttpStatusCode.ServiceUnavailable;
            // With ServiceUnavailable the result is Error and nothing is opened, so Opened still
            // holds one URL.
            handler.Open(new ConnectWebParameters(), (result, code) => results.Add(result));

            Assert.Equal(new[] { ConnectWebOpenResult.Success, ConnectWebOpenResult.Error }, results.ToArray());
            Assert.Equal(new[] { "https://127.0.0.1/buy?x=1&src=tray%20app" }, opener.Opened);
            // The command is checked after both calls, so it holds whatever reached /actions last.
            Assert.Equal("keepConnectionOpen", command);
        }

        private class Opener : IUriOpener
        {
            public readonly List<string> Opened = new List<string>();

            /// <summary>
            /// Only this overload records; the others do nothing.
            /// </summary>
            public void OpenUri(string rawUri) => Opened.Add(rawUri);

            public void SetUriHandler(IUriHandler uriHandler) { }

            public void OpenUri(string rawUri, string target, string windowId, WindowPosition windowPosition) { }

            public void OpenConnectionErrorPage() { }

            public void SetLauncherReady(string target, string rawUri) { }
        }
    }
}
