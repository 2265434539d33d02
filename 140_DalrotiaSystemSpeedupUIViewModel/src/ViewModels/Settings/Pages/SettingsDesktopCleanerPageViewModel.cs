/*
 * Builds the desktop cleaner settings page: a description, a context menu checkbox, two age limits
 * in days, editable lists of image and document file extensions, and an expander holding a custom
 * backup folder option. The two extension lists are wired to handlers that prompt for a new
 * extension, load saved extensions from DesktopCleaner and save them back. Each handler picks the
 * extension group from the list's Key. Items are built once, when the container is set. Showing
 * the page refreshes pro-feature state and reloads values, while a license refresh message
 * refreshes only pro-feature state.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Settings.Pages
{
    public class SettingsDesktopCleanerPageViewModel : SettingsPagesBaseViewModel, IViewModelEvents
    {
        [Dependency]
        public IDesktopCleanerServiceClient DesktopCleaner { get; set; }

        [Dependency]
        public IInputBoxDialog InputBoxDialog { get; set; }

        public ObservableCollection<SettingsParameterInfo> Items { get; set; }

        protected override void OnContainerSet()
        {
            // The base setup runs first; the items built below are all created with Container.
            base.OnContainerSet();

            InitializeParameters();
            // Registration comes after Items is built, so RefreshSettings cannot run against a
            // null list.
            Messenger.Default.Register<RefreshSettingsMessage>(this, RefreshSettings);
        }

        private DesktopCleanerConsolidationType ConsolidationTypeFromKey(string key)
        {
            // Only the exact, case-sensitive keys of the two list entries map to a type. Anything
            // else gives None, which the read and save handlers treat as nothing to do.
            switch (key)
            {
                case "Images":
                    return DesktopCleanerConsolidationType.Images;
                case "Documents":
                    return DesktopCleanerConsolidationType.Documents;
                default:
                    return DesktopCleanerConsolidationType.None;
            }
        }

        private string ListAddEventHandler(object sender)
        {
            // Input is cleared before each prompt, so the check below sees only what was entered
            // this time.
            InputBoxDialog.Input = string.Empty;

            var result = InputBoxDialog.ShowDialog(Localization.QuaneTo, Localization.EnterFileTypeToAdd);
            // A cancelled dialog (false or null result) or blank input returns an empty string.
            if (result.HasValue && result.Value && !string.IsNullOrWhiteSpace(InputBoxDialog.Input))
            {
                // Splitting on invalid file-name characters and joining the pieces removes those
                // characters, so "*.JPG" becomes ".JPG".
                var name = InputBoxDialog.Input.Split(Path.GetInvalidFileNameChars(), StringSplitOptions.RemoveEmptyEntries);
                var extension = string.Join("", name);
                // Only the part from the last dot is kept, so "archive.tar.gz" gives ".gz" and
                // "png" gives ".png". Input made only of invalid characters leaves an empty string
                // and yields ".".
                return extension.Contains(".") ? extension.Substring(extension.LastIndexOf(".", StringComparison.InvariantCulture)) : ("." + extension);
            }

            return string.Empty;
        }

        private void ListReadEventHandler(object sender)
        {
            // The cast holds because InitializeParameters attaches these handlers only to
            // SettingsParameterStringListInfo items.
            var settings = (SettingsParameterStringListInfo)sender;
            var consolidationType = ConsolidationTypeFromKey((string)settings.Key);
            if (consolidationType == DesktopCleanerConsolidationType.None)
            {
                return;
            }

            var response = DesktopCleaner.LoadExtensions(new DesktopCleanerLoadExtensionsArgs { ConsolidationType = consolidationType });
            // On any response other than Ok, the list keeps the items it already had.
            if (response.Response == EResponse.Ok)
            {
                settings.SetItems(response.Extensions);
            }
        }

        private void ListSaveEventHandler(object sender)
        {
            var settings = (SettingsParameterStringListInfo)sender;
            var consolidationType = ConsolidationTypeFromKey((string)settings.Key);
            if (consolidationType == DesktopCleanerConsolidationType.None)
            {
                return;
            }

            // Stores the list's current items under the same consolidation type that the read
            // handler loads them from.
            DesktopCleaner.SaveExtensions(new DesktopCleanerSaveExtensionsArgs { ConsolidationType = consolidationType, Extensions = settings.GetItems() });
        }

        private void InitializeParameters()
        {
            // These entries appear only as the Items of the expander at the end of the main list.
            var advancedItems = new ObservableCollection<SettingsParameterInfo>
            {
                new SettingsParameterCheckboxInputInfo(Container)
                {
                    FullTitle = Localization.SettingsDesktopCleanerCustomFolder,
                    Description = Localization.SettingsDesktopCleanerCustomFolderDescription,
                    Section = "DesktopCleaner",
                    Key = "CustomBackupFolder",
                    EditDefault = "OrganiZen",
                    EditKey = "CustomBackupFolderName",
                    Default = false,
                    ProFeature = LicenseFeature.DesktopCleanerUnlimitedCleanAges,
                    ProDefault = false,
                    ProBadgeOrigin = ShowUpgradeNowMessageOrigin.None,
                },
            };
            // Edit fields take string defaults and checkboxes take bool defaults. Both age limits
            // start at "14" whether or not the pro feature is licensed.
            var items = new ObservableCollection<SettingsParameterInfo>
            {
                new SettingsParameterPageDescriptionInfo(Container)
                {
                    Description = Localization.SettingsDesktopCleanerDescription,
                    Section = "DesktopCleaner",
                    Key = "Description",
                },
                new SettingsParameterCheckboxInfo(Container)
                {
                    Title = Localization.SettingsDesktopCleanerContextMenu,
                    Section = "DesktopCleaner",
                    Key = "ShellContextMenu",
                    Default = true,
                },
                new SettingsParameterEditInfo(Container)
                {
                    FullTitle = Localization.AccessedDaysOld,
                    Description = Localization.AccessedDaysOldDescription,
                    Section = "DesktopCleaner",
                    Default = "14",
                    Key = "AccessedDaysOld",
                    ProFeature = LicenseFeature.DesktopCleanerUnlimitedCleanAges,
                    ProDefault = "14",
                    ProBadgeOrigin = ShowUpgradeNowMessageOrigin.None,
                },
                new SettingsParameterEditInfo(Container)
                {
                    FullTitle = Localization.CreatedDaysOld,
                    Description = Localization.CreatedDaysOldDescription,
                    Section = "DesktopCleaner",
                    Default = "14",
                    Key = "CreatedDaysOld",
                    ProFeature = LicenseFeature.DesktopCleanerUnlimitedCleanAges,
                    ProDefault = "14",
                    ProBadgeOrigin = ShowUpgradeNowMessageOrigin.None,
                },
                new SettingsParameterStringListInfo(Container)
                {
                    Title = Localization.ImageFileTypes,
                    Description = Localization.ImageFileTypesDescription,
                    Section = "DesktopCleaner",
                    Key = "Images",
                    ProFeature = LicenseFeature.DesktopCleanerUnlimitedCleanAges,
                    ProBadgeOrigin = ShowUpgradeNowMessageOrigin.None
                },
                new SettingsParameterStringListInfo(Container)
                {
                    Title = Localization.DocumentFileTypes,
                    Description = Localization.DocumentFileTypesDescription,
                    Section = "DesktopCleaner",
                    Key = "Documents",
                    ProFeature = LicenseFeature.DesktopCleanerUnlimitedCleanAges,
                    ProBadgeOrigin = ShowUpgradeNowMessageOrigin.None
                },
                new SettingsParameterExpanderInfo(Container)
                {
                    Title = "",
                    Items = advancedItems,
                    StringCollapsed = Localization.ShowAdvanced,
                    StringExpanded = Localization.HideAdvanced,
                },
            };
            // Items is assigned before the loop, so the handlers are attached to the same objects
            // the page exposes.
            Items = items;
            // OfType scans only the top level, which holds both extension lists. The expander's
            // nested items get no handlers.
            foreach (var itemsList in Items.OfType<SettingsParameterStringListInfo>())
            {
                itemsList.ListAddEvent += ListAddEventHandler;
                itemsList.ListReadEvent += ListReadEventHandler;
                itemsList.ListSaveEvent += ListSaveEventHandler;
            }
        }

        private void RefreshSettings(RefreshSettingsMessage msg)
        {
            // Refresh messages with any other name are ignored by this page.
            if (msg.Name == RefreshSettingsMessageName.License)
            {
                UpdateProFeatures(Items);
            }
        }

        public bool OnShowView()
        {
            // Pro-feature state is updated before the stored values are reloaded, each time the
            // page is shown.
            UpdateProFeatures(Items);
            ReloadItems(Items);
            return true;
        }

        public void OnHideView()
        {
        }
    }
}
