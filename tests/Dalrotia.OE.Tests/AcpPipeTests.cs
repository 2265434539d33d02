/*
 * Checks the ACP named-pipe link between a service-side broker and a tray-side broker. Each broker
 * serves one resource that answers with its own location. After the tray's adapter connects and
 * shakes hands, each side's resources become registered on the other broker, and a GET from either
 * side must return the other side's path. Cleanup runs in finally, so the pipe is released even
 * when an assertion fails.
 */
using System;
using System.Net;
using System.Threading;
using Dalrotia.Acp;
using Dalrotia.Acp.Endpoints.NamedPipe;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Xunit;

namespace Dalrotia.OE.Tests
{
    public class AcpPipeTests
    {
        // The service's ACP pipe (018's NamedPipeListenerFactory → 024's AcpNamedPipeListener) and the tray's endpoint
        // (001's NamedPipeAdapter, as 081 starts it): handshake, then each side reaches the other's resources.
        [Fact]
        public void TrayAndServiceReachEachOthersResourcesOverTheAcpPipe()
        {
            // A fresh pipe name per run keeps runs from meeting each other's pipes.
            var pipe = "oe-acp-" + Guid.NewGuid().ToString("N");
            var service = Serve(new AcpMessageBroker("launcher"), "/apps");
            var server = new NamedPipeServer(new NamedPipeListenerFactory(pipe, null, null, service, null, false, true));
            server.Start();
            var tray = Serve(new AcpMessageBroker("tray"), "/windows");
            var channel = new DuplexNamedPipeChannel(Guid.NewGuid().ToString("N"), null, null, null);
            var adapter = new NamedPipeAdapter(channel, new HandshakeProcessor(), new RemoteMessageProcessor(tray, new RemoteResourceRegistrator(tray), "tray"), null, "tray");
            // The channel and its adapter refer to each other, and this link is set before Start.
            channel.NamedPipeAdapter = adapter;
            channel.Start();
            try
            {
                adapter.Connect("launcher", pipe);
                // The state is checked with no wait, so Connect must return with the connection
                // already made.
                Assert.Equal(NamedPipeConnectionState.Connected, adapter.ConnectionState);
                Assert.Equal("/apps", Get(tray, "launcher", "/apps"));
                Assert.Equal("/windows", Get(service, "tray", "/windows"));
            }
            finally
            {
                adapter.Dispose();
                server.Close();
                channel.Dispose();
            }
        }

        // A resource answers with its own location.
        private static AcpMessageBroker Serve(AcpMessageBroker broker, string path)
        {
            var location = new ResourceLocation(broker.HostName, path);
            // The handler answers through the same broker and reuses the request's Id, so the
            // response matches the pending request.
            broker.RegisterResource(location, r => broker.HandleResponse(Response.Create(r.Id, HttpStatusCode.OK, new SingleResourceDocument<ResourceLocation> { Data = new Resource<ResourceLocation> { Id = "1", Type = "resources", Attributes = location } })));
            return broker;
        }

        private static string Get(AcpMessageBroker broker, string host, string path)
        {
            // Remote resources are registered after the handshake, so this waits up to 5 seconds
            // (100 × 50 ms) before making the blocking request.
            for (var i = 0; i < 100 && !broker.IsResourceRegistered(new ResourceLocation(host, path)); i++) Thread.Sleep(50);
            return new SynchronizedAcpRequester(broker).Request<ResourceLocation>(Request.Create("GET", host, path)).Attributes.Path;
        }
    }
}
