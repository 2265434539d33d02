/*
 * Builds the Restore section of the settings page as an ordered list of parameter descriptors and
 * keeps it current. When the container is assigned, the base setup runs, then a description header
 * and three combo boxes are created, and the page subscribes to RefreshSettingsMessage. Each combo
 * box lists its choices as localized strings and stores its default as a string. A Restore refresh
 * hands the list to ReloadItems. A License refresh, and each showing of the view, hands it to
 * UpdateProFeatures, which matters here because one entry is tied to a license feature.
 */
namespace Dalrotia.GameBooster.UI.ViewModels.ViewModels.Settings.Pages
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    using Dalrotia.GameBooster.Core.Contracts;
    using Dalrotia.GameBooster.Infrastructure.Presentation;
    using Dalrotia.GameBooster.UI.Common;
    using Dalrotia.GameBooster.UI.Resources.Text;

    using Microsoft.Practices.Unity;

    public class SettingsRestorePageViewModel : SettingsPagesBaseViewModel, IViewModelEvents
    {
        #region Members and Properties

        /// <summary>
        /// Filled by Unity property injection when the container builds up this instance.
        /// </summary>
        [Dependency]
        public ISettingsService SettingsService { get; set; }

        public object Texts
        {
            get
            {
                // Resolved again on every read instead of being cached in a field.
                return Container.Resolve<Localization>();
            }
        }

        protected override void OnContainerSet()
        {
            base.OnContainerSet();
            // Descriptors need Container in their constructors, so they can only be built once it
            // is set.
            this.InitializeParameters();

            // Registration follows initialization, so Items is already populated when a message
            // arrives.
            Messenger.Default.Register<RefreshSettingsMessage>(this, this.RefreshSettings);
        }

        public ObservableCollection<SettingsParameterInfo> Items { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Assembles the list locally and assigns Items once. Every entry uses Section Restore with
        /// a distinct Key.
        /// </summary>
        private void InitializeParameters()
        {
            var parameters = new ObservableCollection<SettingsParameterInfo>();

            parameters.Add(
                new SettingsParameterPageDescriptionInfo(this.Container)
                {
                    Description = Localization.SettingsRestoreDescription,
                    Section = SettingsSections.Restore,
                    Key = "Description"
                });

            // Each combo box gets its own new option list, and the localized strings are read
            // once, when that list is built. Default is a string, not one of the option texts.
            parameters.Add(
                new SettingsParameterComboboxInfo(this.Container)
                    {
                        Title = Localization.SettingsRestoreBoostOpts,
                        Description = Localization.SettingsRestoreBoostOptsDesc,
                        Items = new List<string>
                                    {
                                        Localization.SettingsRestoreAfterGameExit,
                                        Localization.SettingsRestoreOnAppExit
                                    },
                        Section = SettingsSections.Restore,
                        Key = "RestoreBoostOptions",
                        Default = "1"
                    });

            // RestoreRamDisk is the only option list with a third choice, restore on shutdown.
            parameters.Add(
                new SettingsParameterComboboxInfo(this.Container)
                {
                    Title = Localization.SettingsRestoreRam,
                    Description = Localization.SettingsRestoreRamDesc,
                    Items = new List<string>
                                    {
                                        Localization.SettingsRestoreAfterGameExit,
                                        Localization.SettingsRestoreOnAppExit,
                                        Localization.SettingsRestoreOnShutdown
                                    },
                    Section = SettingsSections.Restore,
                    Key = "RestoreRamDisk",
                    Default = "1"
                });

            // Only this entry sets the Pro properties, linking it to the PredefinedApplications
            // license feature and badge origin. Its Default and ProDefault are both "0", and its
            // option list starts with the Never choice.
            parameters.Add(
                new SettingsParameterComboboxInfo(this.Container)
                    {
                        Title = Localization.SettingsRestoreApps,
                        Description = Localization.SettingsRestoreAppsDesc,
                        Items = new List<string>
                                    {
                                        Localization.SettingsRestoreNever,
                                        Localization.SettingsRestoreAfterGameExit,
                                        Localization.SettingsRestoreOnAppExit
                                    },
                        Section = SettingsSections.Restore,
                        Key = "RestoreApps",
                        Default = "0",
                        ProBadgeOrigin = ShowUpgradeNowMessageOrigin.PredefinedApplications,
                        ProFeature = LicenseFeature.PredefinedApplications,
                        ProDefault = "0"
                    });

            this.Items = parameters;
        }

        /// <summary>
        /// A Restore message reloads values and a License message refreshes Pro state. Other
        /// message names are ignored.
        /// </summary>
        private void RefreshSettings(RefreshSettingsMessage msg)
        {
            if (msg.Name == RefreshSettingsMessageName.Restore)
            {
                this.ReloadItems(this.Items);
            }

            if (msg.Name == RefreshSettingsMessageName.License)
            {
                this.UpdateProFeatures(this.Items);
            }
        }

        #endregion

        #region Implementation of IViewModelEvents

        /// <summary>
        /// Refreshes Pro state on every show and always reports true.
        /// </summary>
        public bool OnShowView()
        {
            this.UpdateProFeatures(this.Items);

            return true;
        }

        /// <summary>
        /// Nothing is released on hide, and the messenger subscription remains active.
        /// </summary>
        public void OnHideView()
        {
        }

        #endregion
    }
}
