/*
 * Runs the launcher's messaging broker behind a real named-pipe server, runs a tray broker on its
 * own duplex pipe channel, and checks what crosses between them. In the first test the tray
 * connects, waits until the launcher's settings resource is registered on its side, reads a
 * setting, and sees the notification of a PUT it sends. In the second test the launcher's listener
 * is closed from inside a notification, and a later subscriber must still be notified. Both tests
 * replace the static settings accessor instance.
 */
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
    /// <summary>
    /// xUnit runs tests in the same collection one at a time, which keeps the static instances
    /// these tests set from clashing.
    /// </summary>
    [Collection("Host statics")]
    public class AcpPipeTests
    {
        /// <summary>
        /// Wires the channel and adapter both ways, setting the channel's NamedPipeAdapter before
        /// Start. Remote messages are handed to the broker, and remote resources are registered on
        /// it.
        /// </summary>
        private static DuplexNamedPipeChannel Start(AcpMessageBroker broker, string pipeName, out NamedPipeAdapter adapter)
        {
            var channel = new DuplexNamedPipeChannel(pipeName, null, null, new NamedPipeAuthTokenExtractor());
            adapter = new NamedPipeAdapter(channel, new HandshakeProcessor(), new RemoteMessageProcessor(broker, new RemoteResourceRegistrator(broker), broker.HostName), new EndpointRepository(), broker.HostName);
            channel.NamedPipeAdapter = adapter;
            channel.Start();
            return channel;
        }

        [Fact]
        public void LauncherPipe_ServesTheHostsSettingsAndSendsTheirNotificationsToTheTray()
        {
            // The host's broker and settings resource (ServiceHost.ComposeExportedValues), served on its ACP pipe the way
            // ConnectionManager serves it (NamedPipeServer over 024's NamedPipeListenerFactory, with the endpoint repository).
            OeSharedSettingsAccessor.Instance = new OeSharedSettingsAccessor { Path = ServiceHostJobTests.TempDir() };
            var launcher = new AcpMessageBroker("launcher", new TransparentProxy());
            // Constructing the repository registers it on the launcher broker, so the instance
            // needs no variable.
            new OeSettingsRepository(new GlobalResourceProvider(launcher), launcher);
            var endpoints = new EndpointRepository();
            var pipe = "Dalrotia.Launcher.AcpNamedPipe." + Guid.NewGuid().ToString("N");
            var server = new NamedPipeServer(new NamedPipeListenerFactory(pipe, null, null, launcher, endpoints, false, true));
            server.Start();
            var client = new AcpMessageBroker("systray");
            // The tray's pipe name is random too, so concurrent runs do not collide.
            var clientChannel = Start(client, "systray-" + Guid.NewGuid().ToString("N"), out var clientAdapter);
            try
            {
                clientAdapter.Connect("launcher", pipe);
                var location = new ResourceLocation("launcher", "/oesettings");
                // Remote registration arrives asynchronously, so this polls up to 100 times at 50
                // ms, about five seconds. The loop itself never fails; the asserts after it do.
                for (var i = 0; i < 100 && !client.IsResourceRegistered(location); i++) Thread.Sleep(50);
                // The server's endpoint repository holds exactly one endpoint, for the connected
                // tray.
                Assert.Equal("systray", Assert.Single(endpoints.ReadAll(null)).Attributes.RemoteHost);

                var key = "test" + Guid.NewGuid().ToString("N");
                // A value set directly through the accessor is read back over the pipe, so the
                // remote GET reaches the same settings store.
                OeSharedSettingsAccessor.Instance.Set(key, "on");
                Assert.Equal("on", new SynchronizedAcpRequester(client).Request<OeSettingsData>(Request.Create("GET", "launcher", "/oesettings/" + key)).Attributes.Value);

                // The tray's subscriber hears of a change made through the pipe (a PUT there).
                Notification notification = null;
                var notified = new ManualResetEvent(false);
                client.CreateSubscription(location, n => { notification = n; notified.Set(); });
                var put = Request.Create("PUT", "launcher", "/oesettings/" + key, new Resource<OeSettingsData> { Id = key, Type = "oesettings", Attributes = new OeSettingsData { Value = "off" } });
                // The response is ignored; only the notification the PUT causes is checked.
                client.DispatchRequest(put, r => { });
                Assert.True(notified.WaitOne(5000));
                Assert.Equal("off", Notification<OeSettingsData>.ConvertFrom(notification).Payload.Data.Attributes.Value);
            }
            finally
            {
                clientAdapter.Dispose();
                clientChannel.Dispose();
                server.Close();
            }
        }

        [Fact]
        public void LauncherPipe_ANotificationToAPeerWhosePipeHasClosedIsDropped()
        {
            // A tray on a listener of the host's ACP pipe; the listener closes as the broker notifies (a subscriber that runs first
            // closes it, as when its peer leaves at that moment): the notification to it is dropped and later subscribers still hear it.
            OeSharedSettingsAccessor.Instance = new OeSharedSettingsAccessor { Path = ServiceHostJobTests.TempDir() };
            var launcher = new AcpMessageBroker("launcher", new TransparentProxy());
            new OeSettingsRepository(new GlobalResourceProvider(launcher), launcher);
            var pipe = "Dalrotia.Launcher.AcpNamedPipe." + Guid.NewGuid().ToString("N");
            // A bare listener is used instead of a server, so the test holds it and can close it
            // from a subscriber.
            var listener = new NamedPipeListenerFactory(pipe, null, null, launcher, new EndpointRepository(), false, true).CreateListener(false);
            // Created before the test's later subscriber, so this one runs first.
            launcher.CreateSubscription(new ResourceLocation("launcher", "/"), n => listener.Close());
            listener.Start();
            var tray = new AcpMessageBroker("systray");
            var trayChannel = Start(tray, "systray-" + Guid.NewGuid().ToString("N"), out var trayAdapter);
            try
            {
                trayAdapter.Connect("launcher", pipe);
                for (var i = 0; i < 100 && !tray.IsResourceRegistered(new ResourceLocation("launcher", "/oesettings")); i++) Thread.Sleep(50);
                var heard = false;
                launcher.CreateSubscription(new ResourceLocation("launcher", "/"), n => heard = true);

                // DispatchNotification must run the subscribers before it returns, since heard is
                // checked at once without waiting.
                launcher.DispatchNotification(Notification.Create("PUT", "/oesettings/key", "launcher", null));
                Assert.True(heard);
            }
            finally
            {
                trayAdapter.Dispose();
                trayChannel.Dispose();
            }
        }
    }
}
