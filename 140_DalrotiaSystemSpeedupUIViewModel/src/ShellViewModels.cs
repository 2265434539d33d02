// The main window's view model (the shell), which the pages reach through the container as
// "MainWindowViewModel" and no first-commit file declares; written from its callers.
using System.Windows.Input;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    /// <summary>The main window's tabs.</summary>
    public enum MainPages { Optimize, MenuStartupBoost, MenuFileSearch, Settings }

    /// <summary>The main window's shell: its tab, the page shown in its content area and whether the menu is blocked.</summary>
    public class MainWindowViewModel : ProxyViewModel
    {
        private bool _blockMainMenu;

        public MainWindowViewModel() { Name = "MainWindow"; }

        public MainPages ActiveTab { get; private set; }

        public bool ShowMenu { get; private set; } = true;

        public bool BlurBackground { get; private set; }

        public bool BlockMainMenu
        {
            get { return _blockMainMenu; }
            set { _blockMainMenu = value; Update("BlockMainMenu"); }
        }

        /// <summary>Closes the activation dialog: back to the page shown before it.</summary>
        public ICommand CloseActivationDialogCommand => GetCommand("CloseActivationDialog", () => SetContentView("OneClickFixOverview"));

        /// <summary>Chooses a tab of the main menu and shows its page.</summary>
        public void SetActiveTab(MainPages page, bool animate = true)
        {
            ActiveTab = page;
            Update("ActiveTab");
            SetContentView(TabPages[page], animate ? PanelAnimationInfo.Animation.Fade : PanelAnimationInfo.Animation.None);
        }

        private static readonly System.Collections.Generic.Dictionary<MainPages, string> TabPages = new System.Collections.Generic.Dictionary<MainPages, string>
        {
            { MainPages.Optimize, "OneClickFixOverview" }, { MainPages.MenuStartupBoost, "BootOptimizer" },
            { MainPages.MenuFileSearch, "FileSearch" }, { MainPages.Settings, "Settings" }
        };

        /// <summary>The first page when the program is started with a page ("-FileSearch"); the overview otherwise.</summary>
        public void ShowStartPage(AppStartPage page)
        {
            switch (page)
            {
                case AppStartPage.BootOptimizer: SetActiveTab(MainPages.MenuStartupBoost, false); break;
                case AppStartPage.Settings:
                case AppStartPage.SilentMode: SetActiveTab(MainPages.Settings, false); break;
                case AppStartPage.FileSearch: SetActiveTab(MainPages.MenuFileSearch, false); break;
                case AppStartPage.LargeFileFinder: SetContentView("LargeFileFinderMain"); break;
                case AppStartPage.DesktopCleanerDescription: SetContentView("DesktopCleanerFeatureDescription"); break;
                default: SetActiveTab(MainPages.Optimize, false); break;
            }
        }

        /// <summary>The page a start argument names, in the form the shell menu (116) and QuaneTo (100) pass it ("-FileSearch") or without the switch ("FileSearch").</summary>
        public static AppStartPage StartPageOf(string param) =>
            System.Enum.TryParse(param?.Trim(), out AppStartPage page) ? page : GlobalFunctions.ParamToAppStartPage(param?.Trim());

        /// <summary>QuaneTo (100) hands its command line to the running UI through ui.inf in the session folder: the page
        /// written there is shown (a blank line names none), and activate brings the window up.</summary>
        public AppStartWatcher WatchStartFile(System.Action activate) =>
            new AppStartWatcher("ui.inf", (s, e) => Container.Resolve<System.Windows.Threading.Dispatcher>().BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Action)(() =>
            {
                var page = StartPageOf(System.IO.File.ReadAllText(e.FullPath));
                if (page != AppStartPage.None) ShowStartPage(page);
                activate();
            })));

        public void SetContentView(string viewKey, PanelAnimationInfo.Animation animation, PanelAnimationInfo.Direction direction, bool blurBackground,
            bool disableMenu = false, bool showMenu = true) =>
            SetContentView(viewKey, animation, direction, 0.5, 0, 0.5, blurBackground, disableMenu, showMenu);

        /// <summary>Shows the page registered under viewKey with the given transition; disableMenu blocks the menu meanwhile.</summary>
        public void SetContentView(string viewKey, PanelAnimationInfo.Animation animation = PanelAnimationInfo.Animation.None,
            PanelAnimationInfo.Direction direction = PanelAnimationInfo.Direction.Right, double duration = 0.5, double blurDelay = 0,
            double blurDuration = 0.5, bool blurBackground = false, bool disableMenu = false, bool showMenu = true, bool notifyParent = true,
            float openAnimationStartPoint = 0, float closeAnimationStartPoint = 0, float openAnimationToValue = 1, bool canBackTo = false, bool dismissCurrent = true)
        {
            PanelAnimationInfo = new PanelAnimationInfo
            {
                AnimationType = animation.ToString(),
                TransitionDirection = direction.ToString(),
                Duration = duration
            };
            BlurBackground = blurBackground;
            ShowMenu = showMenu;
            BlockMainMenu = disableMenu;
            SetActivePage(viewKey);
            Update("ShowMenu");
            Update("BlurBackground");
        }

        /// <summary>The feedback asked for after a one-click fix: the triggered feedback page.</summary>
        public void ShowFeedbackPopup() => ProductUrl.OpenFeedbackUrl(Container, FeedbackType.Triggered);

        protected override void InitializeView()
        {
            if (ActivePage == null) SetActivePage("OneClickFixOverview");
        }

        protected override void GetAnimationProperties(object newView, out PanelAnimationInfo.Direction direction, out PanelAnimationInfo.Animation animation)
        {
            direction = PanelAnimationInfo.Direction.Right;
            animation = PanelAnimationInfo.Animation.Fade;
        }
    }
}

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    using System.Collections.Generic;
    using Dalrotia.SystemSpeedup.UI.Common;

    /// <summary>The boot-time popup (the popup exe's SystemBootTime, the tray's boot-time dialog): the last boot's
    /// time in seconds against the last optimized one and the range seen so far.</summary>
    public class BootTimeWindowViewModel : PopupBaseViewModel
    {
        private readonly List<PopupTextItem> _popupTextItems = new List<PopupTextItem> { CreateGlaringTextItem(), CreateNormalTextItem() };

        protected override PopupDialogType GetPopupDialogType() => PopupDialogType.SystemBootTime;

        public string Name => "BootTimePopup";

        public uint CurrentTime { get; set; }
        public uint LastOptimizedTime { get; set; }
        public uint LastNotOptimizedTime { get; set; }
        public uint MinTime { get; set; }
        public uint MaxTime { get; set; }
        public bool Optimized { get; set; }
        public bool IsImproved { get; set; }

        /// <summary>Seconds saved against the last boot before optimizing (0 when not improved).</summary>
        public uint SavedTime => IsImproved && LastNotOptimizedTime > CurrentTime ? LastNotOptimizedTime - CurrentTime : 0;

        public List<PopupTextItem> PopupTextItems
        {
            get
            {
                _popupTextItems[0].Text = CurrentTime + " " + Localization.BootTimeUnits;
                _popupTextItems[1].Text = IsImproved ? Localization.BenefitsBootTimeSaved + " " + SavedTime + " " + Localization.BootTimeUnits : Localization.BootCurrentTime;
                return _popupTextItems;
            }
        }
    }
}

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    /// <summary>The boot optimizer screen: hosts its pages (dashboard, start, results, done, restarts), starting on the dashboard.</summary>
    public class BootOptimizerViewModel : ProxyViewModel
    {
        public BootOptimizerViewModel() { Name = "BootOptimizer"; }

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
}

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    using Dalrotia.SystemSpeedup.UI.Common;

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

    /// <summary>The expert-mode confirmation: how much more expert mode would clean; Yes switches it on.</summary>
    public class ExpertModeViewModel : ViewModel2
    {
        public long ExtraTotalSize { get; private set; }

        public void Init(long extraTotalSize)
        {
            ExtraTotalSize = extraTotalSize;
            Update("ExtraTotalSize");
        }

        public ICommand YesCommand => GetCommand("YesCommand", () =>
            Messenger.Default.Send(new ExpertModeChangedMessage { Enabled = true, FromExpertModeDlg = true }));

        public ICommand NoCommand => GetCommand("NoCommand", () =>
            Messenger.Default.Send(new ExpertModeChangedMessage { Enabled = false, FromExpertModeDlg = true }));
    }
}
