// The settings window's Scanner and RealTimeOptimizer tabs (SettingsViewModel lists them, no first-commit
// file gives them a view model), in the shape of the SystemCare and Startup pages. Each row reads and saves
// through the settings proxy only keys the host reads: Scanner by the scans' filters (095 CleanerItemsServiceBase,
// CleanerResultsCache; 123 ScannerBase) and the change watchers (095 ChangesServiceBase); RTO\Enabled by the
// real-time optimizer's start (128 Program) under the key the host's toggle writes (095 RealTimeOptimizerService).
using System.Collections.ObjectModel;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    /// <summary>The scanners' switches: skip files created within some days, and rescan only what changed.</summary>
    internal class SettingsScannerPageViewModel : SettingsPagesBaseViewModel, IViewModelEvents
    {
        public ObservableCollection<SettingsParameterInfo> Items { get; set; }

        protected override void OnContainerSet()
        {
            base.OnContainerSet();
            Items = new ObservableCollection<SettingsParameterInfo>
            {
                new SettingsParameterPageDescriptionInfo(Container)
                {
                    Description = Localization.SettingsScannerDescription,
                    Section = SettingsSections.Scanner,
                    Key = "Description",
                },
                new SettingsParameterCheckboxEditInfo(Container)
                {
                    FullTitle = Localization.CreatedDaysOld,
                    Description = Localization.CreatedDaysOldDescription,
                    Section = SettingsSections.Scanner,
                    Key = ScannerKeys.SkipCreatedWithinEnabled,
                    Default = Defaults.SkipCreatedWithinEnabled == "1",
                    EditKey = ScannerKeys.SkipCreatedWithin,
                    EditDefault = Defaults.SkipCreatedWithin,
                },
                new SettingsParameterCheckboxInfo(Container)
                {
                    Title = Localization.MergeScan,
                    Description = Localization.MergeScanDescription,
                    Section = SettingsSections.Scanner,
                    Key = ScannerKeys.MergeScan,
                    Default = Defaults.MergeScan == "1",
                },
            };
            // The dashboard and the optimization send a Scanner refresh after they change these values.
            Messenger.Default.Register<RefreshSettingsMessage>(this, msg =>
            {
                if (msg.Name == RefreshSettingsMessageName.Scanner) ReloadItems(Items);
            });
        }

        public bool OnShowView()
        {
            ReloadItems(Items);
            return true;
        }

        public void OnHideView() { }
    }

    /// <summary>The real-time optimizer on or off: the optimizer runs only while RTO\Enabled is 1.</summary>
    internal class SettingsRealTimeOptimizerPageViewModel : SettingsPagesBaseViewModel, IViewModelEvents
    {
        public ObservableCollection<SettingsParameterInfo> Items { get; set; }

        protected override void OnContainerSet()
        {
            base.OnContainerSet();
            Items = new ObservableCollection<SettingsParameterInfo>
            {
                new SettingsParameterPageDescriptionInfo(Container)
                {
                    Description = Localization.SettingsRTODescription,
                    Section = "RTO",
                    Key = "Description",
                },
                new SettingsParameterCheckboxInfo(Container)
                {
                    Title = Localization.SettingsRTOCheckboxOnOff,
                    Section = "RTO",
                    Key = "Enabled",
                    Default = false,
                },
            };
        }

        public bool OnShowView()
        {
            ReloadItems(Items);
            return true;
        }

        public void OnHideView() { }
    }
}
