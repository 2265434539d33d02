// The view models the others reach through the container and no first-commit file declares
// (MainWindowViewModel, the boot optimizer's page host and the dialogs), written from their callers.
using System;
using System.Threading;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Dalrotia.Optimizer.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.Common
{
    /// <summary>The main window's tabs.</summary>
    public enum MainPages { StartMenu, Settings, GameBooster }
}

namespace Dalrotia.Optimizer.UI.ViewModels
{
    /// <summary>The main window's shell: its tab, the page shown in its content area and whether the menu is blocked.</summary>
    public class MainWindowViewModel : ProxyViewModel
    {
        private bool _blockMainMenu;

        public MainWindowViewModel() { Name = "MainWindow"; }

        public MainPages ActiveTab { get; private set; }

        /// <summary>What closing the main window does instead of closing (set while an optimisation runs).</summary>
        public Action<IUnityContainer> ConfirmCloseApp { get; set; }

        public bool BlockMainMenu
        {
            get { return _blockMainMenu; }
            set { _blockMainMenu = value; Update("BlockMainMenu"); }
        }

        /// <summary>
        /// Chooses a tab of the main menu and shows its page (after the SystemSpeedup twin in 140): the startup tab
        /// (the overview's OpenStartupBoost) is the boot optimizer, the settings tab the settings window. The game
        /// booster tab is a plug-in run outside the window (GameBoosterPromo), so it shows no page here.
        /// </summary>
        public void SetActiveTab(MainPages page)
        {
            ActiveTab = page;
            Update("ActiveTab");
            if (TabPages.TryGetValue(page, out var viewKey))
                SetContentView(viewKey, PanelAnimationInfo.Animation.Fade, PanelAnimationInfo.Direction.Right);
        }

        private static readonly System.Collections.Generic.Dictionary<MainPages, string> TabPages = new System.Collections.Generic.Dictionary<MainPages, string>
        {
            { MainPages.StartMenu, "BootOptimizer" }, { MainPages.Settings, "Settings" }
        };

        /// <summary>
        /// The button bar's buttons: a main tab by its name (MainPages), or another page of the menu by its view's
        /// name (the overview, the disk and system tool boards).
        /// </summary>
        public System.Windows.Input.ICommand ShowPageCommand => GetCommand<string>("ShowPageCommand", name =>
        {
            if (BlockMainMenu) return;
            if (Enum.TryParse(name, out MainPages tab)) SetActiveTab(tab);
            else SetContentView(name, PanelAnimationInfo.Animation.Fade, PanelAnimationInfo.Direction.Right);
        });

        public void SetContentView(string viewKey, bool disableMenu) =>
            SetContentView(viewKey, PanelAnimationInfo.Animation.None, PanelAnimationInfo.Direction.None, disableMenu);

        public void SetContentView(string viewKey, PanelAnimationInfo.Animation animation, PanelAnimationInfo.Direction direction, bool disableMenu) =>
            SetContentView(viewKey, animation, direction, 0.5, 0, 0.5, disableMenu);

        /// <summary>Shows the page registered under viewKey with the given transition; disableMenu blocks the menu meanwhile.</summary>
        public void SetContentView(string viewKey, PanelAnimationInfo.Animation animation = PanelAnimationInfo.Animation.None,
            PanelAnimationInfo.Direction direction = PanelAnimationInfo.Direction.None, double duration = 0.5, double easingAmplitude = 0,
            double relativeSizeOfSplittingPanels = 0.5, bool disableMenu = false, bool keepBackground = false, bool keepHeader = false)
        {
            PanelAnimationInfo = new PanelAnimationInfo
            {
                AnimationType = animation.ToString(),
                TransitionDirection = direction.ToString(),
                Duration = duration,
                EasingAmplitude = easingAmplitude,
                RelativeSizeOfSplittingPanels = relativeSizeOfSplittingPanels
            };
            BlockMainMenu = disableMenu;
            SetActivePage(viewKey);
        }

        /// <summary>
        /// The window's first show: the main menu ("MainMenu") fills the window's button bar region, and the
        /// dashboard (the one-click fix overview) is the first page, as SystemSpeedup's main window starts.
        /// </summary>
        protected override void InitializeView()
        {
            var buttonBar = Regions.ButtonBar.ToString();
            if (Container.IsRegistered<IHasContent>(buttonBar) && Container.IsRegistered<object>("MainMenu"))
            {
                var region = Container.Resolve<IHasContent>(buttonBar);
                if (region.Content == null) region.Content = Container.Resolve<object>("MainMenu");
            }
            if (ActivePage == null) SetActivePage("OneClickFixOverview");
        }

        protected override void GetAnimationProperties(object newView, out PanelAnimationInfo.Direction direction, out PanelAnimationInfo.Animation animation)
        {
            direction = PanelAnimationInfo.Direction.None;
            animation = PanelAnimationInfo.Animation.None;
        }
    }

    /// <summary>
    /// The boot optimizer's page host (dashboard, scanning, progress, restarts). Its scan command (the dashboard's
    /// scan button) shows the scanning page (BootOptimizerShowScanningMessage) and has the host's boot scan analyse
    /// the startup items; when the scan ends the scanning page stops (BootOptimizerStopScanningMessage) and the
    /// dashboard shows again.
    /// </summary>
    public class BootOptimizerViewModel : ProxyViewModel
    {
        public BootOptimizerViewModel() { Name = "BootOptimizer"; }

        [Dependency]
        public IBootScanServiceClient BootScanService { get; set; }

        protected override void OnContainerSet()
        {
            base.OnContainerSet();
            // The scanning page's view model listens for the show message, so it exists before the first scan.
            Container.Resolve<object>(typeof(BootOptimizerScanningViewModel).Name);
        }

        public System.Windows.Input.ICommand ScanCommand => GetCommand("ScanCommand", () =>
        {
            Messenger.Default.Send(new BootOptimizerShowScanningMessage { Title = Resources.Text.Localization.Analyzing });
            Core.Common.Library.TaskFactory.Start("Start boot scan", () =>
            {
                BootScanService.OnFinished += OnScanFinished;
                // A scan the host refuses (busy, not allowed) ends at once; a started one ends when polling stops.
                if (BootScanService.Analyze(new BootScanAnalyzeArgs { SessionId = System.Diagnostics.Process.GetCurrentProcess().SessionId }).Response != EResponse.Success)
                    OnScanFinished(false);
            });
        });

        private void OnScanFinished(bool cancelled)
        {
            BootScanService.OnFinished -= OnScanFinished;
            Messenger.Default.Send(new BootOptimizerStopScanningMessage());
            Container.Resolve<System.Windows.Threading.Dispatcher>().BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                SetActivePage("BootOptimizerDashboard")));
        }

        protected override void InitializeView()
        {
            if (ActivePage == null) SetActivePage("BootOptimizerDashboard");
        }

        protected override void GetAnimationProperties(object newView, out PanelAnimationInfo.Direction direction, out PanelAnimationInfo.Animation animation)
        {
            direction = PanelAnimationInfo.Direction.Right;
            animation = PanelAnimationInfo.Animation.Fade;
        }
    }

    /// <summary>The one-click fix's clean step: the cleaner's progress page, entered from the fix's results.</summary>
    public class OneClickFixOptimizingViewModel : CleanerOptimizingViewModel { }

    /// <summary>The S.M.A.R.T. status of one disk, read from the host when the viewer opens.</summary>
    public class SmartStatusViewerViewModel : ViewModel2
    {
        [Dependency]
        public ISmartStatusServiceClient SmartStatusService { get; set; }

        public SmartStatusGetStatusResponse Status { get; private set; }

        public void Initialize(string serialNumber)
        {
            Status = SmartStatusService.GetStatus(new SmartStatusGetStatusArgs { DriveSerialNumber = serialNumber, DetailedInfo = true });
            Update("Status");
        }
    }

    /// <summary>The texts and the answer of the harmful-items confirmation dialog.</summary>
    public class HarmfullItemsConfirmationDialogViewModel : ViewModel2
    {
        public string HeadLine { get; private set; }
        public string WarningText { get; private set; }
        public string BottomLine { get; private set; }
        public MessageBoxResult Result { get; set; } = MessageBoxResult.No;

        public void Init(string headLine, string warningText, string bottomLine)
        {
            HeadLine = headLine;
            WarningText = warningText;
            BottomLine = bottomLine;
            Result = MessageBoxResult.No;
            Update("HeadLine"); Update("WarningText"); Update("BottomLine");
        }
    }

    /// <summary>
    /// The power-scheme settings page (after its SystemSpeedup twin in 140): the chosen profile (0 eco =
    /// "BatteryBoostMode", 1 performance = "TurboBoostMode") and the services it stops, read from and saved to the
    /// host's settings under "Power Profiles\&lt;profile&gt;". A change to the profile in force has the host's power-mode
    /// service apply that profile again.
    /// </summary>
    public class SettingsPowerSchemesPageViewModel : SettingsPagesBaseViewModel, IViewModelEvents
    {
        private static readonly PowerMode[] ProfileModes = { PowerMode.Eco, PowerMode.Performance };

        private static readonly System.Collections.Generic.Dictionary<string, string> Rows = new System.Collections.Generic.Dictionary<string, string>
        {
                { Resources.Text.Localization.SettingsPowerModeAeroEffect, "StopAeroEffect" },
                { Resources.Text.Localization.SettingsPowerModeNetwork, "StopNetwork" },
                { Resources.Text.Localization.SettingsPowerModeLanshare, "StopLanshare" },
                { Resources.Text.Localization.SettingsPowerModePrinterSupport, "StopPrinterSupport" },
                { Resources.Text.Localization.SettingsPowerModeAudio, "StopAudio" },
                { Resources.Text.Localization.SettingsPowerModeVideo, "StopVideo" },
                { Resources.Text.Localization.SettingsPowerModeScanner, "StopScanner" },
                { Resources.Text.Localization.SettingsPowerModeTabletInput, "StopTabletInput" },
                { Resources.Text.Localization.SettingsPowerModeAppCache, "StopAppCache" },
                { Resources.Text.Localization.SettingsPowerModeTasks, "StopTasks" },
                { Resources.Text.Localization.SettingsPowerModeWindowsUpdates, "StopWindowsUpdate" },
                { Resources.Text.Localization.SettingsPowerModeShareMedia, "StopShareMedia" },
                { Resources.Text.Localization.SettingsPowerModeLanView, "StopLanView" },
                { Resources.Text.Localization.SettingsPowerModeProxyAutoDetect, "StopProxyAutoDetect" }
        };

        private static readonly string[] ProfileKeys = { "BatteryBoostMode", "TurboBoostMode" };

        private int _selectedProfile;

        [Dependency]
        public IPowerModeServiceClient PowerModeService { get; set; }

        /// <summary>The profile shown (the page's chooser): 0 eco, 1 performance.</summary>
        public int SelectedProfile
        {
            get { return _selectedProfile; }
            set { if (value != _selectedProfile) ChangeSelectedProfile(value); }
        }

        public System.Collections.ObjectModel.ObservableCollection<SettingsParameterInfo> Items { get; private set; }

        private string ProfileSection => @"Power Profiles\" + ProfileKeys[_selectedProfile];

        protected override void OnContainerSet()
        {
            base.OnContainerSet();
            InitializeParameters(0);
            Messenger.Default.Register<RefreshSettingsMessage>(this, msg =>
            {
                if (msg.Name == ProfileSection) ApplyIfInForce(_selectedProfile);
            });
        }

        /// <summary>Shows the chosen profile: its rows read that profile's settings from the host.</summary>
        public void ChangeSelectedProfile(int index)
        {
            InitializeParameters(index);
            Update("SelectedProfile");
            Update("Items");
        }

        private void InitializeParameters(int profile)
        {
            _selectedProfile = profile;
            // Each row stores whether the service keeps running (the inverse of the box: the profile's "stop" checkboxes).
            Items = new System.Collections.ObjectModel.ObservableCollection<SettingsParameterInfo>();
            foreach (var row in Rows)
                Items.Add(new SettingsParameterCheckboxInfo(Container) { Title = row.Key, Section = ProfileSection, Key = row.Value, Default = false, InverseValue = true });
        }

        /// <summary>When the edited profile's mode is the one in force, the host switches to it again with the new rows.</summary>
        private void ApplyIfInForce(int profile)
        {
            Core.Common.Library.TaskFactory.Start("ApplyPowerProfile", () =>
            {
                var mode = ProfileModes[profile];
                if (PowerModeService.GetQueryCurrentModeStatus().PowerMode == mode)
                    PowerModeService.SwitchCurrentMode(new SwitchModeRequest(mode, string.Empty, true));
            });
        }

        public bool OnShowView()
        {
            UpdateProFeatures(Items);
            return true;
        }

        public void OnHideView() { }
    }

    /// <summary>Runs an action on a background thread after a delay in milliseconds.</summary>
    public class ThreadSleepBusy
    {
        public ThreadSleepBusy(Action action, int delay)
        {
            Core.Common.Library.TaskFactory.Start("ThreadSleepBusy", () =>
            {
                Thread.Sleep(delay);
                action();
            });
        }
    }
}

namespace Dalrotia.Optimizer.UI.ViewModels
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Localization = Dalrotia.Optimizer.UI.Resources.Text.Localization;

    public class StartupGuardDisplayItem
    {
        public string Caption { get; set; }
        public bool IsItemStub { get; set; }
    }

    /// <summary>The startup guard popup: the new startup items (at most three shown) and their count (after the SystemSpeedup twin in 140).</summary>
    public class StartupGuardWindowViewModel : PopupBaseViewModel
    {
        private const int MaxItems = 3;
        private readonly List<PopupTextItem> _popupTextItems = new List<PopupTextItem> { CreateNormalTextItem("NormalText", "") };

        protected override PopupDialogType GetPopupDialogType() => PopupDialogType.StartupGuard;

        public List<PopupTextItem> PopupTextItems => _popupTextItems;

        public ObservableCollection<StartupGuardDisplayItem> StartupItems { get; } = new ObservableCollection<StartupGuardDisplayItem>();

        public int StartupItemsCount { get; private set; }

        public void SetChanges(IEnumerable<BootWatchItem> items, bool showDetails)
        {
            StartupItems.Clear();
            var list = (items ?? Enumerable.Empty<BootWatchItem>()).Where(i => i != null).ToList();
            if (showDetails)
                foreach (var item in list.Take(MaxItems))
                    StartupItems.Add(new StartupGuardDisplayItem { Caption = item.Name });
            while (StartupItems.Count < MaxItems)
                StartupItems.Add(new StartupGuardDisplayItem { IsItemStub = true });
            StartupItemsCount = list.Count;
            _popupTextItems[0].Text = string.Format(Localization.StartupGuardDescription, StartupItemsCount).Replace("\\n", "\r\n");
        }
    }
}

namespace Dalrotia.Optimizer.UI.ViewModels
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// The boot optimizer's dashboard: the last boot times read from the host's boot-time service, newest first
    /// (BootHistory), and as chart points oldest first (HistoryPoints, x = index, y = seconds) with the frame
    /// every point is drawn in (HistoryScale).
    /// </summary>
    public class BootOptimizerDashboardViewModel : ViewModel2, IViewModelEvents
    {
        private const int HistoryLength = 8;

        [Dependency]
        public IBootTimeServiceClient BootTimeService { get; set; }

        /// <summary>The dashboard's scan button: the boot optimizer's scan (BootOptimizerViewModel.ScanCommand).</summary>
        public System.Windows.Input.ICommand ScanCommand => ((BootOptimizerViewModel)Container.Resolve<object>("BootOptimizerViewModel")).ScanCommand;

        public PointCollection HistoryPoints { get; } = new PointCollection();

        public PointCollection HistoryScale { get; } = new PointCollection();

        public List<KeyValuePair<DateTime, uint>> BootHistory { get; } = new List<KeyValuePair<DateTime, uint>>();

        public bool OnShowView()
        {
            var response = BootTimeService.GetHistory(new BootTimeGetHistoryArgs { NumOfLastItems = HistoryLength });
            BootHistory.Clear();
            BootHistory.AddRange((response.Items ?? new List<BootTimeGetHistoryItemResponse>())
                .OrderByDescending(i => i.Date).Take(HistoryLength)
                .Select(i => new KeyValuePair<DateTime, uint>(i.Date, (uint)i.Duration)));
            HistoryScale.Clear();
            HistoryScale.Add(new Point(0, 0));
            HistoryScale.Add(new Point(Math.Max(BootHistory.Count - 1, 1), BootHistory.Count == 0 ? 1 : BootHistory.Max(h => h.Value)));
            HistoryPoints.Clear();
            for (var i = BootHistory.Count - 1; i >= 0; i--)
                HistoryPoints.Add(new Point(BootHistory.Count - 1 - i, BootHistory[i].Value));
            return true;
        }

        public void OnHideView() { }
    }
}
