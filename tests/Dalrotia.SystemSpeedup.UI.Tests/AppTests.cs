using System.Linq;
using System.Windows.Threading;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.ViewModels;
using Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Tools;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using Xunit;

namespace Dalrotia.SystemSpeedup.UI.Tests
{
    // The main app's (077) shell, pages and services. Its start builds the container from 140's, 107's and 127's
    // modules (ModuleLoader); under Mono the first two can't initialize (they scan their assemblies, whose WPF-typed
    // classes Mono cannot load), so the container here takes 127's module and the registrations the pages need:
    // view models by name as 140's module registers them, 107's services as its module does, plain objects named as
    // the views.
    public class AppTests
    {
        private readonly UnityContainer _c = new UnityContainer();
        private readonly MainWindowViewModel _main = new MainWindowViewModel();

        public AppTests()
        {
            _c.RegisterType(typeof(IModule), typeof(Core.Client.Services.Module), typeof(Core.Client.Services.Module).FullName, new ContainerControlledLifetimeManager());
            _c.Resolve<IModule>(typeof(Core.Client.Services.Module).FullName).Initialize();
            _c.RegisterInstance(Dispatcher.CurrentDispatcher);
            _c.RegisterInstance(new Localization());
            _c.RegisterType<IDialogService, Views.DialogService>(new ContainerControlledLifetimeManager());
            _c.RegisterInstance<object>("MainWindowViewModel", _main);
            _main.Container = _c;
            _c.RegisterType<object, BootOptimizerViewModel>("BootOptimizerViewModel", new ContainerControlledLifetimeManager());
            _c.RegisterType<object, OneClickFixOverviewViewModel>("OneClickFixOverviewViewModel", new ContainerControlledLifetimeManager());
            foreach (var page in new object[] { new Overview(), new FileSearch(), new BootOptimizer(), new BootOptimizerDashboard(), new LargeFileFinderMain() })
                _c.RegisterInstance<object>(page is Overview ? "OneClickFixOverview" : page.GetType().Name, page);
        }

        // System tools board: built with the dialog service 107's module registers (and 127's proxies; the power
        // schemes query, sent when the board is built, is answered by a fake).
        [Fact]
        public void SystemToolsBoardGetsDialogService()
        {
            _c.RegisterInstance<IPowerModeServiceClient>(new FakePowerMode());
            var board = _c.Resolve<SystemToolsBoardViewModel>();
            Assert.IsType<Views.DialogService>(board.DialogService);
        }

        // Start page: "-FileSearch" (116's menu entry), "FileSearch" (without the switch) and "-LargeFileFinder" open
        // their pages first; an unknown page opens the overview.
        [Fact]
        public void CommandLinePageIsFirstPage()
        {
            _main.ShowStartPage(MainWindowViewModel.StartPageOf("-FileSearch"));
            _main.OnShowView();
            Assert.IsType<FileSearch>(_main.ActivePage);
            Assert.Equal(MainPages.MenuFileSearch, _main.ActiveTab);

            _main.ShowStartPage(MainWindowViewModel.StartPageOf("-LargeFileFinder"));
            Assert.IsType<LargeFileFinderMain>(_main.ActivePage);
            _main.ShowStartPage(MainWindowViewModel.StartPageOf("FileSearch"));
            Assert.IsType<FileSearch>(_main.ActivePage);

            _main.ShowStartPage(MainWindowViewModel.StartPageOf("-NoSuchPage"));
            Assert.IsType<Overview>(_main.ActivePage);
        }

        // Tabs: the overview's startup-boost link shows the boot optimizer's page, which opens on its dashboard.
        [Fact]
        public void StartupBoostTabShowsBootOptimizer()
        {
            ((OneClickFixOverviewViewModel)_c.Resolve<object>("OneClickFixOverviewViewModel")).OpenStartupBoost.Execute(null);

            Assert.Equal(MainPages.MenuStartupBoost, _main.ActiveTab);
            Assert.IsType<BootOptimizer>(_main.ActivePage);
            Assert.IsType<BootOptimizerDashboard>(((BootOptimizerViewModel)_c.Resolve<object>("BootOptimizerViewModel")).ActivePage);
        }

        // Settings: the exclusions page takes 107's file dialogs (it adds files and folders); without them the
        // settings page failed to open.
        [Fact]
        public void SettingsExclusionsPageGetsFileDialogs()
        {
            _c.RegisterType<IOpenFileDialog, Views.OpenFileDialogService>();
            _c.RegisterType<IFolderBrowserDialog, Views.FolderBrowserDialogService>();
            var page = typeof(MainWindowViewModel).Assembly.GetType("Dalrotia.SystemSpeedup.UI.ViewModels.SettingsExclusionsPageViewModel"); // internal
            _c.RegisterType(typeof(object), page, page.Name, new ContainerControlledLifetimeManager());
            Assert.IsType(page, _c.Resolve<object>(page.Name));
        }

        // Settings: the Scanner and RealTimeOptimizer tabs find their view models under "<ViewKey>ViewModel", the name
        // 140's module registers them by; a changed row saves "1"/"0" under the Section/Key the host reads (095's scans
        // ReadSetting("Scanner", "SkipCreatedWithinEnabled") == 1, 128's start RTO\Enabled).
        [Fact]
        public void SettingsScannerAndRealTimeOptimizerRowsSaveTheKeysTheHostReads()
        {
            var settings = new ViewModelTests.FakeSettings();
            _c.RegisterInstance<ISettingsServiceClient>(settings);
            foreach (var name in new[] { "SettingsScannerPageViewModel", "SettingsRealTimeOptimizerPageViewModel" })
                _c.RegisterType(typeof(object), typeof(MainWindowViewModel).Assembly.GetType("Dalrotia.SystemSpeedup.UI.ViewModels." + name), name, new ContainerControlledLifetimeManager()); // internal
            var window = _c.Resolve<SettingsViewModel>();
            var rows = ((System.Collections.Generic.IEnumerable<SettingsTabinfo>)window.SettingsInfos).Where(t => _c.IsRegistered<object>(t.ViewKey + "ViewModel"))
                .Select(t => _c.Resolve<object>(t.ViewKey + "ViewModel")).ToList();
            Assert.Equal(2, rows.Count);
            var items = rows.SelectMany(vm => (System.Collections.Generic.IEnumerable<SettingsParameterInfo>)vm.GetType().GetProperty("Items").GetValue(vm)).ToList();

            var skip = items.OfType<SettingsParameterCheckboxEditInfo>().Single();
            Assert.Equal(false, skip.Value);
            Assert.Equal("30", skip.EditValue);
            skip.EditValue = "7";
            skip.Value = true;
            items.OfType<SettingsParameterCheckboxInfo>().Single(i => (string)i.Key == "Enabled").Value = true;

            Assert.Contains("Scanner/SkipCreatedWithinEnabled=1", settings.Values);
            Assert.Contains("Scanner/SkipCreatedWithin=7", settings.Values);
            Assert.Equal("RTO/Enabled=1", settings.Values.Last());
        }

        // File shredder: the shredding board opens it on its choose page. (Past that it doesn't run under Mono: the
        // choose page's items hold a WPF ImageSource and the progress page calls Dispatcher.Invoke(Action), which
        // Mono's WindowsBase lacks.)
        [Fact]
        public void ShreddingBoardOpensFileShredder()
        {
            _c.RegisterInstance<IMixpanelServiceClient>(new ViewModelTests.FakeSettings());
            _c.RegisterType<object, FileShredderMainViewModel>("FileShredderMainViewModel", new ContainerControlledLifetimeManager());
            _c.RegisterInstance<object>("FileShredderMain", new FileShredderMain());
            _c.RegisterInstance<object>("FileShredderChoose", new FileShredderChoose());

            _c.Resolve<ShreddingBoardViewModel>().ShredderCommand.Execute(null);

            Assert.IsType<FileShredderMain>(_main.ActivePage);
            Assert.IsType<FileShredderChoose>(((FileShredderMainViewModel)_c.Resolve<object>("FileShredderMainViewModel")).ActivePage);
            Assert.True(_main.BlockMainMenu);
        }

        // File finders: the free-up-space board opens a finder's wizard on its first page, and the wizard's way back
        // (ExitToDashboard) shows the board again.
        [Fact]
        public void FreeUpSpaceBoardOpensFinderThatExitsToIt()
        {
            _c.RegisterType<object, LargeFileFinderMainViewModel>("LargeFileFinderMainViewModel", new ContainerControlledLifetimeManager());
            _c.RegisterInstance<object>("FreeUpSpaceBoard", new FreeUpSpaceBoard());

            _c.Resolve<FreeUpSpaceBoardViewModel>().LargeFileFinderCommand.Execute(null);
            var finder = (LargeFileFinderMainViewModel)_c.Resolve<object>("LargeFileFinderMainViewModel");
            Assert.IsType<LargeFileFinderMain>(_main.ActivePage);
            Assert.NotNull(finder.ActivePage);

            finder.ExitToDashboard(true);
            Assert.IsType<FreeUpSpaceBoard>(_main.ActivePage);
            Assert.Null(finder.ActivePage);
        }

        // Defragmenter: the drive choice's Analyze message has the host's defragmenter (095, through 127's proxy) analyse
        // the drives for the user, and the page follows the host's status; the native defrag engine can't run under Mono,
        // so the host's run waits on it until the page's Cancel ends it, and the page goes back to the drive choice. (A
        // finished analysis hands its drives to the drives page as DefragmenterDriveItems, which hold a WPF Brush that
        // Mono can't load.)
        [Fact]
        public void DefragmenterAnalysisRunsTheDrivesOnTheHost()
        {
            var host = StartDefragmenterHost(out var dir);
            _c.RegisterType<object, DefragmenterAnalyzeViewModel>("DefragmenterAnalyzeViewModel", new ContainerControlledLifetimeManager());
            _c.RegisterInstance<object>("DefragmenterSelectDrives", new DefragmenterSelectDrives());
            var page = (DefragmenterAnalyzeViewModel)_c.Resolve<object>("DefragmenterAnalyzeViewModel"); // as its view takes it
            var polls = 0;
            page.PropertyChanged += (s, e) => polls++;

            Messenger.Default.Send(new StartDefragmenterAnalyzeMessage { Drives = new System.Collections.Generic.List<char> { 'C' } });
            var status = host.Resolve<IDefragmenterServiceHost>().GetStatus();
            Assert.Equal(EResponse.Busy, status.Response);
            Assert.Equal(DefragRequester.DiskDefragmenter, status.Requester);
            Assert.True(Assert.Single(status.Drives).AnalysingMode);
            Assert.True(System.Threading.SpinWait.SpinUntil(() => polls > 2, 10000)); // the page follows the run

            page.CancelCommand.Execute(null);
            ShowsPage<DefragmenterSelectDrives>();
            Assert.NotEqual(EResponse.Busy, host.Resolve<IDefragmenterServiceHost>().GetStatus().Response);
            StopDefragmenterHost(host, dir);
        }

        // Defragmenter: the optimize page, sent the analysed drives (as the drives page's Defrag sends them), has the host's
        // defragmenter optimise each for the user and follows the host's status to the end of the run, then hands the
        // drives to the done page. The native defrag engine can't run under Mono, so the host's run waits on it until the
        // page's Cancel ends it.
        [Fact]
        public void DefragmenterOptimizeRunsTheDrivesOnTheHost()
        {
            var host = StartDefragmenterHost(out var dir);
            _c.RegisterType<object, DefragmenterOptimizeViewModel>("DefragmenterOptimizeViewModel", new ContainerControlledLifetimeManager());
            _c.RegisterInstance<object>("DefragmenterDone", new DefragmenterDone());
            var page = (DefragmenterOptimizeViewModel)_c.Resolve<object>("DefragmenterOptimizeViewModel"); // as its view takes it
            DefragmenterOptimizeResultsMessage done = null;
            Messenger.Default.Register<DefragmenterOptimizeResultsMessage>(this, m => done = m);
            var polls = 0;
            page.PropertyChanged += (s, e) => polls++;

            Messenger.Default.Send(new StartDefragmenterOptimizeMessage { Drives = new System.Collections.Generic.List<DefragmenterDriveInformation> { new DefragmenterDriveInformation { Letter = 'C' } } });
            var status = host.Resolve<IDefragmenterServiceHost>().GetStatus();
            Assert.Equal(EResponse.Busy, status.Response);
            Assert.Equal(DefragRequester.DiskDefragmenter, status.Requester);
            Assert.Equal(Core.Common.Library.Defragmenter.DefragmenterMode.Repair, Assert.Single(status.Drives, d => d.Drive == 'C').Mode);
            Assert.True(System.Threading.SpinWait.SpinUntil(() => polls > 2, 10000)); // the page follows the run

            page.CancelCommand.Execute(null);
            Assert.True(System.Threading.SpinWait.SpinUntil(() => done != null, 10000));
            Assert.Equal(new[] { 'C' }, done.Drives);
            ShowsPage<DefragmenterDone>();
            status = host.Resolve<IDefragmenterServiceHost>().GetStatus();
            Assert.NotEqual(EResponse.Busy, status.Response);
            Assert.True(status.Drives.Single().IsCanceled);
            StopDefragmenterHost(host, dir);
        }

        // Startup optimizer exclusions: an entry saved to the boot list (through 127's proxy, as the settings page saves its
        // boot list) and one whitelisted on the boot results page (its SetWhiteListed saves the entry's ExclusionOf; the page
        // itself holds a WPF ListCollectionView, not under Mono) are kept, and the boot scan's exclusions skip both, of the
        // kind the scan gives a machine Run entry.
        [Fact]
        public void BootExclusionIsSavedAndSkippedByTheBootScan()
        {
            var host = StartDefragmenterHost(out var dir);
            var exclusions = _c.Resolve<IExclusionListServiceClient>();
            var saved = exclusions.GetList(new GetExclusionListRequest { ExclusionType = ExclusionType.OptimizeBoot }).List;
            var title = "SsTest" + System.Guid.NewGuid().ToString("N");
            var whitelisted = new BootStoreItem { Kind = BootStoreItemKind.RegMachine, Title = title + "B", SystemPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Run" };
            exclusions.SetList(new SetExclusionListRequest(ExclusionType.OptimizeBoot, saved.Concat(new[] { "1;" + title + @";HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Run",
                BootOptimizerResultItem.ExclusionOf(whitelisted) }).ToList()));
            try
            {
                var scan = new Core.Host.Services.Utilities.BootOptimizerExclusions(); // as the boot scan loads them
                scan.Init(host);
                scan.Load(System.Diagnostics.Process.GetCurrentProcess().SessionId);
                Assert.True(scan.Match(new BootStoreItem { Kind = BootStoreItemKind.RegMachine, Title = title }));
                Assert.True(scan.Match(whitelisted));
            }
            finally
            {
                exclusions.SetList(new SetExclusionListRequest(ExclusionType.OptimizeBoot, saved));
                StopDefragmenterHost(host, dir);
            }
        }

        /// <summary>The host's services as the host program joins them (its database in a temp folder), reached through 127's proxies.</summary>
        private IUnityContainer StartDefragmenterHost(out string dir)
        {
            dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ssui-" + System.Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(dir);
            var host = new UnityContainer();
            host.RegisterType<IModule, Core.Host.Database.Module>(typeof(Core.Host.Database.Module).FullName, new ContainerControlledLifetimeManager());
            var db = (Core.Host.Database.Module)host.Resolve<IModule>(typeof(Core.Host.Database.Module).FullName);
            db.DatabaseName = System.IO.Path.Combine(dir, "brain.sqlite");
            db.Initialize();
            host.Resolve<Core.Host.Services.Module>().Initialize();
            _c.RegisterInstance<IClientCommunicationService>(new Loopback(host));
            _c.RegisterType<IMessageBox, Views.MessageBoxService>(new ContainerControlledLifetimeManager());
            _c.RegisterType<object, DefragmenterMainViewModel>("DefragmenterMainViewModel", new ContainerControlledLifetimeManager());
            return host;
        }

        private static void StopDefragmenterHost(IUnityContainer host, string dir)
        {
            host.Resolve<Infrastructure.Database.IDatabaseService>().Dispose();
            System.IO.Directory.Delete(dir, true);
        }

        /// <summary>The page goes on to the next page on the UI thread.</summary>
        private void ShowsPage<TPage>()
        {
            var defragmenter = (DefragmenterMainViewModel)_c.Resolve<object>("DefragmenterMainViewModel");
            Assert.True(System.Threading.SpinWait.SpinUntil(() =>
            {
                var frame = new DispatcherFrame();
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, (System.Action)(() => frame.Continue = false));
                Dispatcher.PushFrame(frame);
                return defragmenter.ActivePage is TPage;
            }, 10000));
        }

        private class DefragmenterDone { }
        private class DefragmenterSelectDrives { }

        private class FakePowerMode : IPowerModeServiceClient
        {
            public DefaultResponse QuerySchemes() => new DefaultResponse();
            public DefaultResponse QueryCurrentState() => null;
            public DefaultResponse SwitchCurrentState(SwitchStateRequest request) => null;
            public SwitchServicesProgress GetSwitchingProgress() => null;
            public Core.Services.PowerSchemesListResponse GetQuerySchemesStatus() => null;
            public CurrentStateResponse GetQueryCurrentState() => null;
            public Core.Services.BatterySaverResponse IsBatterySaverEnabled() => null;
            public DefaultResponse QueryCurrentMode() => null;
            public DefaultResponse SwitchCurrentMode(SwitchModeRequest request) => null;
            public event System.Action<SwitchServicesProgress> OnProgress;
            public event OnSwitchCurrentModeHandler OnSwitchCurrentState;
            public event OnQueryPowerSchemesHandler OnQueryPowerSchemes;
            public event OnQueryCurrentStateHandler OnQueryCurrentState;
            public event OnQueryCurrentModeHandler OnQueryCurrentMode;
            public event OnSwitchCurrentModeHandler OnSwitchCurrentMode;
        }

        private class FileShredderMain { }
        private class FileShredderChoose { }
        private class Overview { }
        private class FileSearch { }
        private class BootOptimizer { }
        private class BootOptimizerDashboard { }
        private class LargeFileFinderMain { }
        private class FreeUpSpaceBoard { }
    }
}
