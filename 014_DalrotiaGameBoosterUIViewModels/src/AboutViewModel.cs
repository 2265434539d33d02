/*
 * Supplies the text, flags and commands for an about screen whose content depends on the current
 * license. All license-dependent properties read the shared `_license` field through the `License`
 * helper's `ValidPaid`, `Subscription` and `ExpiredPaid` checks, so the field decides every case.
 * The field starts as an empty `LicenseResponse` when the container is set. It is replaced with
 * the license service's answer each time the view is shown, or when a refresh message named for
 * the license arrives. `UpdateLicenseInfo` then raises change notifications, so bindings read the
 * getters again. Commands handle purchase, hiding the update-check panel and navigating back
 * through the main window view model.
 */
using Dalrotia.GameBooster.Infractructure.Presentation.ViewModel;
using Dalrotia.GameBooster.Infrastructure.Presentation;
using Dalrotia.GameBooster.UI.Common;
using Dalrotia.GameBooster.UI.Resources.Text;
using Dalrotia.GameBooster.UI.Styles;
using Microsoft.Practices.Unity;
using Dalrotia.GameBooster.Core.Contracts;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Input;

namespace Dalrotia.GameBooster.UI.ViewModels
{
    public class AboutViewModel : ViewModel, IViewModelEvents
    {
        /// <summary>
        /// View key that `BackCommand` hands to the main window's `SetContentView`, so whoever
        /// opens this screen must set it first.
        /// </summary>
        public string PreviousView { get; set; }

        // view variables
        private bool _checkInProgress;
        private static int _copyrightYear = 2022;
        /// <summary>
        /// Shared state read by every license-dependent getter; replaced as a whole in
        /// `UpdateLicenseInfo`, never edited in place.
        /// </summary>
        private LicenseResponse _license;

        #region dependencies
        /// <summary>
        /// Unity fills `[Dependency]` properties when it builds or builds up the instance.
        /// </summary>
        [Dependency]
        public IMessageBox MessageBox { get; set; }

        [Dependency]
        public ILicenseServiceHost LicenseService { get; set; }

        #endregion dependencies

        protected override void OnContainerSet()
        {
            // Only refresh messages whose name matches the license entry reload the license;
            // `RefreshSettings` filters the others.
            Messenger.Default.Register<RefreshSettingsMessage>(this, RefreshSettings);

            this.CheckInProgress = false;

            // An empty response gives the getters a non-null object until the first
            // `UpdateLicenseInfo` runs.
            _license = new LicenseResponse();
        }

        public string Title
        {
            get
            {
                return Dalrotia.GameBooster.UI.ViewModels.Utilities.License.ValidPaid(_license) ? Localization.DalrotiaGameBooster : Localization.WindowTitleFree;
            }
        }


        public object Texts
        {
            // Resolved from the container on every read, so the view binds its static texts
            // through whatever `Localization` registration the container holds.
            get { return Container.Resolve<Localization>(); }
        }

        public string Version
        {
            get
            {
                // Reads the file version of the assembly containing this code, not the entry
                // executable, and formats it into the localized version text.
                FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                return string.Format(Localization.AboutVersion, fileVersionInfo.FileVersion);
            }
        }

        public string Copyright
        {
            // `Replace` substitutes only the literal `{0}`, so other braces in the localized text
            // pass through instead of making `string.Format` throw.
            get { return Localization.AboutCopyright.Replace("{0}", _copyrightYear.ToString()); }
        }

        public string Product
        {
            get
            {
                // Three outcomes: valid paid subscription gives the subscription text wrapped
                // around the pro label; valid paid without subscription gives the bare pro label;
                // anything else gives an empty string.
                if (Dalrotia.GameBooster.UI.ViewModels.Utilities.License.ValidPaid(_license))
                {
                    if (Dalrotia.GameBooster.UI.ViewModels.Utilities.License.Subscription(_license))
                    {
                        return string.Format(Localization.AboutSubscription, Localization.AboutProVersion);
                    }
                    else
                    {
                        return Localization.AboutProVersion;
                    }
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public string License
        {
            get
            {
                // The licensee e-mail is shown only for a valid paid license; free or expired
                // licenses give an empty string.
                return Dalrotia.GameBooster.UI.ViewModels.Utilities.License.ValidPaid(_license) ? string.Format(Localization.AboutLicenseEmail, _license.Email) : string.Empty;
            }
        }

        public string Expiration
        {
            get
            {
                // `"d"` is the short date pattern of the current culture, so the displayed expiry
                // follows the user's locale.
                return Dalrotia.GameBooster.UI.ViewModels.Utilities.License.ValidPaid(_license) ? string.Format(Localization.AboutExpiration, _license.Expiration.ToString("d")) : string.Empty;
            }
        }

        public string ActivateButtonText
        {
            get
            {
                // A valid paid user gets the check-registration label; everyone else gets the
                // activate label.
                return Dalrotia.GameBooster.UI.ViewModels.Utilities.License.ValidPaid(_license) ? Localization.BtnCheckRegistration : Localization.BtnActivateNow;
            }
        }

        public string BuyOnlineButtonText
        {
            get
            {
                // Expired paid licenses count here as well as valid ones, so a lapsed buyer sees
                // the renew label instead of the buy label.
                return (Dalrotia.GameBooster.UI.ViewModels.Utilities.License.ValidPaid(_license) || Dalrotia.GameBooster.UI.ViewModels.Utilities.License.ExpiredPaid(_license)) ? Localization.RenewNow : Localization.BuyOnline;
            }
        }

        public bool IsPaidVersion
        {
            get
            {
                return Dalrotia.GameBooster.UI.ViewModels.Utilities.License.ValidPaid(_license);
            }
        }

        public bool IsSubscription
        {
            get
            {
                // True only when both checks pass; a subscription flag on an unpaid license still
                // gives false.
                return Dalrotia.GameBooster.UI.ViewModels.Utilities.License.ValidPaid(_license) && Dalrotia.GameBooster.UI.ViewModels.Utilities.License.Subscription(_license);
            }
        }

        #region commands
        public ICommand CheckForUpdates
        {
            get
            {
                // Can-execute is false while `CheckInProgress` is true, so a second check cannot
                // start during one already running; execution also clears any previous result
                // panel.
                return GetCommand("CheckForUpdates", () =>
                {
                    CheckInProgress = true;
                    HideUpdateInfo();
                }, () => !CheckInProgress);
            }
        }

        public ICommand BuyOnline
        {
            get
            {
                return GetCommand("BuyOnline", () =>
                    {
                        // Purchase flow goes through `ProductUrl`, which first asks the license
                        // service and only opens the fixed shop page when that call fails.
                        ProductUrl.OpenBuyUrl(Container);
                    });
            }
        }

        private void UpdateLicenseInfo()
        {
            // Loads the license first, then raises a notification for each listed property name so
            // the bound views reread their getters against the new `_license`.
            _license = LicenseService.GetLicense();

            this.Update("Product");
            this.Update("License");
            this.Update("Expiration");
            this.Update("ActivateButtonText");
            this.Update("IsPaidVersion");
            this.Update("IsSubscription");
            this.Update("ShowExpiration");
            this.Update("ExpirationColor");
            this.Update("BuyOnlineButtonText");
        }

        private void RefreshSettings(object msg)
        {
            // Messages of any other type give null after `as` and are ignored.
            RefreshSettingsMessage m = msg as RefreshSettingsMessage;
            if (m != null)
            {
                // Any other settings refresh leaves the license untouched.
                if (RefreshSettingsMessageName.License.Equals(m.Name))
                {
                    UpdateLicenseInfo();
                }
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
                // Raising the change lets the view, and the `CheckForUpdates` can-execute that
                // reads this flag, react to the new value.
                this.Update("CheckInProgress");
            }
        }

        private void HideUpdateInfo()
        {
            // These entries live in the base view model's indexer instead of declared properties;
            // clearing text and icon and setting the show flag to false hides the panel.
            this["UpdateCheckInfo"] = "";
            this["Icon"] = "";

            this["ShowUpdateCheckInfo"] = false;
        }

        public ICommand CloseUpdateCheckInfo
        {
            get
            {
                return GetCommand("CloseUpdateCheckInfo", () =>
                          {
                              HideUpdateInfo();
                          });
            }
        }

        #endregion commands

        public bool ShowExpiration
        {
            get
            {
                // Expiry is shown only for valid paid non-subscription licenses, which are the
                // same cases where `Product` returns the bare pro label.
                return Dalrotia.GameBooster.UI.ViewModels.Utilities.License.ValidPaid(_license) && (!Dalrotia.GameBooster.UI.ViewModels.Utilities.License.Subscription(_license));
            }
        }

        public bool OnShowView()
        {
            // Stale update-check output is cleared before the license is reloaded, so each visit
            // starts with the panel hidden and current license text.
            HideUpdateInfo();
            UpdateLicenseInfo();
            
            return true;
        }

        public void OnHideView()
        {

        }

        public ICommand BackCommand
        {
            get
            {
                return GetCommand("BackCommand", () =>
                {
                    // The main window view model is looked up by the key "MainWindowViewModel";
                    // the cast throws if that key resolves to another type.
                    MainWindowViewModel parentViewModel = (MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel");
                    // Returns to the stored previous view with a left slide, then releases the
                    // main menu block.
                    parentViewModel.SetContentView(PreviousView, PanelAnimationInfo.Animation.Slide, PanelAnimationInfo.Direction.Left);
                    parentViewModel.BlockMainMenu = false;
                });
            }
        }
    }
}
