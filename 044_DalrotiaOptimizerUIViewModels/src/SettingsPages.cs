// The settings window's SystemCare, Scanner, Startup and DesktopCleaner tabs (SettingsViewModel lists them,
// no Optimizer file serves them), in the shape of their SystemSpeedup twins in 140. Each row reads and saves through
// the settings proxy (025) only keys that the host reads: SystemCare by the OnWatch maintenance (030 OnWatchService),
// BootOptimizer by the boot services (BootWatchService, BootProtectService, BootTimeService), Scanner by the scanners
// the master scan starts (028 ScannerNativeBase; 030 drops its cached results when SkipCreatedWithin changes); the
// desktop cleaner's file types go through the host's desktop cleaner service.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Dalrotia.Optimizer.UI.Common;
using Microsoft.Practices.Unity;
using Localization = Dalrotia.Optimizer.UI.Resources.Text.Localization;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    /// <summary>The automatic maintenance: on or off, its thresholds, what it cleans and whether its results are shown.</summary>
    public class SettingsSystemCarePageViewModel : SettingsPagesBaseViewModel, IViewModelEvents
    {
        /// <summary>
        /// Built in OnContainerSet rather than at construction, since every row takes the
        /// container.
        /// </summary>
        public ObservableCollection<SettingsParameterInfo> Items { get; set; }

        protected override void OnContainerSet()
        {
            base.OnContainerSet();
            // A description row comes first, then one combined row for the maintenance switch, its
            // minimum issue count and junk size, the mode and the after-cleanup action. Each has
            // its own key in the SystemCare section, and string defaults are turned into a bool by
            // comparing with "1".
            Items = new ObservableCollection<SettingsParameterInfo>
            {
                new SettingsParameterPageDescriptionInfo(Container) { Description = Localization.SettingsSystemCareDescription },
                new SettingsParameterJunkAndIssuesInfo(Container)
                {
                    Title = Localization.SettingsMaintenance,
                    Description = Localization.SettingsMaintenanceDescription,
                    Setting1Text = Localization.SettingsMaintenanceSetting1,
                    Setting2Text = Localization.SettingsMaintenanceSetting2,
                    Setting3Text = Localization.SettingsMaintenanceSetting3,
                    Setting4Text = Localization.SettingsMaintenanceSetting4,
                    Section = SettingsSections.SystemCare,
                    Key = SystemCareKeys.OnWatchEnabled,
                    Default = Defaults.OnWatchEnabled == "1",
                    MinIssuesKey = SystemCareKeys.MinNumberOfIssues,
                    MinIssuesDefault = Defaults.MinNumberOfIssues,
                    MinSizeKey = SystemCareKeys.MinSizeOfJunk,
                    MinSizeDefault = Defaults.MinSizeOfJunk,
                    // The host's modes: 0 only tells, 1 cleans safe junk, 2 cleans all.
                    Modes = new List<string> { Localization.MaintenancePromptMe, Localization.MaintenanceCleanSafe, Localization.MaintenanceCleanAll },
                    SelectedMode = SystemCareKeys.MaintenanceMode,
                    DefaultMode = "0",
                    // 0 keeps the results quiet, 1 shows them (the host stores them for the popup).
                    FinishActions = new List<string> { Localization.AfterCleanupAction1, Localization.AfterCleanupAction2 },
                    SelectedAction = SystemCareKeys.ShowCleanupResults,
                    DefaultAction = Defaults.ShowCleanupResults,
                    ProFeature = LicenseFeature.OnWatchAutoOptimize,
                    ProBadgeOrigin = ShowUpgradeNowMessageOrigin.OnWatch,
                },
            };
            // A SystemCare refresh rereads the saved values; a licence change only reruns
            // UpdateProFeatures.
            Messenger.Default.Register<RefreshSettingsMessage>(this, msg =>
            {
                if (msg.Name == RefreshSettingsMessageName.SystemCare) ReloadItems(Items);
                if (msg.Name == RefreshSettingsMessageName.License) UpdateProFeatures(Items);
            });
        }

        public bool OnShowView()
        {
            // Showing the page refreshes only the pro state; the values are reread only on a
            // SystemCare refresh message.
            UpdateProFeatures(Items);
            return true;
        }

        /// <summary>
        /// Hiding the page neither saves nor discards anything here.
        /// </summary>
        public void OnHideView() { }
    }

    /// <summary>The scanners' switches: skip files created within some days, and drop duplicate findings.</summary>
    public class SettingsScannerPageViewModel : SettingsPagesBaseViewModel, IViewModelEvents
    {
        public ObservableCollection<SettingsParameterInfo> Items { get; set; }

        protected override void OnContainerSet()
        {
            base.OnContainerSet();
            // The checkbox-edit row pairs the on/off key SkipCreatedWithinEnabled with the
            // SkipCreatedWithin value it enables; the second row is a plain switch for
            // RemoveDuplicates.
            Items = new ObservableCollection<SettingsParameterInfo>
            {
                new SettingsParameterPageDescriptionInfo(Container) { Description = Localization.SettingsScannerDescription },
                new SettingsParameterCheckboxEditInfo(Container)
                {
                    FullTitle = Localization.SettingsSkipCreatedWithin,
                    Section = SettingsSections.Scanner,
                    Key = ScannerKeys.SkipCreatedWithinEnabled,
                    Default = Defaults.SkipCreatedWithinEnabled == "1",
                    EditKey = ScannerKeys.SkipCreatedWithin,
                    EditDefault = Defaults.SkipCreatedWithin,
                },
                new SettingsParameterCheckboxInfo(Container)
                {
                    Title = Localization.SettingsRemoveDuplicates,
                    Section = SettingsSections.Scanner,
                    Key = ScannerKeys.RemoveDuplicates,
                    Default = Defaults.RemoveDuplicates == "1",
                },
            };
            // This page has no licence-bound row, so only the Scanner refresh is handled.
            Messenger.Default.Register<RefreshSettingsMessage>(this, msg =>
            {
                if (msg.Name == RefreshSettingsMessageName.Scanner) ReloadItems(Items);
            });
        }

        public bool OnShowView()
        {
            // Unlike the SystemCare and Startup pages, this page rereads its values each time it
            // is shown.
            ReloadItems(Items);
            return true;
        }

        public void OnHideView() { }
    }

    /// <summary>The boot optimizer's settings: hide Microsoft's entries, show the boot time, guard the optimized entries.</summary>
    public class SettingsStartupPageViewModel : SettingsPagesBaseViewModel, IViewModelEvents
    {
        public ObservableCollection<SettingsParameterInfo> Items { get; set; }

        protected override void OnContainerSet()
        {
            base.OnContainerSet();
            // The three keys are plain strings in the BootOptimizer section rather than key
            // constants, so they must match the names the host reads exactly. Only the guard row
            // is a pro feature.
            Items = new ObservableCollection<SettingsParameterInfo>
            {
                new SettingsParameterPageDescriptionInfo(Container) { Description = Localization.SettingsBootOptimizerDescription },
                new SettingsParameterCheckboxInfo(Container)
                {
                    Title = Localization.SettingsHideMicrosoft,
                    Description = Localization.SettingsHideMicrosoftDescription,
                    Section = SettingsSections.BootOptimizer,
                    Key = "HideMicrosoft",
                    Default = Defaults.HideMicrosoft == "1",
                },
                new SettingsParameterCheckboxInfo(Container)
                {
                    Title = Localization.SettingsShowBootTime,
                    Description = Localization.SettingsShowBootTimeDescription,
                    Section = SettingsSections.BootOptimizer,
                    Key = "ShowBootTime",
                    Default = Defaults.ShowBootTime == "1",
                },
                new SettingsParameterCheckboxInfo(Container)
                {
                    Title = Localization.SettingsGuardOptimizedEntries,
                    Description = Localization.SettingsGuardOptimizedEntriesDescription,
                    Section = SettingsSections.BootOptimizer,
                    Key = "GuardOptimizedEntries",
                    Default = Defaults.BootGuardOptimizedEntries == "1",
                    ProFeature = LicenseFeature.StartupGuardProtectEntries,
                    ProBadgeOrigin = ShowUpgradeNowMessageOrigin.BootOptimizer,
                    ProDefault = false,
                },
            };
            // A BootOptimizer refresh rereads the values; a licence change updates the pro state
            // of the guard row.
            Messenger.Default.Register<RefreshSettingsMessage>(this, msg =>
            {
                if (msg.Name == RefreshSettingsMessageName.BootOptimizer) ReloadItems(Items);
                if (msg.Name == RefreshSettingsMessageName.License) UpdateProFeatures(Items);
            });
        }

        /// <summary>
        /// As on the SystemCare page, showing refreshes only the pro state, here of the guard row.
        /// </summary>
        public bool OnShowView()
        {
            UpdateProFeatures(Items);
            return true;
        }

        public void OnHideView() { }
    }

    /// <summary>
    /// The desktop cleaner's file types (images, documents), read from and saved to the host's desktop cleaner
    /// service. A type is added from the page's input box (NewFileType).
    /// </summary>
    public class SettingsDesktopCleanerPageViewModel : SettingsPagesBaseViewModel, IViewModelEvents
    {
        /// <summary>
        /// Never null, because the setter turns null into an empty string; ListAdd can split it
        /// without a check.
        /// </summary>
        private string _newFileType = string.Empty;

        [Dependency]
        public IDesktopCleanerServiceClient DesktopCleaner { get; set; }

        public ObservableCollection<SettingsParameterInfo> Items { get; set; }

        /// <summary>The file type the page's add button adds.</summary>
        public string NewFileType
        {
            get { return _newFileType; }
            set { _newFileType = value ?? string.Empty; Update("NewFileType"); }
        }

        protected override void OnContainerSet()
        {
            base.OnContainerSet();
            // Two string-list rows without defaults, both behind the DesktopCleanerSettings pro
            // feature. Their values are read and saved through the desktop cleaner service, not
            // the settings proxy.
            Items = new ObservableCollection<SettingsParameterInfo>
            {
                new SettingsParameterPageDescriptionInfo(Container) { Description = Localization.SettingsDesktopCleanerDescription },
                new SettingsParameterStringListInfo(Container)
                {
                    Title = Localization.ImageFileTypes,
                    Description = Localization.ImageFileTypesDescription,
                    Section = SettingsSections.DesktopCleaner,
                    Key = "Images",
                    ProFeature = LicenseFeature.DesktopCleanerSettings,
                },
                new SettingsParameterStringListInfo(Container)
                {
                    Title = Localization.DocumentFileTypes,
                    Description = Localization.DocumentFileTypesDescription,
                    Section = SettingsSections.DesktopCleaner,
                    Key = "Documents",
                    ProFeature = LicenseFeature.DesktopCleanerSettings,
                },
            };
            // Both list rows share the same three handlers, which tell the lists apart by their
            // Key through ConsolidationType.
            foreach (var list in Items.OfType<SettingsParameterStringListInfo>())
            {
                list.ListAddEvent += ListAdd;
                list.ListReadEvent += ListRead;
                list.ListSaveEvent += ListSave;
            }
            // Only licence changes are followed; the lists are reread when the page is shown.
            Messenger.Default.Register<RefreshSettingsMessage>(this, msg =>
            {
                if (msg.Name == RefreshSettingsMessageName.License) UpdateProFeatures(Items);
            });
        }

        /// <summary>
        /// Any Key other than "Images" maps to Documents, so a new list row needs its own case
        /// here.
        /// </summary>
        private static DesktopCleanerConsolidationType ConsolidationType(SettingsParameterStringListInfo list) =>
            (string)list.Key == "Images" ? DesktopCleanerConsolidationType.Images : DesktopCleanerConsolidationType.Documents;

        /// <summary>The typed file type as ".ext": invalid file-name characters dropped, the text from its last dot kept.</summary>
        private string ListAdd(SettingsParameterStringListInfo sender)
        {
            // Example: "my*.txt" splits at the invalid '*' into "my" and ".txt", joins to "my.txt"
            // and yields ".txt"; "pdf" becomes ".pdf".
            var extension = string.Join("", NewFileType.Split(Path.GetInvalidFileNameChars(), StringSplitOptions.RemoveEmptyEntries)).Trim();
            // The input box is cleared before the checks, so it empties even when nothing usable
            // was typed.
            NewFileType = string.Empty;
            // Blank or all-invalid input returns an empty string instead of an extension.
            if (extension.Length == 0) return string.Empty;
            // Only the text from the last dot counts, so "a.tar.gz" yields ".gz" and a trailing
            // dot yields ".".
            return extension.Contains(".") ? extension.Substring(extension.LastIndexOf(".", StringComparison.InvariantCulture)) : "." + extension;
        }

        /// <summary>
        /// Loads from the desktop cleaner service, with the list's consolidation type picked from
        /// its Key.
        /// </summary>
        private void ListRead(SettingsParameterStringListInfo sender)
        {
            var response = DesktopCleaner.LoadExtensions(new DesktopCleanerLoadExtensionsArgs { ConsolidationType = ConsolidationType(sender) });
            // On any other response the list keeps the items it had.
            if (response.Response == EResponse.Ok)
                sender.SetItems(response.Extensions);
        }

        /// <summary>
        /// Sends the list's whole current item set for its consolidation type.
        /// </summary>
        private void ListSave(SettingsParameterStringListInfo sender) =>
            DesktopCleaner.SaveExtensions(new DesktopCleanerSaveExtensionsArgs { ConsolidationType = ConsolidationType(sender), Extensions = sender.GetItems() });

        public bool OnShowView()
        {
            // The pro state is updated first, then the rows are reloaded, every time the page
            // appears.
            UpdateProFeatures(Items);
            ReloadItems(Items);
            return true;
        }

        public void OnHideView() { }
    }
}
