using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Dalrotia.Acp;
using Dalrotia.Acp.Common;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.AvConnector;
using Dalrotia.OE.ServiceHost.AcpMessageRepository;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.RemoteResources;
using Xunit;
using ITimeoutTimer = Dalrotia.OE.WinCore.Interface.ITimeoutTimer;

namespace Dalrotia.OE.ServiceHost.Tests
{
    /// <summary>
    /// Shares a collection with the other host tests, so these never run alongside tests that set
    /// the same statics.
    /// </summary>
    [Collection("Host statics")]
    public class AcpRepositoryFaultTests
    {
        [Fact]
        public void AppEvent_WhenTheBackendHasNoUserProfile_IsAnsweredWithAnError()
        {
            // The launcher's /app-events with the host's device id provider and users resource; the backend's /v2/users is empty.
            var broker = new AcpMessageBroker("launcher");
            var resources = new GlobalResourceProvider(broker);
            // Registering an empty repository at backend /v2/users makes the user lookup return no
            // profiles.
            resources.RegisterResourceRepository(new NoUsers(), new ResourceLocation("backend", "/v2/users"));
            // Constructing the repository registers it at launcher /app-events on the broker.
            new AppEventsRepositoryAsync(resources, null, new BackendDeviceIdProvider(new DeviceIdReader(), new SignedIn()),
                new UsersRemoteResource(broker, new SynchronizedAcpRequester(broker)), null);

            Response answer = null;
            var answered = new ManualResetEvent(false);
            var appEvent = new Resource<AppEvents> { Type = "app-events", Attributes = new AppEvents { EventType = "click" }, Meta = new JsonObjectWrapper("{\"token\":\"t\"}") };
            // The answer may come on another thread, hence the event; the wait is bounded at five
            // seconds.
            broker.DispatchRequest(Request.Create("POST", "launcher", "/app-events", appEvent), r => { answer = r; answered.Set(); });

            Assert.True(answered.WaitOne(5000));
            Assert.Equal(HttpStatusCode.BadRequest, answer.StatusCode);
        }

        [Fact]
        public void AvAppStatus_AfterTheAntivirusReconnects_NoGuardDownIsReported()
        {
            // The antivirus's /app-statuses is known to the launcher broker when the host builds the proxy.
            var broker = new AcpMessageBroker("launcher");
            var avLocation = new ResourceLocation("antivirus", "/app-statuses");
            // An empty handler is enough to make the antivirus resource known to the broker before
            // the proxy is built.
            broker.RegisterResource(avLocation, request => { });
            var check = new CheckTimer();
            new AvAppStatusProxy(broker, new OneShotTimer(), check, new ErrorCodeLocalizedStringMapper(), new Installed(), new SynchronizedAcpRequester(broker));
            var guardDown = 0;
            // Any notification at this location counts as a guard-down report.
            broker.CreateSubscription(new ResourceLocation("launcher.proxy.antivirus", "/app-statuses"), n => guardDown++);
            // Raises a /resources notification with the given verb and id, with the antivirus
            // location as the resource's attributes.
            Action<string, string> resources = (verb, id) => broker.DispatchNotification(Notification.Create(verb, "/resources", "launcher",
                new SingleResourceDocument<ResourceLocation> { Data = new Resource<ResourceLocation> { Id = id, Type = "resources", Attributes = avLocation } }));

            // The antivirus goes (its resource is deleted) and comes back before the guard-down check runs.
            resources("DELETE", avLocation.ToString());
            // The re-registration carries a different id, av-2, from the deleted one, which used
            // the location string.
            resources("POST", "av-2");
            // The check is fired only if the delete started the timer, so it runs as its interval
            // would, after the antivirus is back.
            if (check.Running)
            {
                check.Fire();
            }

            Assert.Equal(0, guardDown);
        }

        private sealed class NoUsers : BaseResourceRepository<ProfileInfoData>
        {
            public override List<Resource<ProfileInfoData>> ReadAll(string filter) => new List<Resource<ProfileInfoData>>();
        }

        private sealed class DeviceIdReader : IBackendDeviceIdReader
        {
            public string ReadDeviceId() => "device-1";
        }

        /// <summary>
        /// Reports a valid, non-anonymous token and raises no events, so the device id provider
        /// sees a signed-in user.
        /// </summary>
        private sealed class SignedIn : IAcpOauthValidator
        {
            public event EventHandler<AcpOAuthEventArgs> AuthenticationChanged { add { } remove { } }
            public event EventHandler<EventArgs> AnonymousToRegistered { add { } remove { } }
            public void AuthenticateAsync() { }
            public void RefreshAuthenticationAsync() { }
            public bool HasValidToken() => true;
            public bool IsAnonymous() => false;
            public bool TryGetPermanentConnectionUri(out Uri permanentConnection) { permanentConnection = null; return false; }
            public bool TryGetLoginUri(out Uri loginUri) { loginUri = null; return false; }
            public bool IsAuthenticationPending() => false;
        }

        /// <summary>The guard-down check timer; the test fires it as its interval would.</summary>
        private sealed class CheckTimer : ITimeoutTimer
        {
            /// <summary>
            /// Public so the test can see whether the proxy started or stopped the check.
            /// </summary>
            public bool Running;
            public event EventHandler Elapsed;
            /// <summary>
            /// Interval and timeout are ignored; nothing elapses until the test calls Fire.
            /// </summary>
            public void Start(TimeSpan interval, TimeSpan timeout) => Running = true;
            public void Stop() => Running = false;
            public bool IsRunning() => Running;
            public void Fire() => Elapsed?.Invoke(this, EventArgs.Empty);
            public void Dispose() { }
        }

        private sealed class Installed : IAvAvailabiliyProvider
        {
            public bool CanGetAvState() => true;
            public bool IsInstalled() => true;
            public bool IsGuardRunning() => true;
            public bool IsWindowsStarting() => false;
        }
    }
}
