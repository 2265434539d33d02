/*
 * Builds and maintains the rows of a power-schemes settings page: a profile selector, a brightness
 * row, checkbox rows, headlines and an expander that holds more rows. One selector instance is
 * created per build and handed to every checkbox and brightness row as its Selector, so those rows
 * all share it. OnContainerSet does the first build and subscribes to refresh messages.
 * ChangeSelectedProfile rebuilds everything for another profile number. Refresh messages and
 * OnShowView then reload values or update pro features on whatever collection Items currently
 * holds.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using System.Collections.ObjectModel;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    /// <summary>
    /// Settings page view model that also answers show and hide events from its view through
    /// IViewModelEvents.
    /// </summary>
    internal class SettingsPowerSchemesPageViewModel : SettingsPagesBaseViewModel, IViewModelEvents
    {
        /// <summary>
        /// The base call runs first because every row built below is constructed with Container.
        /// </summary>
        protected override void OnContainerSet()
        {
            base.OnContainerSet();

            // The first build uses profile 0, the parameter's default.
            InitializeParameters();

            // Listen for refresh settings message
            Messenger.Default.Register<RefreshSettingsMessage>(this, RefreshSettings);
        }

        /// <summary>
        /// Rebuilds every row with the given profile as the selector's Value, for example 1 instead
        /// of 0, and puts a new collection in Items.
        /// </summary>
        public void ChangeSelectedProfile(int profile)
        {
            InitializeParameters(profile);
            // The collection is replaced, not edited, so bindings only see the new rows after this
            // change notification for Items.
            Update(nameof(Items));
        }



        #region Items property definition

        /// <summary>
        /// Declared with new, so it hides the base class's Items: code that reads Items through the
        /// base type gets the base member, not this collection.
        /// </summary>
        public new ObservableCollection<SettingsParameterInfo> Items { get; set; }

        /// <summary>
        /// Creates fresh row objects on each call. The profile argument only sets the selector's
        /// Value; every other row gets the same settings on every call.
        /// </summary>
        private void InitializeParameters(int profile = 0)
        {

            // This single selector is referenced twice: as the second entry of Items and as the
            // Selector of every power-scheme row. Its Items list offers the two profile entries.
            var profileSelector = new SettingsPowerSchemeSelectorInfo(Container)
            {
                Title = Localization.SettingsPowerMode,
                Key = "Power Profiles",
                Value = profile,
                Items = new ObservableCollection<SettingsPowerSchemeProfileInfo>()
                {
                    new SettingsPowerSchemeProfileInfo() { Name = Localization.SettingsBatteryBoostPowerMode, Key = "BatteryBoostMode" },
                    new SettingsPowerSchemeProfileInfo() { Name = Localization.SettingsTurboBoostPowerMode, Key = "TurboBoostMode" }
                }
            };

            // Built before Items because the expander at the end of Items takes this collection.
            // These rows are reached only through that expander, not as top-level entries of
            // Items.
            var advancedItems = new ObservableCollection<SettingsParameterInfo>()
            {
                new SettingsParameterHeadlineInfo(Container)
                {
                    // The first headline groups the system and device checkboxes that follow it. A
                    // second headline further down groups the network checkboxes.
                    Title = Localization.SettingsPowerModeSystemAndDeviceSettings,
                    Description = Localization.SettingsPowerModeSystemAndDeviceSettingsDescription,
                    Section = "PowerSchemes",
                    Key = "Headline1",
                },
                new SettingsPowerSchemeCheckboxInfo(Container)
                {
                    Title = Localization.SettingsPowerModeTabletInput,
                    Description = Localization.SettingsPowerModeTabletInputDescription,
                    Key = "StopTabletInput",
                    Selector = profileSelector
                },
                new SettingsPowerSchemeCheckboxInfo(Container)
                {
                    Title = Localization.SettingsPowerModeAppCache,
                    Description = Localization.SettingsPowerModeAppCacheDescription,
                    Key = "StopAppCache",
                    Selector = profileSelector
                },
                new SettingsPowerSchemeCheckboxInfo(Container)
                {
                    Title = Localization.SettingsPowerModeTasks,
                    Description = Localization.SettingsPowerModeTasksDescription,
                    Key = "StopTasks",
                    Selector = profileSelector
                },
                new SettingsPowerSchemeCheckboxInfo(Container)
                {
                    Title = Localization.SettingsPowerModeWindowsUpdates,
                    Description = Localization.SettingsPowerModeWindowsUpdatesDescription,
                    Key = "StopWindowsUpdate",
                    Selector = profileSelector
                },
                new SettingsParameterHeadlineInfo(Container)
                {
                    Title = Localization.SettingsPowerModeNetworkSettings,
                    Description = Localization.SettingsPowerModeNetworkSettingsDescription,
                },
                new SettingsPowerSchemeCheckboxInfo(Container)
                {
                    Title = Localization.SettingsPowerModeShareMedia,
                    Description = Localization.SettingsPowerModeShareMediaDescription,
                    Key = "StopShareMedia",
                    Selector = profileSelector
                },
                new SettingsPowerSchemeCheckboxInfo(Container)
                {
                    Title = Localization.SettingsPowerModeLanView,
                    Description = Localization.SettingsPowerModeLanViewDescription,
                    Key = "StopLanView",
                    Selector = profileSelector
                },
                new SettingsPowerSchemeCheckboxInfo(Container)
                {
                    Title = Localization.SettingsPowerModeProxyAutoDetect,
                    Description = Localization.SettingsPowerModeProxyAutoDetectDescription,
                    Key = "StopProxyAutoDetect",
                    Selector = profileSelector
                }
            };

            // Top-level order: page description, selector, brightness, three checkboxes, a devices
            // headline, four checkboxes, then the expander. The brightness row stores its enabled
            // flag under TargetDisplayBrightnessEnabled, defaulting to true. Its value goes under
            // TargetDisplayBrightness, defaulting to "30" and shown with a "%" suffix. Its Section
            // matches the selector's Key, "Power Profiles".
            Items = new ObservableCollection<SettingsParameterInfo>()
            {
                new SettingsParameterPageDescriptionInfo(Container)
                {
                    // This description row is the only row on the page given a ProFeature and a
                    // ProBadgeOrigin.
                    Description = Localization.SettingsPowerModesDescription,
                    Section = "PowerSchemes",
                    Key = "Description",
                    ProFeature = LicenseFeature.FeatureDynamicProfiles,
                    ProBadgeOrigin = ShowUpgradeNowMessageOrigin.SettingsInformation
                },
                profileSelector,
                new SettingsPowerSchemeBrightnessInfo(Container)
                {
                    Title = Localization.SettingsPowerModeDisplayBrightness,
                    Description = Localization.SettingsPowerModeDisplayBrightnessDescription,
                    Section = "Power Profiles",
                    Key = "TargetDisplayBrightnessEnabled",
                    Default = true,
                    EditKey = "TargetDisplayBrightness",
                    EditDefault = "30",
                    TitleAfter = "%",
                    Selector = profileSelector,
                },
                new SettingsPowerSchemeCheckboxInfo(Container)
                {
                    Title = Localization.SettingsPowerModeAeroEffect,
                    Description = Localization.SettingsPowerModeAeroEffectDescription,
                    Key = "StopAeroEffect",
                    Selector = profileSelector
                },
                new SettingsPowerSchemeCheckboxInfo(Container)
                {
                    Title = Localization.SettingsPowerModeNetwork,
                    Description = Localization.SettingsPowerModeNetworkDescription,
                    Key = "StopNetwork",
                    Selector = profileSelector
                },
                new SettingsPowerSchemeCheckboxInfo(Container)
                {
                    Title = Localization.SettingsPowerModeLanshare,
                    Description = Localization.SettingsPowerModeLanshareDescription,
                    Key = "StopLanshare",
                    Selector = profileSelector
                },
                new SettingsParameterHeadlineInfo(Container)
                {
                    Title = Localization.SettingsPowerModeDevicesSettings,
                    Description = Localization.SettingsPowerModeDevicesSettingsDescription,
                    Section = "PowerSchemes",
                    Key = "Headline2"
                },
                new SettingsPowerSchemeCheckboxInfo(Container)
                {
                    Title = Localization.SettingsPowerModePrinterSupport,
                    Description = Localization.SettingsPowerModePrinterSupportDescription,
                    Key = "StopPrinterSupport",
                    Selector = profileSelector
                },
                new SettingsPowerSchemeCheckboxInfo(Container)
                {
                    Title = Localization.SettingsPowerModeAudio,
                    Description = Localization.SettingsPowerModeAudioDescription,
                    Key = "StopAudio",
                    Selector = profileSelector
                },
                new SettingsPowerSchemeCheckboxInfo(Container)
                {
                    Title = Localization.SettingsPowerModeVideo,
                    Description = Localization.SettingsPowerModeVideoDescription,
                    Key = "StopVideo",
                    Selector = profileSelector
                },
                new SettingsPowerSchemeCheckboxInfo(Container)
                {
                    Title = Localization.SettingsPowerModeScanner,
                    Description = Localization.SettingsPowerModeScannerDescription,
                    Key = "StopScanner",
                    Selector = profileSelector
                },
                new SettingsParameterExpanderInfo(Container)
                {
                    Title = "",
                    Items = advancedItems,
                    StringCollapsed = Localization.ShowAdvanced,
                    StringExpanded = Localization.HideAdvanced
                }
            };
        }

        /// <summary>
        /// Handles the messages registered in OnContainerSet. It works on the current Items
        /// collection, so after ChangeSelectedProfile it acts on the rebuilt rows.
        /// </summary>
        private void RefreshSettings(RefreshSettingsMessage msg)
        {
            // The two checks are independent: a message whose Name matches neither case is
            // ignored. ReloadItems keeps the existing collection, so no Items change notification
            // is raised here, unlike in ChangeSelectedProfile.
            if (msg.Name == RefreshSettingsMessageName.PowerSchemes)
            {
                ReloadItems(Items);
            }
            // License messages only update pro features and do not reload row values.
            if (msg.Name == RefreshSettingsMessageName.License)
            {
                UpdateProFeatures(Items);
            }
        }

        #endregion



        #region IViewModelEvents members

        /// <summary>
        /// Updates pro features each time the view is shown, in addition to the License refresh
        /// message. It always returns true.
        /// </summary>
        public bool OnShowView()
        {
            UpdateProFeatures(Items);
            return true;
        }

        /// <summary>
        /// Nothing happens on hide, so the refresh-message registration from OnContainerSet stays
        /// in place while the view is hidden.
        /// </summary>
        public void OnHideView()
        {
            // Do nothing
        }

        #endregion
    }
}
