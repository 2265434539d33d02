using System.Globalization;
using System.Net;
using System.Reflection;
using System.Threading;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.Optimizer.Core.Common.Library.Acp;
using ServiceStack.Text;
using Xunit;

namespace Dalrotia.Optimizer.Tests
{
    public class AppInstancesResourceTests
    {
        // The launcher's link, as the host's ACP client holds it: the backend's answers reach the handler's broker.
        private class Launcher : IAcpClient
        {
            private readonly ResourceHandler _handler = new ResourceHandler();

            public Launcher(HttpStatusCode putStatus)
            {
                _handler.Connect("optimizer");
                var broker = (AcpMessageBroker)typeof(ResourceHandler).GetField("_messageBroker", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_handler);
                broker.RegisterResource(new Dalrotia.Acp.ResourceLocation("backend", "/v2/app-instances"), request => broker.HandleResponse(request.Verb == "GET"
                    ? Response.CreateCollection(request.Id, HttpStatusCode.OK, new[] { new Resource<JsonObject> { Id = "7", Type = "app-instances", Attributes = new JsonObject() } })
                    : Response.Create(request.Id, putStatus)));
            }

            public bool CheckConnection() => true;
            public bool Connect(string messageBrokerName, int delay = 0) => true;
            public void Disconnect() { }
            public bool Initialized() => true;
            public bool Connected() => true;
            public ResourceHandler ResourceHandler() => _handler;
            public CultureInfo LauncherCulture() => CultureInfo.InvariantCulture;
            public CancellationTokenSource ConnectCancellationToken() => new CancellationTokenSource();
        }

        [Fact]
        public void Update_refused_by_the_backend_is_not_reported_as_done()
        {
            Assert.True(new Launcher(HttpStatusCode.OK).UpdateAppInstances("optimizer", "{\"a\":1}"));
            Assert.False(new Launcher(HttpStatusCode.InternalServerError).UpdateAppInstances("optimizer", "{\"a\":1}"));
        }
    }
}
