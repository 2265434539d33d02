using System;
using System.Linq;
using System.Net;
using System.Threading;
using Dalrotia.Acp;
using Dalrotia.Acp.Endpoints;
using Dalrotia.Acp.Endpoints.NamedPipe;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.ServiceHost.AcpMessageRepository;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Interface;
using Xunit;

namespace Dalrotia.OE.ServiceHost.Tests
{
    [Collection("Host statics")]
    public class AcpPipeTests
    {
        private static DuplexNamedPipeChannel Start(AcpMessageBroker broker, string pipeName, out NamedPipeAdapter adapter)
        {
            var channel = new DuplexNamedPipeChannel(pipeName, null, null, new NamedPipeAuthTokenExtractor());
            adapter = new NamedPipeAdapter(channel, new HandshakeProcessor(), new RemoteMessageProcessor(broker, new RemoteResourceRegistrator(broker), broker.HostName), new EndpointRepository(), broker.HostName);
            channel.NamedPipeAdapter = adapter;
            channel.Start();
            return channel;
        }

        [Fact]
        public void LauncherPipe_ServesTheHostsSettingsResource()
        {
            // The host's broker and resource registration (ServiceHost.ComposeExportedValues / RegisterResourceRepository).
            OeSharedSettingsAccessor.Instance = new OeSharedSettingsAccessor { Path = ServiceHostJobTests.TempDir() };
            var launcher = new AcpMessageBroker("launcher", new TransparentProxy());
            new OeSettingsRepository(new GlobalResourceProvider(launcher), launcher);
            var server = Start(launcher, "Dalrotia.Launcher.AcpNamedPipe." + Guid.NewGuid().ToString("N"), out _);
            var client = new AcpMessageBroker("systray");
            var clientChannel = Start(client, "systray-" + Guid.NewGuid().ToString("N"), out var clientAdapter);
            try
            {
                clientAdapter.Connect("launcher", server.PipeName);
                var location = new ResourceLocation("launcher", "/oesettings");
                for (var i = 0; i < 100 && !client.IsResourceRegistered(location); i++) Thread.Sleep(50);

                var key = "test" + Guid.NewGuid().ToString("N");
                OeSharedSettingsAccessor.Instance.Set(key, "on");
                Response response = null;
                var received = new ManualResetEvent(false);
                client.DispatchRequest(Request.Create("GET", "launcher", "/oesettings/" + key), r => { response = r; received.Set(); });

                Assert.True(received.WaitOne(5000));
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Equal("on", Response<OeSettingsData>.ConvertFrom(response).Payload.Data.Attributes.Value);
            }
            finally
            {
                clientAdapter.Dispose();
                clientChannel.Dispose();
                server.Dispose();
            }
        }
    }
}
