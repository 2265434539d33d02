using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Dalrotia.Acp;
using Dalrotia.Acp.Extensions;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.Acp.Resources.ConnectClient;
using Dalrotia.Acp.Resources.ConnectServices;
using Dalrotia.OE.ServiceHost.AcpMessageRepository;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
using Xunit;
using BackendApp = Dalrotia.Acp.Resources.ConnectServices.App;

namespace Dalrotia.OE.ServiceHost.Tests
{
    [Collection("Host statics")]
    public class RepositoryTests
    {
        private const string User = "S-1-5-21-7";

        /// <summary>The host's own composition (ServiceHost.Initialize's ComposeExportedValues and CreateRepositories) over a manifest of the
        /// given apps stored as the backend sends it and signed with the test's own key (the validator's key is a placeholder), and a backend
        /// socket the test feeds; returns a requester on the launcher broker the repositories register on.</summary>
        private static SynchronizedAcpRequester StartHost(params ServiceModel[] apps) => StartHost(out _, apps);

        private static SynchronizedAcpRequester StartHost(out CompositionContainer container, params ServiceModel[] apps) =>
            StartHost(out container, ServiceStack.Text.JsonSerializer.SerializeToString(apps), apps);

        /// <summary>The same, with the manifest's "apps" list given as the JSON text the backend sends.</summary>
        internal static SynchronizedAcpRequester StartHost(out CompositionContainer container, string appsJson, params ServiceModel[] apps)
        {
            OeSharedSettingsAccessor.Instance = new OeSharedSettingsAccessor { Path = ServiceHostJobTests.TempDir() };
            OeSharedSettingsAccessor.Instance.Set("Acp.Launcher.Caching.Disabled", "true");
            var host = new ServiceHost(null);
            Func<object, string, object> call = (target, name) => (target as Type ?? target.GetType()).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance).Invoke(target is Type ? null : target, null);
            call(typeof(ServiceHost), "InitializeSerializer");
            var replaced = new[] { typeof(IManifestStorage), typeof(Communicator.ISocketProvider) }.Select(AttributedModelServices.GetContractName).ToList();
            var catalog = ((CompositionContainer)call(typeof(ServiceHost), "CreateCompositionContainer")).Catalog;
            container = DiContainer.CompositionContainer = new CompositionContainer(new FilteredCatalog(catalog, p => p.ExportDefinitions.All(e => !replaced.Contains(e.ContractName))), true);
            var storage = new ManifestStorage(new DataStorage(System.IO.Path.Combine(ServiceHostJobTests.TempDir(), "manifest.avdata")));
            container.ComposeExportedValue<IManifestStorage>(storage);
            container.ComposeExportedValue<Communicator.ISocketProvider>(new BackendSocket());
            using (var key = new RSACryptoServiceProvider(2048))
            {
                var validator = container.GetExportedValue<IManifestSignatureValidator>();
                validator.GetType().GetField("modulus2048", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(validator, key.ExportParameters(false).Modulus);
                var data = "{\"apps\":" + appsJson + "}";
                var signature = Convert.ToBase64String(key.SignData(Encoding.UTF8.GetBytes(data), "SHA512"));
                storage.WriteManifestData(ServiceStack.Text.JsonSerializer.SerializeToString(new Dictionary<string, string> { { "data", data }, { "signature", signature } }));
            }
            typeof(ServiceHost).GetField("sessionManager", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(host, container.GetExportedValue<ISessionManager>());
            call(host, "ComposeExportedValues");
            call(host, "CreateRepositories");
            // The backend's /v2 resources the host's remote resources read (in the host they come over the Communicator's connection).
            var backend = container.GetExportedValue<IGlobalResourceProvider>();
            Func<string, double, Resource<License>> license = (app, days) => Linked(new Resource<License> { Id = "l-" + app, Attributes = new License
                { Type = LicenseType.Purchased, ExpirationDate = DateTime.UtcNow.AddDays(days).ToString("o") } }, "app", "apps", app);
            backend.RegisterResourceRepository(new Backend<License>(apps.Select(a => license(a.ServiceIdentifier, (a.LicenseExpirationDate - DateTime.UtcNow).TotalDays))), new Acp.ResourceLocation("backend", "/v2/licenses"));
            backend.RegisterResourceRepository(new Backend<BackendApp>(apps.Select(a => new Resource<BackendApp>
                { Id = a.ServiceIdentifier, Attributes = new BackendApp { Prototype = a.ServiceIdentifier, Type = AppType.Usage } })), new Acp.ResourceLocation("backend", "/v2/apps"));
            backend.RegisterResourceRepository(new Backend<AppInstance>(apps.Select(a => Linked(Linked(new Resource<AppInstance> { Id = "i-" + a.ServiceIdentifier, Attributes = new AppInstance() },
                "app", "apps", a.ServiceIdentifier), "license", "licenses", "l-" + a.ServiceIdentifier))), new Acp.ResourceLocation("backend", "/v2/app-instances"));
            return new SynchronizedAcpRequester(container.GetExportedValue<IAcpMessageBroker>());
        }

        internal static ServiceModel App(string id, double daysLeft) => new ServiceModel
            { ServiceIdentifier = id, ServiceName = id + " app", LicenseExpirationDate = DateTime.UtcNow.AddDays(daysLeft) };

        internal static List<Resource<T>> Get<T>(SynchronizedAcpRequester requester, string path) where T : class =>
            requester.RequestCollection<T>(Request.Create("GET", "launcher", path), TimeSpan.FromSeconds(30)).Payload.Data;

        [Fact]
        public void AppsLicencesAndExpiringLicences_ServedWithThe30And7DayRules()
        {
            // The speedup app's manifest entry has no "prerequisites" list: it has none.
            var speedup = App("speedup", 40.5);
            speedup.Prerequisites = null;
            var requester = StartHost(App("antivirus", 20.5), App("safesearch", 5.5), speedup);

            var apps = Get<AppDetailInformation>(requester, "/apps?filter[usersid]=" + User).Select(r => r.Attributes).ToList();
            Assert.Equal(new[] { "antivirus", "safesearch", "speedup" }, apps.Select(a => a.Prototype).OrderBy(p => p));
            Assert.Equal("speedup app", apps.Single(a => a.Prototype == "speedup").DisplayText);

            // /expiring-licenses with the launcher's 30-day window: the 40-day licence is not listed.
            var expiring = Get<ExpiredLicenseInformation>(requester, "/expiring-licenses?filter[usersid]=" + User + "&filter[days_left]=30").Select(r => r.Attributes);
            Assert.Equal(new[] { "antivirus:21", "safesearch:6" }, expiring.Select(l => l.ServiceId + ":" + l.DaysLeft).OrderBy(l => l));

            // /licenses: days left only inside the 30-day window (a Purchased licence), the app marked "attention" at 7 days or fewer.
            var licences = Get<LicenseInformation>(requester, "/licenses?filter[usersid]=" + User).ToDictionary(l => l.Attributes.App.Prototype, l => l.Attributes);
            Assert.Equal(new[] { 21, 6, 0 }, new[] { "antivirus", "safesearch", "speedup" }.Select(a => licences[a].DaysLeft));
            var warnings = new[] { "antivirus", "safesearch", "speedup" }.Select(a => (licences[a].App as AppDetailInformation)?.AppWarningInfo).ToList();
            Assert.Equal(new[] { "warning", "attention", null }, warnings.Select(w => w?.Style));
            Assert.Equal("Your license expires in 21 days", warnings[0].TooltipText);

            // /ui-tabs: the renewal tab (its texts are shared settings) last, in the attention style as one licence expires within 7 days.
            foreach (var setting in new[] { "ui.buttons.renewal.label=Renew now", "ui.buttons.renewal.action=renew", "style.ui.buttons.attention=red" })
                OeSharedSettingsAccessor.Instance.Set(setting.Split('=')[0], setting.Split('=')[1]);
            var tabs = Get<UiTabData>(requester, "/ui-tabs?filter[usersid]=" + User).Select(r => r.Attributes).ToList();
            Assert.Equal("Renew now:red", tabs.Last().DisplayText + ":" + tabs.Last().DisplayStyle);
        }

        [Fact]
        public void Banners_BuyPrimeThenTrialPrimeAfterFiveGuiOpeningsOfAnAnonymousUser()
        {
            // BannerLogic's counts live in the host's shared settings (a temp folder); no backend token: the user is anonymous.
            var requester = StartHost();
            Func<string, string> banner = source => Get<BannerInformation>(requester, "/banners?filter[source]=" + source).Select(r => r.Id).SingleOrDefault();
            Assert.Equal("buyPrime", banner("dashboard"));
            Assert.Equal(new[] { "buyPrime", "buyPrime", "buyPrime", "buyPrime", "trialPrime" }, Enumerable.Range(0, 5).Select(i => banner("guiOpened")));
            Assert.Equal("trialPrime", banner("dashboard"));
        }

        [Fact]
        public void Deploy_TheBackendsOrderIsDownloadedAndItsSetupKeptBehindTheSignatureCheck()
        {
            // SVC.DEPLOY through the services list manager ServiceHost.Initialize resolves: its installer downloads the package
            // from the order's URL and hands the file to the application installer, whose Authenticode check (kernel32, which
            // Mono lacks) keeps the setup from starting: the backend hears "could not start setup", not "setup not found".
            StartHost(out var container, App("safesearch", 20.5));
            container.GetExportedValue<Communicator.Interface.IAuthenticator>().AuthenticatedUserSid = User;
            container.GetExportedValue<IServiceModelListStorage>().InitializeServiceModelDictionary(User);
            container.GetExportedValue<IServicesListManager>();
            var broker = container.GetExportedValue<Communicator.Interface.IMessageBroker>();
            var error = new HostMessageJobTests.Reply();
            broker.RegisterMessageHandler(error, "SVC.DEPLOY.ERROR");
            using (var server = new ServiceHostJobTests.LocalServer(new byte[50000]))
            {
                broker.DispatchRequestAsync(WinCore.Interface.Message.CreateRequest("SVC.DEPLOY", new ServiceDeployMessage { ServiceIdentifier = "safesearch", Url = new Uri(server.Prefix + "setup.exe") }),
                    new Session(User, 1, true), null);

                Assert.True(error.Received.WaitOne(30000));
                Assert.Equal(1, server.Requests);
                Assert.Contains("\"errorCode\":\"" + (int)DeploymentResult.CouldNotStartSetup + "\"", error.Json);
            }
        }

        [Fact]
        public void Deploy_AnOrderQueuedBeforeTheServicesListManagerRegistersIsKept()
        {
            // A backend order that came before the deploy handler registered is handed to it as it registers.
            StartHost(out var container, App("safesearch", 20.5));
            T Part<T>() => container.GetExportedValue<T>();
            var order = WinCore.Interface.Message.CreateRequest("SVC.DEPLOY", new ServiceDeployMessage { ServiceIdentifier = "safesearch" });
            var broker = new HandingOverBroker(Part<Communicator.IMessageHandlerList>(), Part<Communicator.IResponseMessageHandlerList>(), MessageSerializer.SerializeMessage(order));

            new Deploy.ServicesListManager(Part<IServiceStatusProviderContainer>(), Part<IServiceModelListStorage>(), Part<Deploy.IServiceDeployMessageStorage>(),
                Part<IDesktopApplications>(), Part<ISessionManager>(), broker, Part<Deploy.IDeploymentManager>(), Part<IErrorCodeLocalizedStringMapper>());

            Assert.Contains(Part<Deploy.IServiceDeployMessageStorage>().Get(), m => m.ServiceIdentifier == "safesearch");
        }

        [Fact]
        public void DeployRequests_OneEndingWithoutAnInstallLetsTheNextQueuedRequestGo()
        {
            // The Spotlight rollout's deploy requests go to the backend one at a time; a deploy that ends canceled frees the queue.
            StartHost(out var container);
            var sent = new System.Threading.Semaphore(0, 10);
            container.GetExportedValue<Communicator.Interface.IMessageBroker>().RegisterMessageHandler((m, s, a) => sent.Release(), "SVC.DEPLOY_REQUEST");
            var requests = container.GetExportedValue<SpotlightRollout.ISynchronizedDeployRequestSender>();

            requests.SendDeployRequest("sptl1", "launcher");
            Assert.True(sent.WaitOne(10000));
            container.GetExportedValue<Deploy.IDeploymentManager>().Cancel("spotlight");
            requests.SendDeployRequest("safesearch", "launcher");
            Assert.True(sent.WaitOne(10000));
        }

        [Fact]
        public void PushedIpm_ArrivingOnTheBackendSocketIsStored()
        {
            // ServiceHost.Initialize creates the communicator adapter, which hands the backend's ACP messages to the launcher broker.
            var requester = StartHost(out var container);
            container.GetExportedValue<IAcpCommunicatorAdapter>();
            Assert.True(container.GetExportedValue<Communicator.Interface.ISecureConnection>().SendMessage("{}").Success);
            Func<List<string>> stored = () => Get<WinCore.Interface.Acp.ResourceTypes.Ipm>(requester, "/ipms?filter[category]=ame_message").Select(r => r.Attributes.CampaignId).ToList();
            var campaign = "camp-" + Guid.NewGuid().ToString("N");
            Assert.DoesNotContain(campaign, stored());

            var ipm = new WinCore.Interface.Acp.ResourceTypes.Ipm { CampaignId = campaign, Category = "ame_message", ExpirationDate = DateTime.UtcNow.AddDays(1).ToString("o") };
            var notification = Notification.Create("POST", "/v2/ipms", "backend", new SingleResourceDocument<WinCore.Interface.Acp.ResourceTypes.Ipm> { Data = new Resource<WinCore.Interface.Acp.ResourceTypes.Ipm> { Id = campaign, Type = "ipms", Attributes = ipm } });
            ((BackendSocket)container.GetExportedValue<Communicator.ISocketProvider>()).Receive(AcpMessageSerializer.Instance.SerializeToJson(notification));
            Assert.Equal(new[] { campaign }, stored());
        }

        [Fact]
        public void DeviceUpdate_TheDeviceSentToTheBackendIsADesktop()
        {
            // The daily device update PUTs the device that DeviceFactory builds to the backend's /v2/devices.
            StartHost(out var container);
            var devices = new Backend<Device>(new Resource<Device>[0]);
            container.GetExportedValue<IGlobalResourceProvider>().RegisterResourceRepository(devices, new Acp.ResourceLocation("backend", "/v2/devices"));
            new BackendDeviceUpdater(container.GetExportedValue<IAcpMessageBroker>(), new HostMessageJobTests.DeviceId(), container.GetExportedValue<ISessionManager>(),
                container.GetExportedValue<IExperimentHelper>()).Update();
            Assert.Equal("desktop", devices.Read("device-1").Attributes.OsType);
        }

        private static Resource<T> Linked<T>(Resource<T> resource, string name, string type, string id)
        {
            resource.AddRelationship(name, new Relationship { Type = type, Id = id });
            return resource;
        }

        private sealed class Backend<T> : BaseResourceRepository<T> where T : class
        {
            private readonly List<Resource<T>> items;
            public Backend(IEnumerable<Resource<T>> items) => this.items = items.ToList();
            public override List<Resource<T>> ReadAll(string filter) => items;
            public override Resource<T> Read(string id) => items.Single(i => i.Id == id);
            public override Resource<T> Update(string id, Resource<T> resource) { items.RemoveAll(i => i.Id == id); items.Add(resource); return resource; }
        }

        /// <summary>The host's broker, handing a message queued before a handler registered to it as it registers (the broker's
        /// queue does so on a pool thread; here at once).</summary>
        private sealed class HandingOverBroker : Communicator.MessageBroker, Communicator.Interface.IMessageBroker
        {
            private readonly string queued;
            public HandingOverBroker(Communicator.IMessageHandlerList handlers, Communicator.IResponseMessageHandlerList responses, string queued) : base(handlers, responses) => this.queued = queued;
            public new void RegisterMessageHandler(IMessageHandler messageHandler, string messagePrefix, string targetUserSid)
            {
                base.RegisterMessageHandler(messageHandler, messagePrefix, targetUserSid);
                messageHandler.HandleMessage(messagePrefix, queued, null, MessageAcl.CheckDisabled);
            }
        }

        /// <summary>The backend's web socket: what the test hands to <see cref="Receive"/> arrives as the backend's message.</summary>
        private sealed class BackendSocket : Communicator.ISocketProvider, Communicator.ISocketChannel
        {
            private bool open;
            public event EventHandler<WebSocket4Net.MessageReceivedEventArgs> MessageReceived;
            public event EventHandler Closed;
            public Uri Uri => new Uri("wss://127.0.0.1/");
            public Communicator.ISocketChannel GetSocket() => this;
            public bool IsOpen() => open;
            public bool Open(int timeoutMilliseconds) => open = true;
            public void Close() => open = false;
            public void Send(string message) { }
            public void Receive(string message) => MessageReceived?.Invoke(this, new WebSocket4Net.MessageReceivedEventArgs(message));
        }
    }
}
