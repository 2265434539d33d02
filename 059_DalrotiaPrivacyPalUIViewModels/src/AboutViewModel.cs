namespace Dalrotia.PrivacyPal.UI.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Reflection;
    using System.Windows.Input;
    using System.Windows.Media;

    using Dalrotia.Optimizer.Common.Tools;
    using Dalrotia.PrivacyPal.Core.CommonUtils;
    using Dalrotia.PrivacyPal.Core.Contracts;
    using Dalrotia.PrivacyPal.Infractructure.Presentation.ViewModel;
    using Dalrotia.PrivacyPal.Infrastructure.Presentation;
    using Dalrotia.PrivacyPal.UI.Common;
    using Dalrotia.PrivacyPal.UI.Resources.Text;

    using Microsoft.Practices.Unity;

    public class AboutViewModel : ViewModel2, IViewModelEvents
    {
        private const int CopyrightYear = 2020;
        private bool _checkInProgress;
        private SolidColorBrush _iconColor;
        /// <summary>
        /// HideUpdateInfo is the only writer of _icon, _updateCheckInfo and _showUpdateCheckInfo,
        /// so its Update calls are what make bindings re-read them.
        /// </summary>
        private string _icon;
        private string _updateCheckInfo;
        private bool _showUpdateCheckInfo;

        /// <summary>
        /// Filled by the Unity container through property injection. The license getters below read
        /// this cache rather than calling the license service directly.
        /// </summary>
        [Dependency]
        public LicenseCache LicenseCache { get; set; }
        [Dependency]
        public IMessageBox MessageBox { get; set; }
        [Dependency]
        public ISettingsServiceClient SettingsService { get; set; }
        [Dependency]
        public ILicenseServiceClient LicenseService { get; set; }
        [Dependency]
        public IUtilsServiceClient UtilsService { get; set; }

        /// <summary>
        /// Typed as object and backed by a private field with no setter, so views learn of new
        /// values only through Update notices.
        /// </summary>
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

        protected override void OnContainerSet()
        {
            // Subscribes the handler that OpenLicenseDialog's delayed License message later
            // reaches.
            Messenger.Default.Register<RefreshSettingsMessage>(this, this.RefreshSettings);

            // Assigned through the setter so bindings also receive a CheckInProgress change
            // notice.
            CheckInProgress = false;
        }

        public string Version
        {
            get
            {
                // Computed on every read, and each read calls both the settings and the utility
                // service.
                var v = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                string branch = this.SettingsService.GetValue(new SettingsGetArgs { Section = "General", Key = "Branch", Default = string.Empty }).Value;
                string gitBranch = string.IsNullOrWhiteSpace(branch) || branch.Equals("master", StringComparison.InvariantCultureIgnoreCase)
                                ? v.FileVersion
                                : string.Format("{0}-{1}", v.FileVersion, branch);

                var commonServiceVersion = this.UtilsService.GetCommonServiceVersion();
                string commonVersion = "";

                // The common service version stays empty unless the reply is non-null and reports
                // DoneSuccessfully, so a failed query still yields a version line.
                if (commonServiceVersion != null && commonServiceVersion.Response == EResponse.DoneSuccessfully)
                {
                    commonVersion = commonServiceVersion.Version;
                }

                // The localized template takes the build string as {0} and the common service
                // version as {1}.
                return string.Format(Localization.AboutVersion, gitBranch, commonVersion);
            }
        }

        public string Copyright
        {
            get
            {
                // Replace is used instead of string.Format, so only the literal {0} is substituted
                // and any other braces in the localized text stay as they are.
                return Localization.AboutCopyright.Replace("{0}", CopyrightYear.ToString());
            }
        }

        public string ProductLicense
        {
            get
            {
                var license = LicenseCache.GetLicense();
                // The same ValidPaid test drives Email, ActivateButtonText and IsPaidVersion, so
                // all four switch together.
                return Utilities.License.ValidPaid(license) ? Localization.AboutProVersion : Localization.AboutFreeVersion;
            }
        }

        public string Email
        {
            get
            {
                var license = LicenseCache.GetLicense();

                // A license that is not valid and paid shows no e-mail line at all.
                return Utilities.License.ValidPaid(license)
                    ? string.Format(Localization.AboutLicenseEmail, license.Email)
                    : string.Empty;
            }
        }

        public string ActivateButtonText
        {
            get
            {
                var license = LicenseCache.GetLicense();
                return Utilities.License.ValidPaid(license) ? Localization.BtnCheckRegistration : Localization.BtnActivateNow;
            }
        }

        public string BuyOnlineButtonText
        {
            get
            {
                var license = LicenseCache.GetLicense();
                // Expired paid licenses also get the renew caption, so only users who never paid
                // see Buy online.
                return Utilities.License.ValidPaid(license) || Utilities.License.ExpiredPaid(license) ? Localization.RenewNow : Localization.BuyOnline;
            }
        }

        public bool IsPaidVersion
        {
            get
            {
                return Utilities.License.ValidPaid(LicenseCache.GetLicense());
            }
        }

        public ICommand OpenLicenseDialog
        {
            get
            {
                return GetCommand("OpenLicenseDialog", () =>
                {
                    // Runs on a worker task. After a 2000 ms pause it broadcasts a License
                    // refresh, which this view model's own RefreshSettings handler turns into
                    // UpdateLicenseInfo.
                    TaskFactory.Start("RefreshLicenseSettingsTask", () =>
                    {
                        System.Threading.Thread.Sleep(2000);
                        Messenger.Default.Send(new RefreshSettingsMessage(RefreshSettingsMessageName.License));
                    });
                });
            }
        }

        public ICommand BuyOnline
        {
            get
            {
                return GetCommand("BuyOnline", () =>
                {
                    // ProductUrl.OpenBuyUrl falls back to the browser when the license service
                    // cannot open its purchase section.
                    ProductUrl.OpenBuyUrl(Container);
                });
            }
        }

        /// <summary>
        /// Raises change notices for each license-derived property. The getters read LicenseCache,
        /// so values differ only if the cached license has changed.
        /// </summary>
        private void UpdateLicenseInfo()
        {
            Update("Product");
            Update("Email");
            Update("ProductLicense");
            Update("ActivateButtonText");
            Update("IsPaidVersion");
            Update("BuyOnlineButtonText");
        }

        private void RefreshSettings(object msg)
        {
            // Any other message type or refresh name is ignored.
            var refine = msg as RefreshSettingsMessage;
            if (refine != null && RefreshSettingsMessageName.License.Equals(refine.Name))
            {
                UpdateLicenseInfo();
            }
        }

        public bool CheckInProgress
        {
            get
            {
                return _checkInProgress;
            }
            set
            {
                _checkInProgress = value;
                Update("CheckInProgress");
            }
        }

        private void HideUpdateInfo()
        {
            _updateCheckInfo = "";
            _icon = "";
            _showUpdateCheckInfo = false;
            Update("Icon");
            Update("UpdateCheckInfo");
            Update("ShowUpdateCheckInfo");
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
                // Slides left back to PreviousView and unblocks the main menu. PreviousView has to
                // be set by whoever opened this page, because the view model never assigns it
                // itself.
                return GetCommand("BackCommand", () => { var mainVM = (MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel"); mainVM.SetContentView(PreviousView, PanelAnimationInfo.Animation.Slide, PanelAnimationInfo.Direction.Left, 0.25, 1d, 0.5); mainVM.BlockMainMenu = false; });
            }
        }

        public ObservableCollection<Language> Languages => Language.Languages;

        public int ActiveLanguage
        {
            get
            {
                // Returns the Index of the entry whose culture code matches the selected language.
                // If no entry matches it returns 0, and GetSelectedLanguage is called again on
                // each step.
                foreach (Language l in Languages)
                {
                    if (l.CultureCode.Equals(Language.GetSelectedLanguage().CultureCode))
                        return l.Index;
                }
                return 0;
            }
        }

        public ICommand LanguageChanged
        {
            get
            {
                return GetCommand<Language>("LanguageChanged",
                    (Language selectedItem) =>
                    {
                        // A null selection, or picking the culture already in use, does nothing,
                        // so no restart page appears.
                        if (selectedItem == null || selectedItem.CultureCode.Equals(Language.GetSelectedLanguage().CultureCode))
                            return;
                        // Stores the culture in General/UILanguage, then shows the RestartApp page
                        // and tells it to return to About.
                        SettingsService.SetValue(new SettingsSetArgs() { Section = "General", Key = "UILanguage", Value = selectedItem.CultureCode });
                        var restartAppViewModel = (RestartAppViewModel)Container.Resolve<object>("RestartAppViewModel");
                        restartAppViewModel.ViewToReturn = "About";
                        var mainVM = (MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel");
                        mainVM.SetContentView("RestartApp", PanelAnimationInfo.Animation.Slide, PanelAnimationInfo.Direction.Left, 0.25, 1d, 0.5);
                    }
                );
            }
        }

        public string PreviousView { get; set; }

        public bool OnShowView()
        {
            // Runs on each show: clears any update-check panel left from before, then re-raises
            // the license notices.
            HideUpdateInfo();
            UpdateLicenseInfo();
            return true;
        }

        public void OnHideView()
        {
        }
    }
}
