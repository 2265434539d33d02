/*
 * Builds the Startup settings page as a fixed list of descriptors, all stored under the
 * BootOptimizer section: a page description and five checkboxes, each defaulting to true. After
 * the container is set, InitializeParameters fills Items and the page listens for refresh
 * messages. Depending on the message name, the inherited helpers then reload the stored values or
 * update the pro feature state.
 */
using System.Collections.ObjectModel;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    internal class SettingsStartupPageViewModel : SettingsPagesBaseViewModel, IViewModelEvents
    {
        #region Public Members

        public ObservableCollection<SettingsParameterInfo> Items { get; set; }

        #endregion

        #region Overridden Methods

        protected override void OnContainerSet()
        {
            base.OnContainerSet();

            // initialize parameters list
            InitializeParameters();

            // Registered after Items is built, so a refresh message received from here on finds
            // the list filled.
            Messenger.Default.Register<RefreshSettingsMessage>(this, RefreshSettings);
        }

        #endregion

        #region Private Members

        /// <summary>
        /// The restore point entry gets a second description only when
        /// GlobalFunctions.IsWin10OrHigher returns true; otherwise Description2 is null. The last
        /// checkbox, GuardOptimizedEntries, is tied to a license feature and carries a ProDefault
        /// of false alongside its normal default of true.
        /// </summary>
        private void InitializeParameters()
        {
            ObservableCollection<SettingsParameterInfo> items = new ObservableCollection<SettingsParameterInfo>();

            // description
            items.Add(new SettingsParameterPageDescriptionInfo(Container)
            {
                Description = Localization.SettingsBootOptimizerDescription,
                Section     = "BootOptimizer",
                Key         = "Description"
            });

            // hide microsoft entries
            items.Add(new SettingsParameterCheckboxInfo(Container)
            {
                Title       = Localization.SettingsHideMicrosoft,
                Description = Localization.SettingsHideMicrosoftDescription,
                Section     = "BootOptimizer",
                Key         = "HideMicrosoft",
                Default     = true
            });

            // create restore point
            items.Add(new SettingsParameterCheckboxInfo2(Container)
            {
                Title        = Localization.SettingsCreateRestorePoint,
                Description  = Localization.SettingsCreateRestorePointDescription,
                Description2 = GlobalFunctions.IsWin10OrHigher() ? Localization.UnreliableRestorePointCreationInformation : null,
                Section      = "BootOptimizer",
                Key          = "CreateRestorePoint",
                Default      = true
            });

            // show boot time
            items.Add(new SettingsParameterCheckboxInfo(Container)
            {
                Title       = Localization.SettingsShowBootTime,
                Description = Localization.SettingsShowBootTimeDescription,
                Section     = "BootOptimizer",
                Key         = "ShowBootTime",
                Default     = true
            });

            // show startup guard notifications
            items.Add(new SettingsParameterCheckboxInfo(Container)
            {
                Title       = Localization.SettingsStartupGuard,
                Description = Localization.SettingsStartupGuardDescription,
                Section     = "BootOptimizer",
                Key         = "StartupGuardNotifications",
                Default     = true
            });

            // optimized entries guard
            items.Add(new SettingsParameterCheckboxInfo(Container)
            {
                Title          = Localization.SettingsGuardOptimizedEntries,
                Description    = Localization.SettingsGuardOptimizedEntriesDescription,
                Section        = "BootOptimizer",
                Key            = "GuardOptimizedEntries",
                Default        = true,
                ProFeature     = LicenseFeature.StartupGuardAdvanced,
                ProBadgeOrigin = ShowUpgradeNowMessageOrigin.SettingsStartupGuard,
                ProDefault     = false
            });

            // Assigned once here; RefreshSettings and OnShowView both work on this same collection
            // afterwards.
            Items = items;
        }

        /// <summary>
        /// A BootOptimizer name reloads the stored values and a License name updates pro feature
        /// state; the checks are separate, and only these two names have any effect.
        /// </summary>
        private void RefreshSettings(RefreshSettingsMessage msg)
        {
            if (msg.Name == RefreshSettingsMessageName.BootOptimizer)
            {
                ReloadItems(Items);
            }

            if (msg.Name == RefreshSettingsMessageName.License)
            {
                UpdateProFeatures(Items);
            }
        }

        #endregion

        /// <summary>
        /// Updates pro feature state each time the page is shown, then returns true; hiding does
        /// nothing.
        /// </summary>
        public bool OnShowView()
        {
            UpdateProFeatures(Items);
            return true;
        }

        public void OnHideView()
        {
        }
    }
}
