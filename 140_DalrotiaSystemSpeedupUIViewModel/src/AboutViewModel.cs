/*
 * Backs an About screen. Its read-only properties turn the cached license into titles, button
 * texts and visibility flags. Its commands start license activation, run a manual update check,
 * download and install on a background task, open purchase or license pages, and navigate back.
 * One notification area (icon, icon color, text, visibility) is shared by every flow through
 * ShowNotification, ShowCheckResult and HideUpdateInfo, which write the backing fields and then
 * raise change notifications. Busy flags gate the commands, and OnContainerSet must run first
 * because it registers the license message handler that ends a validation.
 */
#region using

using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.ViewModels.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Practices.Unity;
using Dalrotia.Optimizer.Common.Tools;

#endregion

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    /// <summary>
    /// Properties marked [Dependency] are set by the Unity container when the view model is
    /// resolved through it, so they are not available inside the constructor.
    /// </summary>
    public class AboutViewModel : ViewModel2, IViewModelEvents
    {
        /// <summary>
        /// Path the installer is launched from after Download reports DownloadCompleted; in this
        /// class it is only read and passed to ProcessLauncher.
        /// </summary>
        readonly string _installerFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
            + @"\Dalrotia\SystemSpeedup\Update\dalrotia_speedup_setup_update.exe";

        #region Injected Properties
        /// <summary>
        /// Gets or sets the utilities service.
        /// </summary>
        /// <value>
        /// The utilities service.
        /// </value>
        [Dependency]
        public IUtilsServiceClient UtilsService { get; set; }

        /// <summary>
        /// Gets or sets license cache.
        /// </summary>
        /// <value>
        /// Cache utility for fast access to license data.
        /// </value>
        [Dependency]
        public LicenseCache LicenseCache { get; set; }

        /// <summary>
        /// Gets or sets the mixpanel service.
        /// </summary>
        /// <value>
        /// The mixpanel service.
        /// </value>
        [Dependency]
        public IMixpanelServiceClient MixpanelService { get; set; }

        /// <summary>
        /// The message box service
        /// </summary>
        [Dependency]
        public IMessageBox MessageBox { get; set; }

        /// <summary>
        /// Gets or sets the Manual product update service.
        /// </summary>
        /// <value>
        /// The manual product update service.
        /// </value>
        [Dependency]
        public IManualProductUpdateServiceClient ManualProductUpdateService { get; set; }

        [Dependency]
        public ISettingsServiceClient SettingsService { get; set; }

        /// <summary>
        /// Starts license activation for ValidateLicense and opens the license section of the
        /// connect page for UpdateCheckLinkCommand.
        /// </summary>
        [Dependency]
        public ILicenseServiceClient LicenseService { get; set; }
        #endregion

        /// <summary>
        /// Backing fields for the busy flags; write them through the properties below so that
        /// change notifications go out and the dependent commands get UpdateCommand calls.
        /// </summary>
        private bool _checkInProgress;
        /// <summary>
        /// Notification area state read by Icon, IconColor, UpdateCheckInfo and
        /// ShowUpdateCheckInfo; whoever changes these fields must call Update with the matching
        /// property name, or the view keeps showing the old value.
        /// </summary>
        private SolidColorBrush _iconColor;
        private string _icon;
        private string _updateCheckInfo;
        private bool _showUpdateCheckInfo;
        private bool _licenseValidationInProgress;
        private bool _updateInProgress;

        /// <summary>
        /// Starts activation with no delay and shows an info notice; the outcome is not awaited
        /// here but arrives later as a License RefreshSettingsMessage, whose handler clears
        /// LicenseValidationInProgress and so enables this command again.
        /// </summary>
        public ICommand ValidateLicense
        {
            get
            {
                return GetCommand("ValidateLicense", () =>
                {
                    LicenseService.ActivateLicense(new LicenseActivateArgs { Delay = 0 });
                    HideUpdateInfo();
                    ShowNotification("\uE009", (SolidColorBrush)new BrushConverter().ConvertFrom(InfoIconColor), Localization.AboutValidateLicenseNotification);
                    // Set after the notice is shown because RefreshSettings reports an outcome
                    // only while both the notice and this flag are set.
                    LicenseValidationInProgress = true;
                }, () => !LicenseValidationInProgress);
            }
        }

        /// <summary>
        /// The UI-thread part marks the check as busy and shows a checking notice; the background
        /// task then waits for the check result, asks the user whether to install an available
        /// update, and if confirmed downloads it and launches the installer silently.
        /// </summary>
        public ICommand CheckForUpdates
        {
            get
            {
                return GetCommand("CheckForUpdates", () =>
                {
                    CheckInProgress = true;
                    HideUpdateInfo();
                    ShowNotification("\uE009", (SolidColorBrush)new BrushConverter().ConvertFrom(InfoIconColor), Localization.AboutCheckingForUpdatesNotification);

                    // Everything in this task runs off the UI thread; changes to bound state are
                    // sent back through the Dispatcher resolved from the container.
                    TaskFactory.Start("CheckForUpdateTask", () =>
                    {
                        Log.Verbose(LogModule.DalrotiaOptimizerSpeedup, "Checking manually for updates...");
                        // Blocks this task until the service leaves InProgress or the poll limit
                        // is reached; a check command that does not return Success is turned into
                        // ConnectFailed.
                        var checkResult = GetManualProductUpdateStatus(ManualProductUpdateService.Check()).Result;
                        Log.Verbose(LogModule.DalrotiaOptimizerSpeedup, "Checking manually for updates - result: " + checkResult.ToString());

                        bool? choice = null;
                        // CheckInProgress is cleared before the question dialog, so the checking
                        // state ends while the user is still deciding.
                        Container.Resolve<Dispatcher>().Invoke(() =>
                        {
                            CheckInProgress = false;
                        });

                        // Only UpdateAvailable prompts the user; for any other result choice stays
                        // null and the task returns after the UI update below.
                        if (checkResult == ManualProductUpdateResult.UpdateAvailable)
                            choice = MessageBox.Show(Localization.UpdateDownloadAndInstall, MessageBoxButton.YesNo);

                        Container.Resolve<Dispatcher>().Invoke(() =>
                        {
                            // Only NoUpdateAvailable and ConnectFailed get a result notice here;
                            // for UpdateAvailable the notice changes only in the Yes branch below.
                            switch (checkResult)
                            {
                                case ManualProductUpdateResult.NoUpdateAvailable:
                                    ShowCheckResult(ManualProductUpdateResult.NoUpdateAvailable, Localization.UpdateNoAvailable);
                                    break;
                                case ManualProductUpdateResult.ConnectFailed:
                                    ShowCheckResult(ManualProductUpdateResult.ConnectFailed, Localization.CheckUpdateConnectFailed);
                                    break;
                            }

                            // GetValueOrDefault treats null (no prompt) the same as No. On Yes,
                            // UpdateInProgress keeps Check and Back disabled during the download,
                            // and the four notice values are written and notified together.
                            if (choice.GetValueOrDefault())
                            {
                                UpdateInProgress = true;
                                _updateCheckInfo = Localization.UpdateDownloadInstallStarted;
                                _iconColor = (SolidColorBrush)new BrushConverter().ConvertFrom(InfoIconColor);
                                _icon = "\uE009";
                                _showUpdateCheckInfo = true;

                                Update("IconColor");
                                Update("Icon");
                                Update("UpdateCheckInfo");
                                Update("ShowUpdateCheckInfo");
                            }
                        });

                        // Returns without touching UpdateInProgress, which is set only in the Yes
                        // branch above.
                        if (choice != true)
                            return;

                        // The download is polled the same way as the check; any final result other
                        // than DownloadCompleted, including a poll timeout, takes the error
                        // branch.
                        if (GetManualProductUpdateStatus(ManualProductUpdateService.Download()).Result == ManualProductUpdateResult.DownloadCompleted)
                        {
                            // Example: with OldLanguageName "de" the installer gets "/silent
                            // /LANG=de"; a null, empty or whitespace name leaves just "/silent".
                            string arguments = "/silent";
                            var language = Language.GetSelectedLanguage();
                            if (!string.IsNullOrWhiteSpace(language.OldLanguageName))
                                arguments = arguments + " /LANG=" + language.OldLanguageName;
                            ProcessLauncher.Start(_installerFile, arguments);
                        }
                        else
                        {
                            // The failure is reported twice: first a modal error box, then the
                            // same text in the notice area, shown in the error color through the
                            // ConnectFailed case.
                            MessageBox.Show(Localization.UpdateDownloadInstallError, MessageBoxButton.OK, MessageBoxImage.Error, false);
                            Container.Resolve<Dispatcher>().Invoke(() =>
                            {
                                ShowCheckResult(ManualProductUpdateResult.ConnectFailed, Localization.UpdateDownloadInstallError);
                            });
                        }

                        // Reached after launching the installer or reporting the error, and
                        // enables Check and Back again.
                        UpdateInProgress = false;
                    }, null);
                }, () => !CheckInProgress && !UpdateInProgress);
            }
        }

        /// <summary>
        /// Records a "buynow" click event, then opens the purchase page from a task started through
        /// TaskFactory instead of from the click handler.
        /// </summary>
        public ICommand BuyOnline
        {
            get
            {
                return GetCommand("BuyOnline", () =>
                {
                    MixpanelHelper.SendClickEvent(MixpanelService, "buynow");
                    TaskFactory.Start("ShowBuyOnlineUrl", () =>
                    {
                        ProductUrl.OpenBuyUrl(Container);
                    }, null);
                });
            }
        }

        /// <summary>
        /// Lets the user dismiss the notice; HideUpdateInfo clears the text and icon but leaves the
        /// icon color as it was.
        /// </summary>
        public ICommand CloseUpdateCheckInfo
        {
            get
            {
                return GetCommand("CloseUpdateCheckInfo", HideUpdateInfo);
            }
        }

        /// <summary>
        /// Returns to PreviousView with a left slide and restores the menu state kept in
        /// PreviousDisableMenu. The check in the body repeats the CanExecute condition, so a run
        /// during a check or update does nothing.
        /// </summary>
        public ICommand BackCommand
        {
            get
            {
                return GetCommand("BackCommand", () =>
                {
                    if (CheckInProgress || UpdateInProgress)
                        return;

                    ((MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel")).SetContentView(PreviousView,
                        PanelAnimationInfo.Animation.Slide, PanelAnimationInfo.Direction.Left, PreviousDisableMenu);
                }, () => !CheckInProgress && !UpdateInProgress);
            }
        }

        /// <summary>
        /// Records a "nolicensefound" click event, then opens the license section of the connect
        /// page.
        /// </summary>
        public ICommand UpdateCheckLinkCommand
        {
            get
            {
                return GetCommand("UpdateCheckLinkCommand", () =>
                {
                    MixpanelHelper.SendClickEvent(MixpanelService, "nolicensefound");
                    LicenseService.OpenConnect(new ConnectSectionArgs { Section = ConnectSection.License });
                });
            }
        }

        /// <summary>
        /// Sets all four notice values and raises their change events; a null or empty text hides
        /// the area instead, so an icon is never shown without a message.
        /// </summary>
        private void ShowNotification(string icon, SolidColorBrush iconColor, string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                HideUpdateInfo();
                return;
            }

            _iconColor = iconColor;
            _icon = icon;
            _updateCheckInfo = text;
            _showUpdateCheckInfo = true;

            Update("IconColor");
            Update("Icon");
            Update("UpdateCheckInfo");
            Update("ShowUpdateCheckInfo");
        }

        /// <summary>
        /// Picks the icon color by result: the info color for NoUpdateAvailable, the error color
        /// for ConnectFailed. For any other result only the text is replaced and the icon and color
        /// keep their previous values. An empty text hides the area.
        /// </summary>
        private void ShowCheckResult(ManualProductUpdateResult checkResult, string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                HideUpdateInfo();
                return;
            }

            switch (checkResult)
            {
                case ManualProductUpdateResult.NoUpdateAvailable:
                    _iconColor = (SolidColorBrush)new BrushConverter().ConvertFrom(InfoIconColor);
                    _icon = "\uE009";

                    Update("IconColor");
                    Update("Icon");
                    break;
                case ManualProductUpdateResult.ConnectFailed:
                    _iconColor = (SolidColorBrush)new BrushConverter().ConvertFrom(ErrorIconColor);
                    _icon = "\uE009";

                    Update("IconColor");
                    Update("Icon");
                    // A message that contains "TLS 1.0" is replaced by a composed text: the
                    // connect-failed message, the try-again-later message and the TLS hint, joined
                    // with spaces.
                    if (text.Contains("TLS 1.0"))
                        text = Localization.CheckUpdateConnectFailed + " " + Localization.TryAgainLater + " "
                            + Localization.CheckUseTLS;
                    break;
            }

            _updateCheckInfo = text;
            _showUpdateCheckInfo = true;

            Update("UpdateCheckInfo");
            Update("ShowUpdateCheckInfo");
        }

        /// <summary>
        /// Turns a started service command into its final status. If the command itself did not
        /// return Success, it returns ConnectFailed carrying that response code, without polling.
        /// Otherwise it calls GetStatus every 250 ms while the response is InProgress.
        /// </summary>
        private ManualProductUpdateGetStatusResponse GetManualProductUpdateStatus(DefaultResponse commandResult)
        {
            if (commandResult.Response != EResponse.Success)
            {
                Log.Error(LogModule.DalrotiaOptimizerSpeedup, "Invalid manual product update command result: " + commandResult.Response.ToString());
                return new ManualProductUpdateGetStatusResponse()
                {
                    Response = commandResult.Response,
                    Result = ManualProductUpdateResult.ConnectFailed
                };
            }

            var resp = ManualProductUpdateService.GetStatus();
            // The counter drops once per poll, so polling gives up after 2400 sleeps, at least 600
            // seconds plus the time spent in GetStatus calls, and then reports ConnectFailed with
            // a Success response.
            int sleepTimePerLoop = 2400; //600 seconds / 250 ms == 2400
            while (resp.Response == EResponse.InProgress)
            {
                Thread.Sleep(250);

                resp = ManualProductUpdateService.GetStatus();

                sleepTimePerLoop--;
                if (sleepTimePerLoop <= 0)
                {
                    Log.Warning(LogModule.DalrotiaOptimizerSpeedup, "Timeout reached getting manual product update status");
                    return new ManualProductUpdateGetStatusResponse
                    {
                        Response = EResponse.Success,
                        Result = ManualProductUpdateResult.ConnectFailed
                    };
                }
            }

            //Wait 500ms for graphics updates.
            Thread.Sleep(500);
            // Returns the last polled response, which is no longer InProgress.
            return resp;
        }

        /// <summary>
        /// Raises change notifications for each property derived from LicenseCache; those getters
        /// compute their value on every read, so a notification is enough to show new license data.
        /// </summary>
        private void UpdateLicenseInfo()
        {
            Update("Product");
            Update("License");
            Update("Title");
            Update("Expiration");
            Update("ActivateButtonText");
            Update("IsPaidVersion");
            Update("IsSubscription");
            Update("ShowExpiration");
            Update("ExpirationColor");
            Update("BuyOnlineButtonText");
        }

        /// <summary>
        /// Acts only on a RefreshSettingsMessage whose Name is License; other names, and objects
        /// that are not RefreshSettingsMessage, are ignored.
        /// </summary>
        private void RefreshSettings(object msg)
        {
            var refreshMsg = msg as RefreshSettingsMessage;
            if (refreshMsg != null && RefreshSettingsMessageName.License.Equals(refreshMsg.Name))
            {
                UpdateLicenseInfo();

                // Reports an outcome only while a validation started from ValidateLicense still
                // shows its notice; if the user dismissed the notice, license info still refreshes
                // but no result appears.
                if (_showUpdateCheckInfo && LicenseValidationInProgress)
                {
                    // Failure is judged by the refreshed license not being a valid paid one.
                    if (!IsPaidVersion)
                    {
                        // Validation has failed
                        Container.Resolve<Dispatcher>().Invoke(() =>
                        {
                            ShowNotification("\uE009", (SolidColorBrush)new BrushConverter().ConvertFrom(ErrorIconColor), Localization.AboutValidateLicenseNotificationFailure);
                        });
                    }
                    else
                    {
                        // Validation successful - let's wait a bit and then hide text
                        Thread.Sleep(1000);
                        Container.Resolve<Dispatcher>().Invoke(HideUpdateInfo);
                    }
                }

                // Cleared on every License message, even when no validation is pending, which
                // enables ValidateLicense again.
                LicenseValidationInProgress = false;
            }
        }

        /// <summary>
        /// Leaves _iconColor unchanged; the next notice sets its own color when it needs one.
        /// </summary>
        private void HideUpdateInfo()
        {
            _updateCheckInfo = "";
            _icon = "";
            _showUpdateCheckInfo = false;

            Update("Icon");
            Update("UpdateCheckInfo");
            Update("ShowUpdateCheckInfo");
        }

        /// <summary>
        /// Set by whoever navigates here; BackCommand passes PreviousView and PreviousDisableMenu
        /// to SetContentView.
        /// </summary>
        public string PreviousView { get; set; }

        public bool PreviousDisableMenu { get; set; }

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="AboutViewModel" /> class.
        /// </summary>
        public AboutViewModel()
        {
        }
        #endregion

        /// <summary>
        /// Registers for RefreshSettingsMessage and resets the check and validation flags through
        /// their setters, so their notifications also go out.
        /// </summary>
        protected override void OnContainerSet()
        {
            Messenger.Default.Register<RefreshSettingsMessage>(this, RefreshSettings);

            CheckInProgress = false;
            LicenseValidationInProgress = false;
        }

        /// <summary>
        /// Each time the view appears, any old notice is cleared and the license-derived properties
        /// are read again.
        /// </summary>
        public bool OnShowView()
        {
            HideUpdateInfo();
            UpdateLicenseInfo();

            return true;
        }

        public void OnHideView()
        {
        }

        /// <summary>
        /// Exposed as object for binding; the four getters return the notification fields
        /// unchanged.
        /// </summary>
        public object Icon { get { return _icon; } }

        public object IconColor { get { return _iconColor; } }

        public object UpdateCheckInfo { get { return _updateCheckInfo; } }

        public object ShowUpdateCheckInfo { get { return _showUpdateCheckInfo; } }

        /// <summary>
        /// Shows the free-version title unless the cached license is a valid paid one.
        /// </summary>
        public string Title
        {
            get
            {
                if (!Utilities.License.ValidPaid(LicenseCache.GetLicense()))
                    return Localization.WindowTitleFree;
                return Localization.QuaneTo;
            }
        }

        /// <summary>
        /// Lets the view bind localized strings through a Localization instance resolved from the
        /// container on every read.
        /// </summary>
        public object Texts
        {
            get
            {
                return Container.Resolve<Localization>();
            }
        }

        /// <summary>
        /// Puts this assembly's file version and the version reported by UtilsService into
        /// AboutVersion, then wraps that in AboutVersionAndCheckForUpdates; each read calls the
        /// service.
        /// </summary>
        public string VersionUpdate
        {
            get
            {
                var myFileVersionInfo =
                   FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            	string ucmVersion = UtilsService.GetOptimizerHostVersion().Version;
                string version = String.Format(Localization.AboutVersion, myFileVersionInfo.FileVersion, ucmVersion);
                return String.Format(Localization.AboutVersionAndCheckForUpdates, version);
            }
        }

        /// <summary>
        /// Uses Replace instead of String.Format, so only the literal "{0}" is filled in and other
        /// braces in the localized text cannot cause a format error.
        /// </summary>
        public string Copyright
        {
            get
            {
                return Localization.AboutCopyright.Replace("{0}", CopyrightYear.ToString());
            }
        }

        public string Product
        {
            get
            {
                if (!Utilities.License.ValidPaid(LicenseCache.GetLicense()))
                    return String.Empty;
                return Localization.AboutProVersion;
            }
        }

        /// <summary>
        /// Empty unless the license is a valid paid one; otherwise shows the license email in the
        /// AboutLicenseEmail text.
        /// </summary>
        public string License
        {
            get
            {
                var licenseResponse = LicenseCache.GetLicense();
                if (!Utilities.License.ValidPaid(licenseResponse))
                    return String.Empty;
                return String.Format(Localization.AboutLicenseEmail, licenseResponse.Email);
            }
        }

        /// <summary>
        /// The date uses the "d" standard format, the short date pattern of the current culture.
        /// </summary>
        public string Expiration
        {
            get
            {
                var licenseResponse = LicenseCache.GetLicense();
                if (!Utilities.License.ValidPaid(licenseResponse))
                    return String.Empty;
                return String.Format(Localization.AboutExpiration, licenseResponse.Expiration.ToString("d"));
            }
        }

        public string ActivateButtonText
        {
            get
            {
                if (!Utilities.License.ValidPaid(LicenseCache.GetLicense()))
                    return Localization.BtnActivateNow;
                return Localization.BtnCheckRegistration;
            }
        }

        /// <summary>
        /// A valid or expired paid license gets the renew text; any other license gets the buy
        /// text.
        /// </summary>
        public string BuyOnlineButtonText
        {
            get
            {
                var licenseResponse = LicenseCache.GetLicense();
                if (Utilities.License.ValidPaid(licenseResponse) || Utilities.License.ExpiredPaid(licenseResponse))
                    return Localization.RenewNow;
                return Localization.BuyOnline;
            }
        }

        public bool IsPaidVersion
        {
            get
            {
                return Utilities.License.ValidPaid(LicenseCache.GetLicense());
            }
        }
        /// <summary>
        /// Shown only for valid paid licenses that are not subscriptions; IsSubscription below
        /// covers the other valid paid ones, so at most one of the two is true.
        /// </summary>
        public bool ShowExpiration
        {
            get
            {
                var licenseResponse = LicenseCache.GetLicense();
                return Utilities.License.ValidPaid(licenseResponse) && !Utilities.License.Subscription(licenseResponse);
            }
        }
        public bool IsSubscription
        {
            get
            {
                var licenseResponse = LicenseCache.GetLicense();
                return Utilities.License.ValidPaid(licenseResponse) && Utilities.License.Subscription(licenseResponse);
            }
        }


        /// <summary>
        /// Besides notifying, calls UpdateCommand on CheckForUpdates and BackCommand, the two
        /// commands whose CanExecute reads this flag.
        /// </summary>
        public bool CheckInProgress
        {
            get { return _checkInProgress; }
            set
            {
                _checkInProgress = value;
                Update("CheckInProgress");
                if (CheckForUpdates != null)
                    CheckForUpdates.UpdateCommand();
                if (BackCommand != null)
                    BackCommand.UpdateCommand();
            }
        }

        /// <summary>
        /// Same pattern as CheckInProgress: the same two commands read this flag in their
        /// CanExecute.
        /// </summary>
        public bool UpdateInProgress
        {
            get { return _updateInProgress; }
            set
            {
                _updateInProgress = value;
                Update("UpdateInProgress");
                if (CheckForUpdates != null)
                    CheckForUpdates.UpdateCommand();
                if (BackCommand != null)
                    BackCommand.UpdateCommand();
            }
        }

        /// <summary>
        /// ValidateLicense is the only command whose CanExecute reads this flag, so it is the only
        /// one updated here.
        /// </summary>
        public bool LicenseValidationInProgress
        {
            get { return _licenseValidationInProgress; }
            set
            {
                _licenseValidationInProgress = value;
                Update("LicenseValidationInProgress");
                if (ValidateLicense != null)
                    ValidateLicense.UpdateCommand();
            }
        }

        private const int CopyrightYear = 2026;

        /// <summary>
        /// ARGB hex strings parsed by BrushConverter into a new brush each time a notice is shown.
        /// </summary>
        private const string InfoIconColor = "#FF2EA2F8";
        private const string ErrorIconColor = "#FFFF0000";
    }
}
