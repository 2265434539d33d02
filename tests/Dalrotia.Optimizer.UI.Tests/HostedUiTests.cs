using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Dalrotia.Optimizer.Core.Common.Library.FileShredder.Model;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Communication.Pipes;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.ViewModels;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using Xunit;

namespace Dalrotia.Optimizer.UI.Tests
{
    /// <summary>
    /// The host end in-process: each request goes to the host's own service (030's Module) as the host pipe
    /// dispatches it (method by name on the service's interfaces), arguments and answer through the pipe's XML.
    /// </summary>
    internal class HostLoopback : IClientCommunicationService
    {
        public readonly IUnityContainer Host = new UnityContainer();

        public HostLoopback() => Host.Resolve<Core.Host.Services.Module>().Initialize();

        public DefaultResponse Connect(string hostServicePipeName) => new DefaultResponse { Response = EResponse.Success };
        public DefaultResponse Disconnect() => new DefaultResponse { Response = EResponse.Success };
        public bool IsConnected() => true;

        public event Action<Type, string> Sent;
        public event Action<Message> Received;

        private readonly object _sendLock = new object();

        /// <summary>One request at a time, as 025's pipe client sends them (its _sendLock).</summary>
        public T SendRequest<T>(Type type, string registrationName, MethodBase method, DefaultArgs arguments) where T : DefaultResponse, new()
        {
            lock (_sendLock)
            {
                arguments.Method = method.Name;
                var message = arguments.CreateXml().Wrap().Message;
                Received?.Invoke(message);
                var service = Host.Resolve(type, registrationName);
                var target = type.GetInterfaces().Concat(new[] { type }).Select(i => i.GetMethod(method.Name)).First(m => m != null);
                var answer = (Message)target.Invoke(service, target.GetParameters().Length == 0 ? null : new object[] { message });
                Sent?.Invoke(type, method.Name);
                return answer.CreateXml().CreateResponse<T>();
            }
        }
    }

    /// <summary>The message box the views module would give: records the texts, answers No.</summary>
    internal class FakeMessageBox : IMessageBox
    {
        public readonly System.Collections.Generic.List<string> Texts = new System.Collections.Generic.List<string>();
        public bool? Show(string messageBoxText, MessageBoxButton button) => Show(null, messageBoxText, button, MessageBoxImage.None, MessageBoxResult.None, MessageBoxOptions.None);
        public bool? Show(string messageBoxText, MessageBoxButton button, MessageBoxImage icon) => Show(messageBoxText, button);
        public bool? Show(string messageBoxText, MessageBoxButton button, MessageBoxImage icon, bool useSeparateWindow) => Show(messageBoxText, button);
        public bool? Show(object owner, string messageBoxText, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options, object customContent = null, bool useSeparateWindow = false)
        {
            lock (Texts) Texts.Add(messageBoxText);
            return false;
        }
        public int Show(string messageBoxText, string[] buttonTitles, MessageBoxImage icon, uint highlightedInfo = 0) => Show(messageBoxText, MessageBoxButton.YesNo) == true ? 0 : 1;
    }

    /// <summary>The host's power-scheme backend reads Windows' active scheme through the product's native library (not here): one fixed scheme.</summary>
    internal class FakePowerSchemes : Core.Services.Interface.IPowerSchemeManagerBackend
    {
        public string GetActiveScheme() => "{381B4222-F694-41F0-9685-FF5BB260DF2E}";
        public string GetSchemeList() => "";
        public void SetActiveScheme(string scheme) { }
    }

    /// <summary>The host's defrag engine wrapper runs the native defrag library (not here): records the script, ends the job at once.</summary>
    internal class FakeDefragEngine : Core.Host.Services.Utilities.IDefragDll
    {
        public readonly System.Collections.Generic.List<Core.Host.Services.Utilities.DefragScripts.ScriptNames> Scripts = new System.Collections.Generic.List<Core.Host.Services.Utilities.DefragScripts.ScriptNames>();
        public event Core.Host.Services.Utilities.OnProgressHandler OnProgress;
        public event Core.Host.Services.Utilities.OnNextStageHandler OnNextStage;
        public event Action OnFinished;
        public event Action OnReleased;
        public bool IsBusy() => false;
        public string GetStatistics(Core.Host.Services.Utilities.DefragStatistics stat) => "";
        public bool Start(string volume = "C:", Core.Host.Services.Utilities.DefragScripts.ScriptNames script = default, int dbgLevel = 0)
        {
            lock (Scripts) Scripts.Add(script);
            OnFinished?.Invoke();
            return true;
        }
        public void Stop() { }
    }

    public class HostedUiTests
    {
        /// <summary>A UI thread running its dispatcher, for the view models' Dispatcher.Invoke from the proxies' threads.</summary>
        private static readonly Lazy<System.Windows.Threading.Dispatcher> UiThread = new Lazy<System.Windows.Threading.Dispatcher>(() =>
        {
            System.Windows.Threading.Dispatcher dispatcher = null;
            var ready = new ManualResetEventSlim();
            new Thread(() => { dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher; ready.Set(); System.Windows.Threading.Dispatcher.Run(); }) { IsBackground = true }.Start();
            ready.Wait();
            return dispatcher;
        });

        /// <summary>
        /// 038's container as App.OnStartup fills it (ModuleLoader: UI.Common, UI.ViewModels, Client.Services; the
        /// WPF views module cannot load under Mono, so the dialog services it registers are faked), its proxies
        /// answered by the host's services.
        /// </summary>
        internal static IUnityContainer UiContainer(out HostLoopback host)
        {
            var container = new UnityContainer();
            var modules = new[] { typeof(Common.Module), typeof(ViewModels.Module), typeof(Core.Client.Services.Module) };
            foreach (var m in modules)
                container.RegisterType(typeof(IModule), m, m.FullName, new ContainerControlledLifetimeManager());
            foreach (var m in modules)
                container.Resolve<IModule>(m.FullName).Initialize();
            var dialogs = new FakeFileDialogs();
            container.RegisterInstance<IOpenFileDialog>(dialogs);
            container.RegisterInstance<IFolderBrowserDialog>(dialogs);
            container.RegisterInstance<IMessageBox>(new FakeMessageBox());
            container.RegisterInstance<IClientCommunicationService>(host = new HostLoopback());
            container.RegisterInstance(UiThread.Value);
            return container;
        }

        // Settings window: its "Exclusions" dependency is the exclusion lists' view model, which loads them from the host.
        [Fact]
        public void SettingsWindowGetsTheExclusionLists()
        {
            var container = UiContainer(out var host);
            var settings = (SettingsViewModel)container.Resolve<object>("SettingsViewModel");
            Assert.Equal("SettingsExclusionsPageViewModel", settings.ExclusionList.GetType().Name);
            var exclusions = host.Host.Resolve<IExclusionListServiceHost>();
            var kept = exclusions.GetList(new GetExclusionListRequest { ExclusionType = ExclusionType.File }).List;
            var key = "/tmp/UiTest" + Guid.NewGuid().ToString("N");
            exclusions.SetList(new SetExclusionListRequest(ExclusionType.File, kept.Concat(new[] { key })));
            try
            {
                ((Infrastructure.Presentation.IViewModelEvents)settings.ExclusionList).OnShowView();
                Assert.Contains(key, (System.Collections.Generic.IEnumerable<string>)settings.ExclusionList.GetType().GetProperty("FileExclusions").GetValue(settings.ExclusionList));
            }
            finally
            {
                exclusions.SetList(new SetExclusionListRequest(ExclusionType.File, kept));
            }
        }

        // Boot optimizer: the dashboard's scan command shows the scanning page and the analysis reaches the host's
        // boot scan, whose answer (here the free licence's refusal, or a finished scan) ends the scanning page.
        [Fact]
        public void DashboardScanReachesTheHostsBootScan()
        {
            var container = UiContainer(out var host);
            var calls = 0;
            host.Sent += (type, method) => { if (type == typeof(IBootScanServiceHost) && method == "Analyze") calls++; };
            var bootOptimizer = (BootOptimizerViewModel)container.Resolve<object>("BootOptimizerViewModel");
            var scanning = (BootOptimizerScanningViewModel)container.Resolve<object>("BootOptimizerScanningViewModel");
            bootOptimizer.ScanCommand.Execute(null);
            Assert.Equal(Resources.Text.Localization.Analyzing, scanning.StatusText);
            Assert.True(SpinWait.SpinUntil(() => calls == 1 && !scanning.ProgressIsIndeterminate, 20000));
        }

        // File shredder: the page's shred command hands the listed file and the chosen method to the host's shredder;
        // when it ends the list holds what the host left (a file it refused or could not delete), nothing else.
        [Fact]
        public void ShredderPageShredsThroughTheHost()
        {
            var container = UiContainer(out var host);
            FileShredderArgs sent = null;
            host.Received += args => sent = args as FileShredderArgs ?? sent;
            var file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "shred-" + Guid.NewGuid().ToString("N") + ".txt");
            System.IO.File.WriteAllText(file, "secret");
            var shredder = (ShredderViewModel)container.Resolve<object>("ShredderViewModel");
            Assert.False(shredder.ShredCommand.CanExecute(null));
            shredder.FileNames.Add(file);
            shredder.SelectedMethod = shredder.DeletionMethods.Last();
            shredder.ShredCommand.Execute(null);
            Assert.Equal(new[] { file }, sent.FileNames);
            Assert.Equal(ShredderMethods.Gutmann, sent.DeletionMethod);
            Assert.True(SpinWait.SpinUntil(() => !shredder.InProgress, 30000));
            Assert.True(SpinWait.SpinUntil(() => shredder.FileNames.Count == (System.IO.File.Exists(file) ? 1 : 0), 5000));
            Assert.Equal(System.IO.File.Exists(file) ? 0 : 1, shredder.ShreddedCount);
            System.IO.File.Delete(file);
        }

        // Power profiles: the settings page's chosen profile reads its rows from the host's settings; a row changed
        // in the profile in force is saved there and has the host's power-mode service switch to that profile again.
        [Fact]
        public void PowerProfileChoiceReachesTheHost()
        {
            var container = UiContainer(out var host);
            host.Host.RegisterInstance<Core.Services.Interface.IPowerSchemeManagerBackend>(new FakePowerSchemes());
            var settings = host.Host.Resolve<ISettingsServiceHost>();
            Func<string, string, string> get = (section, key) => settings.GetValue(new SettingsGetArgs { Section = section, Key = key, Default = "", IgnoreCache = true }).Value;
            Action<string, string, string> set = (section, key, value) => settings.SetValue(new SettingsSetArgs { Section = section, Key = key, Value = value });
            const string turbo = @"Power Profiles\TurboBoostMode";
            string oldAudio = get(turbo, "StopAudio"), oldMode = get("Power Profiles", "PowerMode");
            try
            {
                set(turbo, "StopAudio", "0");
                set("Power Profiles", "PowerMode", ((int)PowerMode.Performance).ToString());
                SwitchModeRequest sent = null;
                host.Received += m => sent = m as SwitchModeRequest ?? sent;
                var page = (SettingsPowerSchemesPageViewModel)container.Resolve<object>("SettingsPowerSchemesPageViewModel");
                page.ChangeSelectedProfile(1);
                var audio = page.Items.Single(r => (string)r.Key == "StopAudio");
                Assert.Equal(true, audio.Value);
                audio.Value = false;
                Assert.True(SpinWait.SpinUntil(() => sent != null && get(turbo, "StopAudio") == "1", 10000));
                Assert.Equal(PowerMode.Performance, sent.PowerMode);
            }
            finally
            {
                set(turbo, "StopAudio", oldAudio);
                set("Power Profiles", "PowerMode", oldMode);
            }
        }

        // Defragmenter: the drives chosen on the first page are analysed by the host's defragmenter, the analysed
        // drives' Defrag command has it optimise them for the user, and the done page gets the drives; the host runs
        // the scripts of the pages' modes.
        [Fact]
        public void DefragmenterRunsTheChosenDrivesOnTheHost()
        {
            var container = UiContainer(out var host);
            var started = new System.Collections.Generic.List<StartDefragmenterArgs>();
            host.Received += m => { if (m is StartDefragmenterArgs a) lock (started) started.Add(a); };
            var engine = new FakeDefragEngine();
            host.Host.RegisterInstance<Core.Host.Services.Utilities.IDefragDll>(engine);
            // The pages' views take their view models by name (SendMessage resolves the view first).
            foreach (var page in new[] { "DefragmenterAnalyzeViewModel", "DefragmenterDefragDrivesViewModel", "DefragmenterOptimizeViewModel" })
                container.Resolve<object>(page);
            DefragmenterOptimizeResultsMessage done = null;
            Messenger.Default.Register<DefragmenterOptimizeResultsMessage>(this, m => done = m);
            var select = (Dalrotia.Optimizer.UI.ViewModels.ViewModels.Tools.DefragmenterSelectDrivesViewModel)container.Resolve<object>("DefragmenterSelectDrivesViewModel");
            select.OnShowView();
            // One drive chosen (under Linux every mount's "letter" is '/', so one mount is kept).
            var chosen = select.Drives.First();
            foreach (var d in select.Drives) d.Checked = d == chosen;
            select.AnalyzeCommand.Execute(null);
            var drives = (Dalrotia.Optimizer.UI.ViewModels.ViewModels.Tools.DefragmenterDefragDrivesViewModel)container.Resolve<object>("DefragmenterDefragDrivesViewModel");
            Assert.True(SpinWait.SpinUntil(() => drives.DefragCommand.CanExecute(null), 20000));
            Assert.All(drives.Drives, d => Assert.Equal(chosen.Letter, d.Letter));
            drives.DefragCommand.Execute(null);
            Assert.True(SpinWait.SpinUntil(() => done != null, 20000));
            Assert.NotEmpty(done.Drives);
            Assert.All(done.Drives, l => Assert.Equal(chosen.Letter, l));
            Assert.Equal(new[] { Core.Common.Library.Defragmenter.DefragmenterMode.Analyze, Core.Common.Library.Defragmenter.DefragmenterMode.Defrag },
                started.Select(a => a.Drives.First().Mode).ToArray());
            Assert.Equal(new[] { Core.Host.Services.Utilities.DefragScripts.ScriptNames.AnalyzeDisk, Core.Host.Services.Utilities.DefragScripts.ScriptNames.DefragDisk }, engine.Scripts.ToArray());
            Assert.All(started, a => Assert.Equal(DefragRequester.User, a.Requester));
        }

        // Detailed results: a results page's Details opens the list, which asks the host's result items for that
        // subcategory; Back returns to the page that opened it.
        [Fact]
        public void DetailsListAsksTheHostForTheSubcategory()
        {
            var container = UiContainer(out var host);
            CategoryArgs asked = null;
            host.Received += m => asked = m as CategoryArgs ?? asked;
            container.Resolve<object>("DetailedResultsListViewModel");
            Messenger.Default.Send(new Common.Messaging.ShowScannerCategoryResultsMessage { PreviousViewKey = "AdvancedCleanerResults", Category = "Junk", Subcategory = "TempFiles" });
            Assert.Equal("Junk", asked.Category);
            Assert.Equal("TempFiles", asked.Subcategory);
            var resultsPage = new object();
            container.RegisterInstance<object>("AdvancedCleanerResults", resultsPage);
            var main = (MainWindowViewModel)container.Resolve<object>("MainWindowViewModel");
            ((DetailedResultsListViewModel)container.Resolve<object>("DetailedResultsListViewModel")).BackCommand.Execute(null);
            Assert.Same(resultsPage, main.ActivePage);
        }
    }
}
