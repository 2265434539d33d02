/*
 * Builds the system care settings page: a description plus one automatic maintenance entry with
 * issue and junk-size thresholds, a cleanup mode and an after-cleanup action, gated by the
 * MonitoringTool pro feature. The page listens for refresh messages that either reload stored
 * values or update pro-feature state. When hidden, it broadcasts a SystemCare refresh message,
 * which its own handler also matches.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Settings.Pages
{
    internal class SettingsSystemCarePageViewModel : SettingsPagesBaseViewModel, IViewModelEvents
    {
        [Dependency]
        public ILicenseServiceClient LicenseService { get; set; }

        protected override void OnContainerSet()
        {
            base.OnContainerSet();

            // Items is built before registering, so a refresh message cannot find it null.
            InitializeParameters();
            Messenger.Default.Register<RefreshSettingsMessage>(this, RefreshSettings);
        }

        public ObservableCollection<SettingsParameterInfo> Items { get; set; }

        private void InitializeParameters()
        {
            var items = new ObservableCollection<SettingsParameterInfo>
            {
                new SettingsParameterPageDescriptionInfo(Container)
                {
                    // All values live in Section "SystemCare", with the thresholds and selections
                    // under their own keys. The defaults are 50 for the issue count and 200 for
                    // junk size, and the mode and action defaults are given as strings.
                    Description = Localization.SettingsSystemCareDescription,
                    Section = "SystemCare",
                    Key = "Description",
                },
                new SettingsParameterJunkAndIssuesInfo(Container)
                {
                    Title = Localization.SettingsMaintenance,
                    Description = Localization.SettingsMaintenanceDescription,
                    Setting1Text = Localization.SettingsMaintenanceSetting1,
                    Setting2Text = Localization.SettingsMaintenanceSetting2,
                    Setting3Text = Localization.SettingsMaintenanceSetting3,
                    Setting4Text = Localization.SettingsMaintenanceSetting4,
                    Section = "SystemCare",
                    Key = "OnWatchEnabled",
                    MinIssuesDefault = "50",
                    MinIssuesKey = "MinNumberOfIssues",
                    MinSizeDefault = "200",
                    MinSizeKey = "MinSizeOfJunk",
                    Default = true,
                    Modes = new List<string> { Localization.MaintenancePromptMe, Localization.MaintenanceCleanSafe, Localization.MaintenanceCleanAll },
                    SelectedMode = "OnWatchMode",
                    DefaultMode = "0", // Prompt me
                    FinishActions = new List<string> { Localization.AfterCleanupAction1 , Localization.AfterCleanupAction2 },
                    SelectedAction = "ShowCleanupResults",
                    DefaultAction = "1",
                    ProFeature = LicenseFeature.MonitoringTool,
                    ProBadgeOrigin = ShowUpgradeNowMessageOrigin.SystemCareAutomaticCleanup,
                },
            };
            Items = items;
        }

        private void RefreshSettings(RefreshSettingsMessage msg)
        {
            // The two checks are independent: Scanner and SystemCare names reload stored values,
            // and License updates pro-feature state. Any other name is ignored.
            if (msg.Name == RefreshSettingsMessageName.Scanner || msg.Name == RefreshSettingsMessageName.SystemCare)
            {
                ReloadItems(Items);
            }
            if (msg.Name == RefreshSettingsMessageName.License)
            {
                UpdateProFeatures(Items);
            }
        }

        public bool OnShowView()
        {
            // On show, only pro-feature state is updated; stored values are reloaded only through
            // refresh messages.
            UpdateProFeatures(Items);
            return true;
        }

        public void OnHideView()
        {
            // Sent on every hide. Because RefreshSettings handles the SystemCare name, this page
            // reloads its own Items whenever it receives this message.
            Messenger.Default.Send(new RefreshSettingsMessage(RefreshSettingsMessageName.SystemCare));
        }
    }
}
