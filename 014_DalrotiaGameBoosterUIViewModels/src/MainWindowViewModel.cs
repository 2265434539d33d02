/*
 * Drives the main window: it builds the toolbar buttons, swaps the view shown in the content panel
 * along with its animation settings, and keeps the title, user name and upgrade link in step with
 * the license. When the container is set, it shows the first view, subscribes to settings-refresh
 * and upgrade messages, and fetches the license through TaskFactory before applying the title on
 * the dispatcher. Selecting a toolbar button goes through ToolbarInfoPropertyChanged into
 * SetContentView. SetContentView resolves views and their view models from the container by key
 * and tells each one when it is hidden or shown.
 */
using Dalrotia.GameBooster.Core.CommonUtils;
using Dalrotia.GameBooster.Core.Contracts;
using Dalrotia.GameBooster.Infractructure.Presentation.ViewModel;
using Dalrotia.GameBooster.Infrastructure.Common;
using Dalrotia.GameBooster.Infrastructure.Presentation;
using Dalrotia.GameBooster.UI.Common;
using Dalrotia.GameBooster.UI.ViewModels.UpgradeNow;
using Dalrotia.GameBooster.UI.ViewModels.Utilities;
using Microsoft.Practices.Unity;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Dalrotia.GameBooster.UI.ViewModels
{
    public class MainWindowViewModel : ViewModel
    {
        //Used to store the new license informations and calculate badge layout accordingly
        LicenseResponse _license;

        #region Properties
        /// <summary>
        /// Resolves the localization object from the container on every read, and the view binds
        /// its texts to that object.
        /// </summary>
        public object Texts
        {
            get { return Container.Resolve<Dalrotia.GameBooster.UI.Resources.Text.Localization>(); }
        }

        /// <summary>
        /// Filled by Unity property injection, as is MixpanelService below.
        /// </summary>
        [Dependency]
        public ILicenseServiceHost LicenseService { get; set; }

        [Dependency]
        public IMixpanelService MixpanelService { get; set; }

        #region PanelAnimationInfo
        /// <summary>
        /// Gets or sets the animation info needed for one panel
        /// </summary>
        public PanelAnimationInfo PanelAnimationInfo { get; set; }
        #endregion //PanelAnimationInfo

        #region BlockMainMenu
        bool _blockMainMenu;
        /// <summary>
        /// Show an overlay on the icons panel, that blocks the user interaction
        /// </summary>
        public bool BlockMainMenu
        {
            get { return _blockMainMenu; }
            set
            {
                _blockMainMenu = value;
                Update("BlockMainMenu");
            }
        }
        #endregion //BlockMainMenu

        #region Content
        /// <summary>
        /// Only SetContentView(string) replaces this field, and it raises the Content notification
        /// afterwards; the property itself has no setter.
        /// </summary>
        object _content;
        public object Content
        {
            get { return _content; }
        }
        #endregion //Content

        #region HelpEnabled
        public bool HelpEnabled 
        {
            get { return true; }
        }
        #endregion //HelpEnabled

        #region UserName
        string _userName;
        public string UserName
        {
            get { return _userName; }
            set
            {
                _userName = value;
                Update("UserName");
            }
        }
        #endregion //UserName

        #region UserLoggedIn
        bool _userLoggedIn;
        public bool UserLoggedIn
        {
            get { return _userLoggedIn; }
            set
            {
                _userLoggedIn = value;
                Update("UserLoggedIn");
            }
        }
        #endregion //UserLoggedIn

        #region ShowUpgradeLink
        bool _showUpgradeLink;
        public bool ShowUpgradeLink
        {
            get { return _showUpgradeLink; }
            set
            {
                _showUpgradeLink = value;
                Update("ShowUpgradeLink");
            }
        }
        #endregion //ShowUpgradeLink

        #region BuyNowText
        string _buyNowText;
        public string BuyNowText
        {
            get { return _buyNowText; }
            set
            {
                _buyNowText = value;
                Update("BuyNowText");
            }
        }
        #endregion //<BuyNowText

        #region ToolbarInfos
        /// <summary>
        /// Returns the collection built by setLeftSideButtons, which is null until OnContainerSet
        /// has run.
        /// </summary>
        public object ToolbarInfos
        {
            get { return _toolbarInfos; }
        }
        #endregion //ToolbarInfos

        #region WindowTitleFirst
        string _windowTitleFirst;
        public string WindowTitleFirst
        {
            get { return _windowTitleFirst; }
            set
            {
                _windowTitleFirst = value;
                Update("WindowTitleFirst");
            }
        }
        #endregion //WindowTitleFirst

        #region WindowTitleSecond
        string _windowTitleSecond;
        public string WindowTitleSecond
        {
            get { return _windowTitleSecond; }
            set
            {
                _windowTitleSecond = value;
                Update("WindowTitleSecond");
            }
        }
        #endregion //WindowTitleSecond

        #region BadgesReady
        bool _badgesReady;
        public bool BadgesReady
        {
            get { return _badgesReady; }
            set
            {
                _badgesReady = value;
                Update("BadgesReady");
            }
        }
        #endregion //BadgesReady

        #endregion //Properties

        #region Commands
        public ICommand BuyNow
        {
            get
            {
                return GetCommand("BuyNowCommand", () =>
                {
                    ProductUrl.OpenBuyUrl(Container);
                });
            }
        }

        public ICommand FeedbackCommand
        {
            get
            {
                return GetCommand("FeedbackCommand", () =>
                {
                    // Fetches the license at click time from the container's license host, so the
                    // feedback link gets the current license rather than the cached _license.
                    LicenseResponse myLicense = this.Container.Resolve<ILicenseServiceHost>().GetLicense();
                    ProductUrl.OpenFeedbackUrl(myLicense);
                });
            }
        }

        public ICommand CloseWindow
        {
            get
            {
                return GetCommand("CloseWindow", () =>
                {
                    // Closes the window registered in the container under the name MainWindow; the
                    // second lambda keeps the command always executable.
                    var win = Container.Resolve<IShow>("MainWindow");
                    win.Close();
                }, () => true);
            }
        }

        public ICommand ShowHelpLayer
        {
            get
            {
                return GetCommand("ShowHelpLayer", () =>
                {
                   
                });
            }
        }

        public ICommand CommunitySupport
        {
            get
            {
                return GetCommand("CommunitySupport", () =>
                {
                    ProductUrl.OpenSupportUrl();
                });
            }
        }

        public ICommand AccountCommand
        {
            get
            {
                return GetCommand("AccountCommand", () =>
                {
                    // Opens the connect UI at the Account section; RegisterCommand differs only in
                    // the section it passes.
                    LicenseService.OpenConnect(new ConnectSectionArgs { Section = ConnectSection.Account });
                });
            }
        }

        public ICommand RegisterCommand
        {
            get
            {
                return GetCommand("RegisterCommand", () =>
                {
                    LicenseService.OpenConnect(new ConnectSectionArgs { Section = ConnectSection.Register });
                });
            }
        }

        public ICommand AboutCommand
        {
            get
            {
                return GetCommand("AboutCommand", () =>
                {
                    // Clicking About while About is already shown does nothing; the check compares
                    // the view's type name, not the instance.
                    if (_content.GetType().Name == "About")
                        return;

                    //Set the current view's name in the View model of about, to be able to return back to it on close
                    AboutViewModel vm = Container.Resolve<Object>("AboutViewModel") as AboutViewModel;
                    vm.PreviousView = _content.GetType().Name;

                    // Zooms in from the left with no easing, unlike toolbar switches, which use
                    // SmoothZoomIn.
                    SetContentView("About",
                        PanelAnimationInfo.Animation.ZoomIn, 
                        PanelAnimationInfo.Direction.Left, 
                        0.5, 0, 0.5);

                    // Covers the toolbar while About is shown; the flag stays set until something
                    // assigns false to it.
                    BlockMainMenu = true;
                });
            }
        }
        #endregion CommandsProperties

        #region Methods
        /// <summary>
        /// Splits the default title at its first space before any license is known, so a title
        /// "Alpha Beta Gamma" gives "Alpha" and "Beta Gamma". A title without a space ends up whole
        /// in both parts, because IndexOf returns -1 and Substring(0) is the full string.
        /// UpdateWindowTitle later replaces both parts.
        /// </summary>
        public MainWindowViewModel()
        {
            string[] words = Resources.Text.Localization.WindowTitle.Split(' ');
            WindowTitleFirst = words[0];
            string titleEnd = Resources.Text.Localization.WindowTitle;
            WindowTitleSecond = titleEnd.Substring(titleEnd.IndexOf(' ') + 1);
        }

        /// <summary>
        /// Every step here resolves services or views from Container, which is not available in the
        /// constructor.
        /// </summary>
        protected override void OnContainerSet()
        {
            base.OnContainerSet();
            // The buttons are built first. The initial IsSelected = true is set before the change
            // handler is attached, so it does not switch views by itself; the explicit
            // SetContentView below shows the first view.
            setLeftSideButtons();

            // The first view appears without animation.
            SetContentView("GameBooster", PanelAnimationInfo.Animation.None, PanelAnimationInfo.Direction.Right, 0.5, 0, 0.5);
            SendToolbarChangedMixpanelEvent("GameBooster");

            Messenger.Default.Register<RefreshSettingsMessage>(this, HandleRefreshSettingsMessage);
            Messenger.Default.Register<ShowUpgradeNowMessage>(this, HandleShowUpgradeNowMessage);

            // The license fetch runs through TaskFactory.Start under this method's name.
            // UpdateWindowTitle is invoked on the container's Dispatcher, so the title property
            // changes are raised on that dispatcher's thread.
            TaskFactory.Start(System.Reflection.MethodBase.GetCurrentMethod().Name, () =>
                {
                    _license = LicenseService.GetLicense();
                    Container.Resolve<Dispatcher>().Invoke(UpdateWindowTitle);
                }, null);
        }
        
        /// <summary>
        /// Reacts only when a button becomes selected. The deselection this handler triggers comes
        /// back here with IsSelected false and is ignored.
        /// </summary>
        private void ToolbarInfoPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var ti = sender as MainWindowToolbarInfo;
            if (ti != null)
            {
                switch (e.PropertyName)
                {
                    case "IsSelected":
                        if (ti.IsSelected == true)
                        {
                            // The new button's flag is already true when this runs, so it is
                            // excluded in order to find the previously selected button.
                            var selectedBtn = _toolbarInfos.FirstOrDefault(t => t.IsSelected == true && t != ti);
                            PanelAnimationInfo.Direction direction;
                            // Moving to a higher PanelIndex slides right, and moving to a lower
                            // one slides left. For example, going from Settings (2) to GameBooster
                            // (0), the old index 2 is not below 0, so the direction is Left. With
                            // no previous selection the direction is Right.
                            if (selectedBtn == null || selectedBtn.PanelIndex < ti.PanelIndex)
                                direction = PanelAnimationInfo.Direction.Right;
                            else
                                direction = PanelAnimationInfo.Direction.Left;

                            SetContentView(ti.ViewKey.ToString(), PanelAnimationInfo.Animation.SmoothZoomIn, direction, 0.4, 0.15, 0.5);
                            // Clearing the old button re-enters this handler with IsSelected
                            // false, which changes nothing, so only one button stays selected.
                            if (selectedBtn != null)
                                selectedBtn.IsSelected = false;
                            // The analytics event uses the button's ViewKey and is sent after the
                            // view has been switched.
                            SendToolbarChangedMixpanelEvent(ti.ViewKey.ToString());

                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Maps a view key to an analytics section name. Only GameBooster and Settings are mapped;
        /// any other key leaves section empty, so no event is sent.
        /// </summary>
        private void SendToolbarChangedMixpanelEvent(string key)
        {
            string section = "";
            switch (key)
            {
                case "GameBooster":
                    section = "game booster";
                    break;
                case "Settings":
                    section = "settings";
                    break;
            }

            if (!string.IsNullOrWhiteSpace(section))
                MixpanelService.SendShowScreenEvent(new MixpanelSendEventArgs() { Section = section });
        }
        /// <summary>
        /// Created by setLeftSideButtons and searched by ToolbarInfoPropertyChanged and
        /// SetContentView(int).
        /// </summary>
        ObservableCollection<MainWindowToolbarInfo> _toolbarInfos;

        /// <summary>
        /// Builds the two toolbar buttons with GameBooster preselected and subscribes to each one's
        /// PropertyChanged. PanelIndex is compared to pick the slide direction and matched by
        /// SetContentView(int); here the values are 0 and 2.
        /// </summary>
        private void setLeftSideButtons()
        {
            _toolbarInfos = new ObservableCollection<MainWindowToolbarInfo>
            {
                new MainWindowToolbarInfo{
                    Container = this.Container,
                    Content = "\xe072",
                    IsSelected = true,
                    ToolTip = Resources.Text.Localization.GameLauncherMenu,
                    ViewKey = "GameBooster",
                    Name = "btnGameLauncher",
                    PanelIndex = 0
                },
                new MainWindowToolbarInfo{
                    Container = this.Container,
                    Content = "\xe008",
                    ToolTip = Resources.ToolTip.ToolTip.LicenseAndSettings,
                    ViewKey = "Settings",
                    Name = "btnSettings",
                    PanelIndex = 2
                }
            };
            foreach (var ti in _toolbarInfos)
            {
                ti.PropertyChanged += ToolbarInfoPropertyChanged;
            }
        }


        #region IMessageTarget

        /// <summary>
        /// Only a License refresh rebuilds the title; refreshes with other names are ignored.
        /// </summary>
        private void HandleRefreshSettingsMessage(object msg)
        {
            var res = msg as RefreshSettingsMessage;
            if (res.Name == RefreshSettingsMessageName.License)
            {
                UpdateWindowTitle();
            }
        }

        /// <summary>
        /// Opens the upgrade screen over the current view. It records the current view's type name
        /// for the return, slides the screen in from the right and covers the toolbar.
        /// </summary>
        private void HandleShowUpgradeNowMessage(ShowUpgradeNowMessage msg)
        {
            UpgradeNowMainViewModel vm = Container.Resolve<Object>("UpgradeNowMainViewModel") as UpgradeNowMainViewModel;
            vm.PreviousView = _content.GetType().Name;

            SetContentView("UpgradeNowMain",
                PanelAnimationInfo.Animation.ZoomIn,
                PanelAnimationInfo.Direction.Right,
                0.5, 0, 0.5);

            BlockMainMenu = true;
            // Sent after the switch, forwarding msg.Origin as Content with Show set to true.
            Messenger.Default.Send<UpgradeNowContentMessage>(new UpgradeNowContentMessage { Show = true, Content = msg.Origin });
        }

        #endregion //IMessageTarget


        /// <summary>
        /// Re-reads the license and picks the paid or free title, appending ™ in simulation mode.
        /// It then splits the result into the two title parts, refreshes the user name and upgrade
        /// link, and marks the badges as ready.
        /// </summary>
        private void UpdateWindowTitle()
        {
            // Fetches the license again, so a license-refresh message sees the new license and not
            // the one read at startup.
            GetLicense();

            string windowTitle = Utilities.License.ValidPaid(_license) ? Resources.Text.Localization.WindowTitlePro : Resources.Text.Localization.WindowTitle;

            //Show Sim Mode in Title
            if (Container.Resolve<ISettingsService>()
                .GetValue(new SettingsGetArgs
                {
                    Section = SettingsSections.General,
                    Key = "SimulationMode",
                    Default = DefaultValue.No
                }).Value == DefaultValue.Yes)
            {
                // The setting defaults to No when absent, so the mark appears only when
                // SimulationMode reads Yes. Because it is appended at the end, a multi-word title
                // shows it in WindowTitleSecond.
                windowTitle += "™";
            }

            // Same split as in the constructor: the first word, then everything after the first
            // space.
            string[] words = windowTitle.Split(' ');
            WindowTitleFirst = words[0];
            WindowTitleSecond = windowTitle.Substring(windowTitle.IndexOf(' ') + 1);
 
            GetUserName();
            ShowUpgradeLinkInTitle();
            // Set last, so by the time it is notified, the user name and upgrade link already hold
            // values from this license.
            BadgesReady = true;
        }

        

        /// <summary>
        /// Handles three cases. A null or empty name means logged out with a blank name.
        /// ANONYMOUS_USER shows the localized MyAccount label but counts as logged in. Any other
        /// name is shown as it is.
        /// </summary>
        private void GetUserName()
        {
            if (String.IsNullOrEmpty(_license.Username))
            {
                UserName = "";
                UserLoggedIn = false;
                return;
            }
            if (_license.Username == "ANONYMOUS_USER")
            {
                UserName = Resources.Text.Localization.MyAccount;
                UserLoggedIn = true;
                return;
            }

            UserLoggedIn = true;
            UserName = _license.Username;
        }

        /// <summary>
        /// The upgrade link is hidden only for a valid paid license, the same test that picks the
        /// Pro title.
        /// </summary>
        private void ShowUpgradeLinkInTitle()
        {
            BuyNowText = Resources.Text.Localization.GetPro;
            ShowUpgradeLink = !Utilities.License.ValidPaid(_license);
        }

        /// <summary>
        /// Finds a view's view model by naming convention: the view's type name plus ViewModel, so
        /// a view type About gives the key AboutViewModel. Returns null when that key is not
        /// registered or the object does not implement IViewModelEvents.
        /// </summary>
        private IViewModelEvents GetViewModelFromView(string viewKey)
        {
             string key = viewKey+ "ViewModel";

             if (Container.IsRegistered<Object>(key))
            {
                var o = Container.Resolve<Object>(key);
                if (o != null && o is IViewModelEvents)
                {
                    return (o as IViewModelEvents);
                }
            }
            return null;
        }

        /// <summary>
        /// Set the next content to be displayed in the bottom panel, based on the select view in the toolbar
        /// </summary>
        /// <param name="viewIndex"></param>
        public void SetContentView(int viewIndex)
        {
            Container.Resolve<Object>("MainWindowViewModel");

            // Selecting the button with this PanelIndex fires ToolbarInfoPropertyChanged, which
            // performs the switch and deselects the previous button.
            _toolbarInfos.FirstOrDefault(ti => ti.PanelIndex == viewIndex).IsSelected = true;
        }

        /// <summary>
        /// Set the next content to be displayed inside the bottom panel
        /// </summary>
        /// <param name="viewKey"></param>
        public void SetContentView(string viewKey, PanelAnimationInfo.Animation animationType = PanelAnimationInfo.Animation.None,
                                    PanelAnimationInfo.Direction transitionDirection = PanelAnimationInfo.Direction.Right,
                                    double duration = 0.5, double easingAmplitude = 0.0f, double relativeSizeOfSplittingPanels = 0.5f)
        {
            // The view is resolved by key from the container. Nothing happens unless the resolved
            // object differs by reference from the current one, so getting the same instance back
            // causes no hide/show calls and no animation.
            Object oldContent = _content;
            Object newContent = Container.Resolve<Object>(viewKey);

            if (newContent != oldContent)
            {
                if (oldContent != null)
                {
                    // The old view model is told it is hidden before the new one is told it is
                    // shown.
                    var vm = GetViewModelFromView(oldContent.GetType().Name);
                    if (vm != null)
                    { vm.OnHideView(); }
                }

                if (newContent != null)
                {
                    var vm = GetViewModelFromView(newContent.GetType().Name);
                    if (vm != null)
                    { vm.OnShowView(); }
                }

                // The enum values are passed as their names.
                PanelAnimationInfo = new PanelAnimationInfo()
                {
                    AnimationType = animationType.ToString(),
                    Duration = duration,
                    EasingAmplitude = easingAmplitude,
                    RelativeSizeOfSplittingPanels = relativeSizeOfSplittingPanels,
                    TransitionDirection = transitionDirection.ToString()
                };

                // The animation info is announced before Content changes, so bindings already hold
                // the new settings when they see the content swap.
                Update("PanelAnimationInfo");

                _content = newContent;
                Update("Content");
            }
        }

        private void GetLicense()
        {
            _license = LicenseService.GetLicense();
        }
        #endregion //Methods
    }
}
