using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Dalrotia.Optimizer.Core.Client.Services.Services;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Communication.Pipes;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.ViewModels;
using Microsoft.Practices.Unity;
using Xunit;

namespace Dalrotia.Optimizer.UI.Tests
{
    /// <summary>The host end as the proxies see it: records each request and answers from a script.</summary>
    internal class FakeHost : IClientCommunicationService
    {
        public readonly List<Tuple<Type, string, string, DefaultArgs>> Requests = new List<Tuple<Type, string, string, DefaultArgs>>();
        public Func<string, DefaultArgs, DefaultResponse> Answer = (m, a) => new DefaultResponse { Response = EResponse.Success };

        public DefaultResponse Connect(string hostServicePipeName) => new DefaultResponse { Response = EResponse.Success };
        public DefaultResponse Disconnect() => new DefaultResponse { Response = EResponse.Success };
        public bool IsConnected() => true;

        public T SendRequest<T>(Type type, string registrationName, MethodBase method, DefaultArgs arguments) where T : DefaultResponse, new()
        {
            lock (Requests) Requests.Add(Tuple.Create(type, registrationName, method.Name, arguments));
            return Answer(method.Name, arguments) as T ?? new T { Response = EResponse.Success };
        }
    }

    internal class FakeWindow : IShow
    {
        public int Closed;
        public void Show() { }
        public void Hide() { }
        public bool? ShowDialog() => true;
        public void Close() => Closed++;
        public double Top { get; set; }
        public double Left { get; set; }
    }

    internal class FakeFileDialogs : IOpenFileDialog, IFolderBrowserDialog
    {
        public bool Multiselect { get; set; }
        public string[] FileNames => new string[0];
        public string SelectedPath => string.Empty;
        public bool? ShowDialog() => false;
    }

    public class UiTests
    {
        /// <summary>The container as the UI's modules fill it (025's Module registers the proxies), with the host faked.</summary>
        private static IUnityContainer Container(FakeHost host)
        {
            var container = new UnityContainer();
            container.RegisterType<Microsoft.Practices.Prism.Modularity.IModule, Core.Client.Services.Module>("client", new ContainerControlledLifetimeManager());
            container.Resolve<Microsoft.Practices.Prism.Modularity.IModule>("client").Initialize();
            container.RegisterInstance<IClientCommunicationService>(host);
            return container;
        }

        // Settings: a value set through the proxy is read back at once (client cache) and reaches the host's settings service.
        [Fact]
        public void SettingChangedThroughProxyIsReadBack()
        {
            var host = new FakeHost();
            var settings = Container(host).Resolve<ISettingsServiceClient>();
            settings.SetValue(new SettingsSetArgs { Section = "General", Key = "Language", Value = "de-DE" });
            Assert.Equal("de-DE", settings.GetValue(new SettingsGetArgs { Section = "General", Key = "Language" }).Value);
            SpinWait.SpinUntil(() => host.Requests.Count > 0, 5000);
            var request = host.Requests.Single();
            Assert.Equal(typeof(ISettingsServiceHost), request.Item1);
            Assert.Equal("SetValue", request.Item3);
            Assert.Equal("de-DE", ((SettingsSetArgs)request.Item4).Value);
        }

        // Settings: a key read with IgnoreCache asks the host, and the silent-mode key is never cached.
        [Fact]
        public void SettingReadIgnoringCacheAsksHost()
        {
            var host = new FakeHost { Answer = (m, a) => new SettingsGetResponse { Value = "1", Response = EResponse.Success } };
            var settings = Container(host).Resolve<ISettingsServiceClient>();
            var args = new SettingsGetArgs { Section = "UserInterface", Key = "SilentMode" };
            settings.GetValue(args);
            Assert.Equal("1", settings.GetValue(args).Value);
            Assert.Equal(2, host.Requests.Count(r => r.Item3 == "GetValue"));
        }

        // Junk scan: the "Junk" scanner proxy starts the host's junk scanner, reports progress while the host is
        // processing and Finished when it stops.
        [Fact]
        public void JunkScanReportsProgressAndFinish()
        {
            var polls = 0;
            var host = new FakeHost
            {
                Answer = (m, a) => m == "GetStatistics"
                    ? new ScannerStatisticsResponse { Response = ++polls < 3 ? EResponse.Processing : EResponse.Finished, TotalFoundItems = 7 * polls }
                    : new DefaultResponse { Response = EResponse.Success }
            };
            var scanner = Container(host).Resolve<IScannerServiceClient>("Junk");
            var states = new List<EResponse>();
            var found = new List<long>();
            var finished = new ManualResetEventSlim();
            scanner.OnProgress += (s, e) => found.Add(e.TotalCount);
            scanner.OnNewState += (s, state) => { states.Add(state); if (state == EResponse.Finished) finished.Set(); };
            Assert.Equal(EResponse.Success, scanner.StartScan(new ScannerStartScanArgs()).Response);
            Assert.True(finished.Wait(10000));
            Assert.Equal(new[] { EResponse.Processing, EResponse.Finished }, states.ToArray());
            Assert.Equal(new long[] { 7, 14 }, found.ToArray());
            Assert.All(host.Requests, r => Assert.Equal(typeof(IScannerServiceHost), r.Item1));
            Assert.Equal("Junk", host.Requests[0].Item2);
            Assert.Equal("StartScan", host.Requests[0].Item3);
        }

        // Framing: the client pipe greets, then sends "<id>#<envelope>" lines that the host side (033) parses back
        // into the method and its arguments, and reads the host's answer line as the response type.
        [Fact]
        public void ClientPipeFramesRequestsTheHostReads()
        {
            ContractExtensions.RegisterAdditionalTypes(typeof(DefaultResponse).Assembly);
            var pipeName = "OptimizerUiTest" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string seenMethod = null, seenKey = null;
            var server = Task.Run(() =>
            {
                using (var stream = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1))
                {
                    stream.WaitForConnection();
                    var reader = new StreamReader(stream, new UTF8Encoding(false));
                    Action<string> send = line => { var b = Encoding.UTF8.GetBytes(line); stream.Write(b, 0, b.Length); stream.Flush(); };
                    send(new DefaultResponse { Token = "t0k", Response = EResponse.Success }.CreateXml().AssembleResponse("0"));
                    var message = MessageCoordinator.ParseMessage(reader.ReadLine(), out var id).Wrap().Message;
                    seenMethod = message.Method;
                    seenKey = message.Token + "/" + ((SettingsGetArgs)message).Key;
                    send(new SettingsGetResponse { Value = "42", Response = EResponse.Success }.CreateXml().AssembleResponse(id));
                }
            });
            var client = new ClientCommunicationService();
            Assert.Equal(EResponse.Success, client.Connect(pipeName).Response);
            var answer = client.SendRequest<SettingsGetResponse>(typeof(ISettingsServiceHost), "", typeof(ISettingsServiceBase).GetMethod("GetValue"), new SettingsGetArgs { Key = "Language" });
            Assert.True(server.Wait(10000));
            Assert.Equal("42", answer.Value);
            Assert.Equal("GetValue", seenMethod);
            Assert.Equal("t0k/Language", seenKey);
        }

        private class ThrowingService
        {
            public DefaultResponse Fail(DefaultArgs args) => throw new InvalidOperationException("failed");
        }

        private class TestHostPipe : HostPipeServiceBase
        {
            public TestHostPipe() { m_cancellationToken = new CancellationTokenSource(); AccessToken = "t0k"; }
            protected override bool ClientIsAllowedToConnect(NamedPipeServerStream serverStream) => true;
            public bool Receive(DefaultArgs request, NamedPipeServerStream stream) => MessageReceived("1", request.CreateXml(), stream);
        }

        // Host pipe (033): a request whose service method throws is answered as failed and does not throw out of the
        // pipe's receive loop, which would end the pipe for every later request.
        [Fact]
        public void HostPipeOutlivesAServiceMethodThatThrows()
        {
            ContractExtensions.RegisterAdditionalTypes(typeof(DefaultResponse).Assembly);
            var host = new TestHostPipe { ParentType = typeof(ThrowingService), ParentObject = new ThrowingService() };
            using (var stream = new NamedPipeServerStream("OptimizerUiTest" + Guid.NewGuid().ToString("N").Substring(0, 8), PipeDirection.InOut, 1))
                Assert.Null(Record.Exception(() => host.Receive(new DefaultArgs { Method = "Fail", Token = "t0k" }, stream)));
        }

        // Popups: the close command of a popup view model (a DelegateCommand) marks the close button pressed and
        // closes the popup window the container holds under the popup's type.
        [Fact]
        public void PopupCloseCommandClosesItsWindow()
        {
            var container = new UnityContainer();
            var window = new FakeWindow();
            container.RegisterInstance<IShow>(PopupDialogType.LicenseExpiredPopup.ToString(), window);
            container.RegisterType<LicenseExpiredWindowViewModel>(new ContainerControlledLifetimeManager());
            var vm = container.Resolve<LicenseExpiredWindowViewModel>();
            ICommand close = vm.CloseWindow;
            Assert.True(close.CanExecute(null));
            close.Execute(null);
            Assert.True(vm.CloseButtonIsPressed);
            Assert.Equal(1, window.Closed);
        }
    
        // Exclusions page: showing it loads the lists through the exclusion-list proxy; its OK command can't run
        // until the cookie list has loaded.
        [Fact]
        public void ExclusionsPageLoadsListsAndEnablesOk()
        {
            var host = new FakeHost
            {
                Answer = (m, a) => new ExclusionListResponse(false, ((GetExclusionListRequest)a).ExclusionType == ExclusionType.FilesAndFolders ? new[] { @"C:\keep\*" } : new string[0])
            };
            var container = Container(host);
            var dialogs = new FakeFileDialogs();
            container.RegisterInstance<IOpenFileDialog>(dialogs);
            container.RegisterInstance<IFolderBrowserDialog>(dialogs);
            // The page is internal: the views reach it by name through the ViewModels module, and bind to it.
            container.RegisterType<Microsoft.Practices.Prism.Modularity.IModule, ViewModels.Module>("vm", new ContainerControlledLifetimeManager());
            container.Resolve<Microsoft.Practices.Prism.Modularity.IModule>("vm").Initialize();
            var vm = container.Resolve<object>("SettingsExclusionsPageViewModel");
            var ok = (ICommand)vm.GetType().GetProperty("ResultOk").GetValue(vm);
            Assert.False(ok.CanExecute(null));
            ((Infrastructure.Presentation.IViewModelEvents)vm).OnShowView();
            Assert.True(ok.CanExecute(null));
            Assert.Equal(@"C:\keep\*", ((IEnumerable<string>)vm.GetType().GetProperty("FileExclusions").GetValue(vm)).Single());
            Assert.Contains(host.Requests, r => r.Item1 == typeof(IExclusionListServiceHost) && r.Item3 == "GetList");
        }

        // Exclusions page: the cookie chosen in the keep list moves to the cleanup list, and the move ends (no view
        // clears the choice here).
        [Fact]
        public void ExclusionsPageMovesTheChosenCookieToCleanup()
        {
            var host = new FakeHost
            {
                Answer = (m, a) => new ExclusionListResponse(false, (a as GetExclusionListRequest)?.ExclusionType == ExclusionType.Cookies ? new[] { "example.com" } : new string[0])
            };
            var container = Container(host);
            var dialogs = new FakeFileDialogs();
            container.RegisterInstance<IOpenFileDialog>(dialogs);
            container.RegisterInstance<IFolderBrowserDialog>(dialogs);
            container.RegisterType<Microsoft.Practices.Prism.Modularity.IModule, ViewModels.Module>("vm", new ContainerControlledLifetimeManager());
            container.Resolve<Microsoft.Practices.Prism.Modularity.IModule>("vm").Initialize();
            var vm = container.Resolve<object>("SettingsExclusionsPageViewModel");
            Func<string, object> get = name => vm.GetType().GetProperty(name).GetValue(vm);
            ((Infrastructure.Presentation.IViewModelEvents)vm).OnShowView();
            vm.GetType().GetProperty("ExclCookieSelected").SetValue(vm, "example.com");
            Assert.True(Task.Run(() => ((ICommand)get("ExclToCleanup")).Execute(null)).Wait(10000));
            Assert.Empty((IEnumerable<string>)get("KeepCookieList"));
            Assert.Equal(new[] { "example.com" }, (IEnumerable<string>)get("RemoveCookieList"));
        }
    }
}
