/*
 * Checks the tray's own plumbing end to end, with hand-made fakes in place of the service host.
 * The plumbing covered is command-line switches, AOE link parsing, the tray icon status, and the
 * antivirus and login context menus. It also covers checks on process-start requests from the web
 * UI, reconnect handling, service-list status reporting and IPM counting. Messages from the
 * service host are injected with Receive, which serializes a message and hands it to the
 * communicator's callback client, just as the host's answer would arrive. ACP traffic goes through
 * a real AcpMessageBroker: tests register resources on it to capture requests, or dispatch
 * requests and notifications into it. Several assertions read a captured response right after
 * dispatching, so they rely on the broker calling back before the dispatch returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.Acp.Resources.Antivirus;
using Dalrotia.OE.AvConnector.Interface;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.Systray;
using Dalrotia.OE.UiCore;
using Dalrotia.OE.UiCore.AcpMessageRepository;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp;
using Dalrotia.OE.WinCore.Utility;
using Xunit;
using Message = Dalrotia.OE.WinCore.Interface.Message;

namespace Dalrotia.OE.Tray.Tests
{
    public class TrayTests
    {
        // The service host's communicator calling the tray back (the WCF callback contract).
        private static void Receive(CommunicatorCallbacksClient callbacks, string command, Message message)
        {
            // The session is null and the ACL is ALL_USERS, so receivers are reached without a
            // session and without a per-user restriction.
            callbacks.MessageReceived(command, MessageSerializer.SerializeMessage(message), null, MessageAcl.ALL_USERS);
        }

        [Fact]
        public void CommandLineSwitchesMatchExactly()
        {
            // The first switch is recognised, while "/showminigui" and, below,
            // "/showAfterInstallPage=1" are not. An argument has to equal the expected switch in
            // full. Using the MakeSystrayVisible constant keeps that check independent of its
            // spelling.
            var args = new[] { "Dalrotia.Systray.exe", "/connectToHost", "/showminigui" };
            Assert.True(CommandLineArguments.ContainsConnectToHost(args));
            Assert.False(CommandLineArguments.ContainsShowMiniGui(args));
            Assert.False(CommandLineArguments.ContainsShowAfterInstallPage(new[] { "/showAfterInstallPage=1" }));
            Assert.True(CommandLineArguments.ContainsMakeSystrayVisible(new[] { CommandLineArguments.MakeSystrayVisible }));
        }

        [Fact]
        public void AoeCallIsParsedIntoCommandAndParameters()
        {
            var parser = new AoeProtocolParser();
            // The %20 in the query is decoded, so licenseType arrives as "paid plus".
            parser.Parse(new Uri("aoe://licensechange?componentCode=av&licenseType=paid%20plus"), out var command, out var parameters);
            Assert.Equal(AoeCommand.LicenseChange, command);
            Assert.Equal("av", parameters["componentCode"]);
            Assert.Equal("paid plus", parameters["licenseType"]);
            // A command the parser does not know throws instead of returning a default command.
            Assert.Throws<AoeCommandParseException>(() => parser.Parse(new Uri("aoe://format-disk"), out command, out parameters));
        }

        [Fact]
        public void TrayIconClosesOnAnAntivirusWarningAndShowsAnAppsCustomIcon()
        {
            // The broker's host name is built for the logged-on user's SID, and the request below
            // is addressed to that host name.
            var broker = new AcpMessageBroker(Hosts.LauncherUi(SessionUtils.GetLoggedOnUserSid()));
            var storage = new ExternalSystrayIconStatusStorage();
            // No variable keeps this repository. The Created answer to the POST below shows that
            // it is attached to the broker through the provider while it is being constructed.
            new SystrayIconStatusRepository(new GlobalResourceProvider(broker), storage);
            var provider = new SystrayIconStatusProvider(broker, storage);
            provider.Initialize();
            var changes = 0;
            // Subscribing after Initialize means the starting status is not counted. The counted
            // changes are warning to Closed and ok to Custom, which makes 2; the POST made while
            // the icon is Closed raises none.
            provider.SystrayIconStatusChanged += (s, e) => changes++;

            // Builds a PATCH notification on /app-statuses from the antivirus proxy, carrying only
            // the tray state, in the same shape the provider listens for.
            Action<string> avState = state => broker.DispatchNotification(Notification.Create("PATCH", "/app-statuses", "launcher.proxy.antivirus",
                new SingleResourceDocument<AvAppStatus> { Data = new Resource<AvAppStatus> { Type = "app_statuses", Attributes = new AvAppStatus("app_state") { SectionValue = new AppStateModel { SystrayState = state } } } }));
            avState("warning");
            Assert.Equal(SystrayIconStatus.Closed, provider.SystrayIconStatus);
            Assert.Equal("Closed", provider.SystrayIconIdentifier);

            // Another app asks for its own icon over ACP; it shows once the antivirus is fine again.
            var request = Request.Create("POST", broker.HostName, "/systray-icon-status", new Resource<ExternalSystrayIconStatus>
            {
                Type = "systray_icon_status",
                Attributes = new ExternalSystrayIconStatus { ShowCustomIcon = true, CustomIcon = new CustomIconData { Identifier = "spotlight" } }
            });
            Response response = null;
            broker.DispatchRequest(request, r => response = r);
            Assert.Equal(System.Net.HttpStatusCode.Created, response.StatusCode);
            // The request is accepted, but the antivirus warning still decides the icon, so the
            // custom icon waits.
            Assert.Equal(SystrayIconStatus.Closed, provider.SystrayIconStatus);
            avState("ok");
            Assert.Equal(SystrayIconStatus.Custom, provider.SystrayIconStatus);
            Assert.Equal("spotlight", provider.SystrayIconIdentifier);
            Assert.Equal(2, changes);
        }

        [Fact]
        public void AntivirusStatusFromTheServiceFillsTheTrayMenu()
        {
            // Without these descriptors, the status response below could not be deserialized into
            // its typed payload.
            MessageSerializer.RegisterMessages(AvConnectorMessages.MessageDescriptors);
            var callbacks = new CommunicatorCallbacksClient();
            var avStatus = new AvStatusDataProvider(new CommunicatorClientProxy(callbacks));
            var broker = new AcpMessageBroker("launcher");
            Request quickAction = null;
            // Captures whatever request the menu sends to the antivirus quick-actions resource.
            broker.RegisterResource(new ResourceLocation("antivirus", "/quickactions"), request => quickAction = request);
            var opened = new OpenActions();
            var menu = new AvContextMenuProvider(opened, new ViewsRequester(broker), avStatus, broker,
                new SystrayIconStatusProvider(broker, new ExternalSystrayIconStatusStorage()));

            avStatus.RequestAvStatus(); // not connected here: the request is dropped, not thrown
            // Until a status has arrived, the menu offers no antivirus entries at all.
            Assert.Empty(menu.ContextMenuItems);
            Receive(callbacks, AvConnectorMessages.AvServiceGetstatusSuccess, Message.CreateResponse("1", AvConnectorMessages.AvServiceGetstatusSuccess,
                new AvStatusData { Services = new AvServicesStatusData { GuardStatus = (int)AvModuleStatus.Active } }));

            var items = menu.ContextMenuItems;
            // The four entries come in this fixed order, which is why the indexes below are used.
            Assert.Equal(new[] { "EnableRealtimeProtection", "ManageAntivirus", "ScanComputer", "UpdateAntivirus" }, items.Select(i => i.Name));
            // The real-time protection entry is checked because the guard status in the response
            // is Active.
            Assert.Equal(ContextMenuEntry.CheckState.Checked, items[0].ContextMenuCheckState);
            // Clicking the first entry sends a PUT to the quick-actions resource rather than
            // opening anything locally.
            items[0].EventHandler(this, EventArgs.Empty);
            Assert.Equal("PUT", quickAction?.Verb);
            // The third entry, ScanComputer, goes through the open-action handler as a
            // shellexecute of the scanner.
            items[2].EventHandler(this, EventArgs.Empty);
            Assert.Equal("shellexecute", opened.Last.Type);
            Assert.EndsWith("avscan.exe", opened.Last.Value.Path);
        }

        [Fact]
        public void LoginMenuEntryIsOfferedOnlyWhileTheBackendIsConnected()
        {
            var callbacks = new CommunicatorCallbacksClient();
            var state = new BackendConnectionStateProvider(new CommunicatorClientProxy(callbacks));
            var accessor = new LoginAccessor();
            var menu = new UserLoginContextMenuProvider(state, new UserLoginContextMenuFactory(accessor));
            // Before any connection-state message arrives, the login entry is not offered.
            Assert.Empty(menu.ContextMenuItems);

            // A Connected notification from the communicator is what makes the entry appear.
            Receive(callbacks, "COMMUNICATOR.CONNECTIONSTATE_CHANGED",
                Message.CreateNotification("COMMUNICATOR.CONNECTIONSTATE_CHANGED", new ConnectionStateChangedPayload(ConnectionState.Connected)));
            var entry = Assert.Single(menu.ContextMenuItems);
            Assert.Equal("menuLoginToOE", entry.Name);
            // Clicking the entry asks the factory for the "login" section and opens that accessor.
            entry.EventHandler(this, EventArgs.Empty);
            Assert.Equal("login", accessor.Section);
            Assert.True(accessor.Opened);
        }

        [Fact]
        public void ProcessStartRequestsOfTheWebUiAreChecked()
        {
            var broker = new AcpMessageBroker(Hosts.LauncherUi(SessionUtils.GetLoggedOnUserSid()));
            // The repository is kept by no variable; the POSTs below reach it through the broker.
            // It receives a process starter and an Authenticode verifier for the requests it
            // accepts.
            new Dalrotia.OE.Systray.AcpMessageRepository.WindowsProcessesRepository(new GlobalResourceProvider(broker), new ProcessStarter(),
                new Dalrotia.OE.CertificateTools.AuthenticodeVerifier());
            // Returns the response captured in the callback, so it relies on DispatchRequest
            // having invoked the callback before returning.
            Func<WindowsProcess, Response> post = process =>
            {
                Response response = null;
                broker.DispatchRequest(Request.Create("POST", broker.HostName, "/windows-processes",
                    new Resource<WindowsProcess> { Type = "windows-processes", Attributes = process }), r => response = r);
                return response;
            };

            // A process with nothing filled in is rejected with BadRequest.
            Assert.Equal(System.Net.HttpStatusCode.BadRequest, post(new WindowsProcess()).StatusCode);
            // A relative path such as "tools/avscan.exe" is rejected as well.
            Assert.Equal(System.Net.HttpStatusCode.BadRequest, post(new WindowsProcess { FilePath = "tools/avscan.exe" }).StatusCode);
        }

        [Fact]
        public void ReconnectAsksForARestartWhenTheServiceIsBackButItsChannelIsNot()
        {
            // The monitor starts by reporting that the service is running.
            var monitor = new ServiceMonitor { Status = WindowsServiceStatus.Running };
            using (var behaviour = new ReconnectBehaviour(new CommunicatorClientProxy(new CommunicatorCallbacksClient()), new PipeAdapter(),
                       monitor, TimeSpan.FromMilliseconds(10), TimeSpan.FromMinutes(1)))
            {
                var restart = new ManualResetEvent(false);
                behaviour.RestartRequired += (s, e) => restart.Set();
                // The communicator channel can't be opened (no service host here), so the tray restarts itself.
                Assert.True(restart.WaitOne(10000));

                // Reset clears the first signal, so only a new RestartRequired can set the event
                // again.
                restart.Reset();
                monitor.Raise(WindowsServiceStatus.Running);
                // WaitOne(0) does not wait, so a Running status change has to raise
                // RestartRequired synchronously inside Raise.
                Assert.True(restart.WaitOne(0));
            }
        }

        [Fact]
        public void ServiceListFromTheHostKeepsEachStatusAndAFailedInstallIsReportedFirst()
        {
            // Registering the descriptors lets the dictionary payload come back typed after the
            // round trip below.
            MessageSerializer.RegisterMessages(ServicesInfoMessages.MessageDescriptors);
            var models = new ServiceModelDictionary();
            foreach (var (id, status) in new[] { ("speedup", ServiceModel.Status.RebootRequired), ("antivirus", ServiceModel.Status.InstallFailed) })
                models[id] = new ServiceModel { ServiceIdentifier = id, CurrentStatus = status };
            var wire = MessageSerializer.SerializeMessage(Message.CreateResponse("7", "SVC.GET_SERVICEMODEL_LIST.SUCCESS", models));
            // The response goes through serialize and deserialize, so statuses must survive the
            // wire form.
            var received = (Message<ServiceModelDictionary>)MessageSerializer.DeSerializeMessage(wire);

            var list = new ServiceList();
            var reported = new List<string>();
            new ServicesStatus(list).ServiceStatusChangedExtended += (s, e) => reported.Add(e.ServiceIdentifier + ":" + e.ServiceStatus);
            list.UpdateServiceList(received.Parameters);
            // The first model keeps RebootRequired after the round trip; it is speedup, which was
            // inserted first.
            Assert.Equal(ServiceModel.Status.RebootRequired, list.ServiceModels[0].CurrentStatus);

            // Once the install failure is gone the restart is reported; then the last install failure again.
            var fixedAv = new ServiceModel { ServiceIdentifier = "antivirus", CurrentStatus = ServiceModel.Status.Installed };
            list.UpdateServiceModelList(new List<ServiceModel> { fixedAv });
            list.UpdateServiceModelList(new List<ServiceModel> { new ServiceModel { ServiceIdentifier = "speedup", CurrentStatus = ServiceModel.Status.Installed } });
            // The first load reports only antivirus:InstallFailed, even though speedup comes first
            // in the list. Once antivirus is Installed, the pending speedup:RebootRequired is
            // reported. Once speedup is Installed, antivirus:Installed follows.
            Assert.Equal(new[] { "antivirus:InstallFailed", "speedup:RebootRequired", "antivirus:Installed" }, reported);
        }

        [Fact]
        public void ShownIpmIsCountedAtTheBackendsCounters()
        {
            var broker = new AcpMessageBroker("launcher");
            Request counted = null;
            broker.RegisterResource(new ResourceLocation("backend", "/v2/counters"), request => counted = request);
            // The counter goes through a synchronized requester on the same broker, so the POST
            // has been captured by the time the assertion runs.
            new IpmCounter(new Dalrotia.OE.WinCore.RemoteResources.CounterRemoteResource(broker, new SynchronizedAcpRequester(broker))).CountIpmShown("spring");
            Assert.Equal("POST", counted?.Verb);
            // Only the "ipm_shown.spring." prefix is checked; anything after it may vary.
            Assert.StartsWith("ipm_shown.spring.", ((SingleResourceDocument<Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes.Counter>)counted.Payload).Data.Attributes.Increment);
        }

        /// <summary>
        /// Serves as both the factory and the accessor: it records the requested section, returns
        /// itself, and notes that Open was called.
        /// </summary>
        private sealed class LoginAccessor : IConnectWebAccessorFactory, IConnectWebAccessor
        {
            public string Section;
            public bool Opened;
            public IConnectWebAccessor GetAccessor(string section) { Section = section; return this; }
            public void Open(ConnectWebParameters parameters) => Opened = true;
            public void Open(ConnectWebParameters parameters, Action<ConnectWebOpenResult, System.Net.HttpStatusCode> onFinished) => Opened = true;
        }

        /// <summary>
        /// Keeps only the most recent open action, so each assertion looks at the last click.
        /// </summary>
        private sealed class OpenActions : IOpenActionHandler
        {
            public OpenActionData Last;
            public void Handle(OpenActionData openActionData) => Last = openActionData;
        }

        /// <summary>
        /// Always reports the pipe as Connected, and its connect calls do nothing. Any failure in
        /// the reconnect test therefore comes from the communicator channel, not the pipe.
        /// </summary>
        private sealed class PipeAdapter : Dalrotia.Acp.Endpoints.NamedPipe.INamedPipeAdapter
        {
            public Dalrotia.Acp.Endpoints.NamedPipe.NamedPipeConnectionState ConnectionState => Dalrotia.Acp.Endpoints.NamedPipe.NamedPipeConnectionState.Connected;
            public void Connect(string remoteHost, string pipeName) { }
            public void Reconnect() { }
        }

        /// <summary>
        /// Raise invokes StatusChanged on the calling thread, which the zero-wait assertion above
        /// depends on.
        /// </summary>
        private sealed class ServiceMonitor : IServiceStatusMonitor
        {
            public event EventHandler<StatusChangedEventArgs<WindowsServiceStatus>> StatusChanged;
            public WindowsServiceStatus Status { get; set; }
            public void Raise(WindowsServiceStatus status) => StatusChanged?.Invoke(this, new StatusChangedEventArgs<WindowsServiceStatus>(status));
            public void Dispose() { }
        }
    }
}
