using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;

using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Common.Managers;
using Dalrotia.Optimizer.UI.Resources.Text;
using Dalrotia.Optimizer.UI.ViewModels.Utilities;
using Dalrotia.Optimizer.UI.Common.Visibility;

using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    using System.Windows.Media;

    /// <summary>
    /// Implements IViewModelEvents so the hosting view can reset the banner and refresh license
    /// bindings each time the page is shown.
    /// </summary>
    public class AboutViewModel : ViewModel2, IViewModelEvents
    {
        #region Private const
        private const int CopyrightYear = 2018;
        private const string InfoIconColor = "#FF2EA2F8";
        private const string ErrorIconColor = "#FFFF0000";
        #endregion

        #region Private methods
        /// <summary>
        /// Full path of the installer that CheckForUpdates launches once ManualProductUpdateService
        /// reports the download as DOWNLOADED. It is rooted in the machine-wide common application
        /// data folder.
        /// </summary>
        private readonly string _installerFile = String.Concat(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
            "\\Dalrotia\\Optimizer\\Update\\dalrotia_optimizer_setup_update.exe");
        /// <summary>
        /// Backing state for the notification banner and the three busy flags. The flags are
        /// changed through their property setters so that dependent commands get refreshed.
        /// </summary>
        private bool _checkInProgress;
        private SolidColorBrush _iconColor;
        private string _icon;
        private string _updateCheckInfo;
        private bool _showUpdateCheckInfo;
        private bool _licenseValidationInProgress;
        private bool _updateInProgress;

        [Dependency]
        public IUtilsServiceClient UtilsService { get; set; }

        [Dependency]
        public LicenseCache LicenseCache { get; set; }

        [Dependency]
        public IMixpanelServiceClient MixpanelService { get; set; }

        [Dependency]
        public IMessageBox MessageBox { get; set; }

        [Dependency]
        public IManualProductUpdateServiceClient ManualProductUpdateService { get; set; }

        [Dependency]
        public ILicenseServiceClient LicenseService { get; set; }

        /// <summary>
        /// Read by BackCommand to decide which view to return to and whether the menu should stay
        /// disabled there.
        /// </summary>
        public string PreviousView { get; set; }

        public bool PreviousDisableMenu { get; set; }

        public ICommand ValidateLicense
        {
            get
            {
                // Activation is requested with zero delay, and the banner switches to an info
                // notice. Setting LicenseValidationInProgress disables this command until
                // RefreshSettings receives the License message and clears the flag.
                return GetCommand("ValidateLicense",
                    () =>
                    {
                        LicenseService.ActivateLicense(new LicenseActivateArgs { Delay = 0 });
                        HideUpdateInfo();
                        ShowNotification("\xE009", (SolidColorBrush)new BrushConverter().ConvertFrom(InfoIconColor), Localization.AboutValidateLicenseNotification);
                        LicenseValidationInProgress = true;
                    }, () => !LicenseValidationInProgress);
            }
        }

        public ICommand CheckForUpdates
        {
            get
            {
                return GetCommand("CheckForUpdates",
                    () =>
                    {
                        // The flag is set before the task starts so that this command and
                        // BackCommand are disabled at once, even while the background work is
                        // still queued.
                        CheckInProgress = true;
                        HideUpdateInfo();
                        ShowNotification("\xE009", (SolidColorBrush)new BrushConverter().ConvertFrom(InfoIconColor), Localization.AboutCheckingForUpdatesNotification);
                        TaskFactory.Start("CheckForUpdateTask", () =>
                        {
                            Log.Verbose(LogModule.UI, "Checking manually for updates...");
                            // Blocks this background thread until the service stops reporting
                            // PENDING or the polling in GetManualProductUpdateStatus times out.
                            ManualProductUpdateResult checkResult = GetManualProductUpdateStatus(ManualProductUpdateService.Check()).Result;
                            Log.Verbose(LogModule.UI, "Checking manually for updates - result: " + checkResult);

                            Container.Resolve<Dispatcher>().Invoke(() =>
                            {
                                CheckInProgress = false;
                            });

                            // Stays null unless an update is available, so a check that found
                            // nothing or failed ends at the early return below.
                            bool? choice = null;
                            if (checkResult == ManualProductUpdateResult.UPDATEAVAILABLE)
                            {
                                // The Yes/No prompt is shown from the background task, so the
                                // dispatcher is not held while the user decides.
                                choice = MessageBox.Show(Localization.UpdateDownloadAndInstall, MessageBoxButton.YesNo);
                            }

                            Container.Resolve<Dispatcher>().Invoke(() =>
                            {
                                // UPDATEAVAILABLE has no case here. When the user accepts, the
                                // block below replaces the banner with the download-started
                                // message.
                                switch (checkResult)
                                {
                                    case ManualProductUpdateResult.NOUPDATEAVAILABLE:
                                        ShowCheckResult(ManualProductUpdateResult.NOUPDATEAVAILABLE, Localization.UpdateNoAvailable);
                                        break;

                                    case ManualProductUpdateResult.ERROR:
                                        ShowCheckResult(ManualProductUpdateResult.ERROR, Localization.CheckUpdateConnectFailed);
                                        break;
                                }

                                if (choice == true)
                                {
                                    // Setting UpdateInProgress keeps both CheckForUpdates and
                                    // BackCommand disabled during the download and installer
                                    // launch.
                                    UpdateInProgress = true;
                                    _updateCheckInfo = Localization.UpdateDownloadInstallStarted;
                                    _iconColor = (SolidColorBrush)new BrushConverter().ConvertFrom(InfoIconColor);
                                    _icon = "\xE009";
                                    _showUpdateCheckInfo = true;
                                    Update("IconColor");
                                    Update("Icon");
                                    Update("UpdateCheckInfo");
                                    Update("ShowUpdateCheckInfo");
                                }
                            });
                            
                            // Covers three cases: no update, a check error, or the user answering
                            // No. In each the banner has already been set above and nothing is
                            // downloaded.
                            if (choice == null || choice == false)
                            {
                                return;
                            }


                            // Download uses the same command-then-poll path as Check, so a
                            // rejected command, an error or a timeout all count as not downloaded.
                            bool downloaded = GetManualProductUpdateStatus(ManualProductUpdateService.Download()).Result == ManualProductUpdateResult.DOWNLOADED;
                            if (downloaded)
                            {
                                // The installer runs silently. A language switch is appended only
                                // when the selected language has a non-blank legacy name, for
                                // example "/silent /LANG=xx".
                                var cmdLine = "/silent";
                                Language selectedLanguage = Language.GetSelectedLanguage();
                                if (!String.IsNullOrWhiteSpace(selectedLanguage.OldLanguageName))
                                {
                                    cmdLine += " " + "/LANG=" + selectedLanguage.OldLanguageName;
                                }
                                ProcessLauncher.Start(_installerFile, cmdLine);
                            }
                            else
                            {
                                // The error is shown twice: first as a modal box, then in the
                                // banner through the dispatcher.
                                MessageBox.Show(Localization.UpdateDownloadInstallError, MessageBoxButton.OK, MessageBoxImage.Error, false);
                                Container.Resolve<Dispatcher>().Invoke(() =>
                                {
                                    ShowCheckResult(ManualProductUpdateResult.ERROR, Localization.UpdateDownloadInstallError);
                                });
                            }
                            // Re-enables CheckForUpdates and BackCommand through the setter,
                            // whether or not the installer was launched.
                            UpdateInProgress = false;
                        }
                        );
                    }, () => !CheckInProgress && !UpdateInProgress);
            }
        }

        public ICommand BuyOnline
        {
            get 
            { 
                return GetCommand("BuyOnline", () =>
                {
                    // Records the click under the event name "buynow" before opening the purchase
                    // page from the container.
                    MixpanelHelper.SendClickEvent(MixpanelService, "buynow");
                    ProductUrl.OpenBuyUrl(Container);
                }); 
            }
        }

        public ICommand CloseUpdateCheckInfo
        {
            get 
            {
                return GetCommand("CloseUpdateCheckInfo", HideUpdateInfo);
            }
        }

        public ICommand BackCommand
        {
            get 
            {
                return GetCommand("BackCommand", () =>
                {
                    // Repeats the can-execute condition, so navigation is refused while a check or
                    // update runs even if Execute is invoked directly.
                    if (CheckInProgress || UpdateInProgress)
                    {
                        return;
                    }
                    // The main window view model is resolved by name from the container. It swaps
                    // the content back to PreviousView with a go-back, leftward animation and
                    // restores the menu-disabled state.
                    MainWindowViewModel model = (MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel");
                    model.SetContentView(PreviousView, PanelAnimationInfo.Animation.GoBack, PanelAnimationInfo.Direction.Left, PreviousDisableMenu);
                }, () => !CheckInProgress && !UpdateInProgress); 
            }
        }

        public ICommand UpdateCheckLinkCommand
        {
            get
            {
                return GetCommand("UpdateCheckLinkCommand", () =>
                    {
                        // Records the click as "nolicensefound" and opens the connect UI on its
                        // UpdateCheck section.
                        MixpanelHelper.SendClickEvent(MixpanelService, "nolicensefound");
                        LicenseService.OpenConnect(new ConnectSectionArgs { Section = ConnectSection.UpdateCheck });
                    });
            }
        }

        /// <summary>
        /// A null or empty text hides the banner rather than showing an icon with no message.
        /// Otherwise all four banner fields are replaced and their change notifications raised.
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
        /// Sets the banner for an update-service outcome. NOUPDATEAVAILABLE uses the info colour
        /// and ERROR uses the error colour. For any other result the previous icon and colour are
        /// kept, and only the text and visibility change.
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
                case ManualProductUpdateResult.NOUPDATEAVAILABLE:
                    _iconColor = (SolidColorBrush)new BrushConverter().ConvertFrom(InfoIconColor);
                    _icon = "\xE009";
                    Update("IconColor");
                    Update("Icon");
                    break;

                case ManualProductUpdateResult.ERROR:
                    _iconColor = (SolidColorBrush)new BrushConverter().ConvertFrom(ErrorIconColor);
                    _icon = "\xE009";
                    Update("IconColor");
                    Update("Icon");
                    // An error text mentioning "TLS 1.0" is replaced by a combined message:
                    // connection failed, try again later, and a hint about TLS.
                    if (text.Contains("TLS 1.0"))
                    {
                        text = Localization.CheckUpdateConnectFailed + " " + Localization.TryAgainLater + " " + Localization.CheckUseTLS;
                    }
                    break;
            }

            _updateCheckInfo = text;
            _showUpdateCheckInfo = true;

            Update("UpdateCheckInfo");
            Update("ShowUpdateCheckInfo");
        }

        /// <summary>
        /// Turns a fire-and-forget service command into a final status. A non-OK command response
        /// yields a synthetic result with that response and Result ERROR, without contacting
        /// GetStatus.
        /// </summary>
        private ManualProductUpdateGetStatusResponse GetManualProductUpdateStatus(DefaultResponse commandResult)
        {
            if (commandResult.Response != EResponse.OK)
            {
                Log.Error(LogModule.UI, 
                    "Invalid manual product update command result");
                ManualProductUpdateGetStatusResponse invalid = new ManualProductUpdateGetStatusResponse();
                invalid.Response = commandResult.Response;
				invalid.Result = ManualProductUpdateResult.ERROR;
				return invalid;
            }
            // Polls until the response is no longer PENDING. The first GetStatus call is not
            // counted, so at most 241 calls and 240 sleeps of 250 ms are made.
            ManualProductUpdateGetStatusResponse result = ManualProductUpdateService.GetStatus();
			int numberOfTries = 240; // 240 tries with a suspension between them of 250 mseconds leading to tootal of one mintue
			while (result.Response == EResponse.PENDING)
            {
                Thread.Sleep(250);
                result = ManualProductUpdateService.GetStatus();
				--numberOfTries;
				if (numberOfTries <= 0)
				{
					Log.Warning(LogModule.UI, "Timeout reached getting manual product update status");
					ManualProductUpdateGetStatusResponse timeoutResult = new ManualProductUpdateGetStatusResponse();
					// The timeout is reported as Response OK with Result ERROR. Callers only
					// inspect Result, so a timeout looks the same to them as a failed check or
					// download.
					timeoutResult.Response = EResponse.OK;
					timeoutResult.Result = ManualProductUpdateResult.ERROR;
					return timeoutResult;
				}
            }
            return result;
        }

        /// <summary>
        /// Every property here reads LicenseCache on each get. Raising their change notifications
        /// makes bindings re-read the cache after the license changes.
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
        /// Messenger callback. It ignores any message that is not a RefreshSettingsMessage named
        /// License.
        /// </summary>
        private void RefreshSettings(object msg)
        {
            RefreshSettingsMessage message = msg as RefreshSettingsMessage;
            if (message != null && Common.RefreshSettingsMessageName.License.Equals(message.Name))
            {
                UpdateLicenseInfo();
                // Acts only when a validation started by ValidateLicense is pending and its notice
                // is still visible. If the user closed the banner, the outcome is not shown.
                if (_showUpdateCheckInfo && LicenseValidationInProgress)
                {
                    // A license that is still not valid-paid after validation gets a failure
                    // notice in the error colour.
                    if (!IsPaidVersion)
                    {
                        Container.Resolve<Dispatcher>().Invoke(() =>
                            {
                                ShowNotification("\xE009", (SolidColorBrush)new BrushConverter().ConvertFrom(ErrorIconColor), Localization.AboutValidateLicenseNotificationFailure);
                            });
                    }
                    else
                    {
                        // On success the info notice stays visible for one second before being
                        // hidden on the dispatcher.
                        Thread.Sleep(1000);
                        Container.Resolve<Dispatcher>().Invoke(() =>
                        {
                            HideUpdateInfo();
                        });
                    }
                }
                // Cleared for every License message, so ValidateLicense is re-enabled even when no
                // banner was shown.
                LicenseValidationInProgress = false;
            }
        }

        /// <summary>
        /// Clears text and icon and hides the banner. The colour field is left as it was and is
        /// overwritten by the next notification.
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

        #endregion

        #region Translations & product & version

        public object Icon 
        { 
            get 
            {
                return _icon;
            } 
        }

        public object IconColor 
        { 
            get 
            {
                return _iconColor;
            }
        }
        
        public object UpdateCheckInfo 
        {
            get
            {
                return _updateCheckInfo;
            }
        }

        public object ShowUpdateCheckInfo 
        { 
            get 
            {
                return _showUpdateCheckInfo;
            } 
        }

        public string Title
        {
            get
            {
				LicenseResponse license = LicenseCache.GetLicense();
				// A valid paid license selects the paid title; anything else, including an expired
				// paid license, selects the free title.
				return Utilities.License.ValidPaid(license) ? Localization.QuaneTo : Localization.WindowTitleFree;
			}
		}

        public object Texts
        {
            get
            {
                // Resolves the Localization instance from the container so views can bind to its
                // strings.
                return Container.Resolve<Localization>();
            }
        }

        public string VersionUpdate
        {
            get
            {
                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                // Combines the executing assembly's file version with the host version from
                // UtilsService, then embeds the result in the check-for-updates sentence.
                string version = string.Format(Localization.AboutVersion, fvi.FileVersion, UtilsService.GetOptimizerHostVersion().Version);
                return string.Format(Localization.AboutVersionAndCheckForUpdates, version);
            }
        }

        public string Copyright
        {
            get
            {
                // Replace is used rather than string.Format, so other braces in the localized text
                // cannot cause a format exception.
                return Localization.AboutCopyright.Replace("{0}", CopyrightYear.ToString());
            }
        }

        public string Product
        {
            get
            {
                LicenseResponse license = LicenseCache.GetLicense();
                // Product, License and Expiration return an empty string unless the license is
                // valid and paid.
                if (!Utilities.License.ValidPaid(license))
                {
                    return string.Empty;
                }
                return Localization.AboutProVersion;
			}
        }

		public string License
		{
			get
			{
				LicenseResponse license = LicenseCache.GetLicense();
				if (!Utilities.License.ValidPaid(license))
				{
					return string.Empty;
				}
				return string.Format(Localization.AboutLicenseEmail, license.Email);
			}
		}

        public string Expiration
        {
            get
            {
                LicenseResponse license = LicenseCache.GetLicense();
                if (!Utilities.License.ValidPaid(license))
                {
                    return string.Empty;
                }
				// The "d" format prints the expiration as a short date in the current culture.
				return string.Format(Localization.AboutExpiration, license.Expiration.ToString("d"));
            }
        }

        public string ActivateButtonText
        {
            get
            {
                LicenseResponse license = LicenseCache.GetLicense();
                if (!Utilities.License.ValidPaid(license))
                {
                    // Unlicensed users are offered activation; valid paid users are offered a
                    // registration check instead.
                    return Localization.BtnActivateNow;
                }
                return Localization.BtnCheckRegistration;
            }
        }

        public string BuyOnlineButtonText
        {
            get
            {
                LicenseResponse license = LicenseCache.GetLicense();
                // An expired paid license also shows the renew text, unlike the other
                // license-derived properties, which treat it as free.
                if (Utilities.License.ValidPaid(license) || Utilities.License.ExpiredPaid(license))
                {
                    return Localization.RenewNow;
                }
                 return Localization.BuyOnline;
            }
        }

        public bool IsPaidVersion
        {
            get
            {
                LicenseResponse license = LicenseCache.GetLicense();
                return Utilities.License.ValidPaid(license);
            }
        }

        public bool ShowExpiration
        {
            get
            {
                LicenseResponse license = LicenseCache.GetLicense();
                // ShowExpiration and IsSubscription can never both be true. A subscription hides
                // the expiry date, and both are false for non-paid licenses.
                return Utilities.License.ValidPaid(license) && !Utilities.License.Subscription(license);
            }
        }

        public bool IsSubscription
        {
            get 
            { 
                LicenseResponse license = LicenseCache.GetLicense(); 
                return Utilities.License.ValidPaid(license) && Utilities.License.Subscription(license); 
            }
        }

        /// <summary>
        /// Check for update in progress
        /// </summary>
        public bool CheckInProgress
        {
            get { return _checkInProgress; }
            set 
            { 
                // After raising the change notification, refreshes the two commands whose
                // can-execute conditions read this flag.
                _checkInProgress = value;
                Update("CheckInProgress");
                if (CheckForUpdates != null)
                {
                    CheckForUpdates.UpdateCommand();
                }
                if (BackCommand != null)
                {
                    BackCommand.UpdateCommand();
                }
            }
        }

        /// <summary>
        /// Update in progress
        /// </summary>
        public bool UpdateInProgress
        {
            get { return _updateInProgress; }
            set
            {
                // Shares the refresh logic of CheckInProgress because both flags feed the same two
                // can-execute conditions.
                _updateInProgress = value;
                Update("UpdateInProgress");
                if (CheckForUpdates != null)
                {
                    CheckForUpdates.UpdateCommand();
                }
                if (BackCommand != null)
                {
                    BackCommand.UpdateCommand();
                }
            }
        }

        public bool LicenseValidationInProgress
        {
            get { return _licenseValidationInProgress; }
            set
            {
                // Only ValidateLicense depends on this flag, so only that command is refreshed.
                _licenseValidationInProgress = value;
                Update("LicenseValidationInProgress");
                if (ValidateLicense != null)
                {
                    ValidateLicense.UpdateCommand();
                }
            }
        }
        #endregion

        protected override void OnContainerSet()
        {
            // Subscribes RefreshSettings to settings messages. The flags are then reset through
            // their setters so the dependent commands start in the enabled state.
            Messenger.Default.Register<RefreshSettingsMessage>(this, RefreshSettings);
            CheckInProgress = false;
            LicenseValidationInProgress = false;
        }

        public bool OnShowView()
        {
            // Drops any banner left from an earlier visit and re-reads license-dependent values.
            // Returning true lets the view be shown.
            HideUpdateInfo();
            UpdateLicenseInfo();
            return true;
        }

        public void OnHideView()
        {
        }
    }
}
