/*
 * Builds the file-search settings page as a fixed list of setting descriptors, all stored under
 * the "FileSearch" section, and connects the excluded-paths list to the settings service. Showing
 * the view reloads every item. Hiding it sends a file-search refresh message, and a received
 * message with that name also triggers a reload. The string list's add, read and save events are
 * answered here: add asks the user for a path, read loads the stored newline-separated list with
 * platform folders as the default, and save writes the list back sorted and de-duplicated.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Settings.Pages
{
    internal class SettingsFileSearchPageViewModel : SettingsPagesBaseViewModel, IViewModelEvents
    {
        [Dependency]
        public IInputBoxDialog InputBoxDialog { get; set; }

        [Dependency]
        public ISettingsServiceClient Settings { get; set; }

        protected override void OnContainerSet()
        {
            base.OnContainerSet();
            // Items is built after the base call because each descriptor is constructed with
            // Container.
            InitializeParameters();
            // Registration comes after Items exists, so a refresh message never reloads a null
            // collection.
            Messenger.Default.Register<RefreshSettingsMessage>(this, RefreshSettings);
        }

        public ObservableCollection<SettingsParameterInfo> Items { get; set; }

        private void InitializeParameters()
        {
            Items = new ObservableCollection<SettingsParameterInfo>
            {
                //  General settings
                new SettingsParameterPageDescriptionInfo(Container)
                {
                    Description = Localization.SettingsFileSearchDescription,
                    Section = "FileSearch",
                    Key = "Description"
                },
                new SettingsParameterCheckboxInfo(Container)
                {
                    Title = Localization.SettingsFileSearchHideInaccessible,
                    Description = Localization.SettingsFileSearchHideInaccessibleDescription,
                    Section = "FileSearch",
                    Key = "CheckUserAccessibility",
                    Default = true,
                    ProFeature = LicenseFeature.LargeFilesAndOld,
                    ProBadgeOrigin = default(ShowUpgradeNowMessageOrigin)
                },
                new SettingsParameterCheckboxInfo(Container)
                {
                    Title = Localization.SettingsFileSearchShowSystem,
                    Description = Localization.SettingsFileSearchShowSystemDescription,
                    Section = "FileSearch",
                    Key = "ShowSystem",
                    Default = false,
                    ProFeature = LicenseFeature.LargeFilesAndOld,
                    ProBadgeOrigin = default(ShowUpgradeNowMessageOrigin)
                },
                new SettingsParameterCheckboxInfo(Container)
                {
                    Title = Localization.SettingsFileSearchShowHidden,
                    Description = Localization.SettingsFileSearchShowHiddenDescription,
                    Section = "FileSearch",
                    Key = "ShowHidden",
                    Default = false,
                    ProFeature = LicenseFeature.LargeFilesAndOld,
                    ProBadgeOrigin = default(ShowUpgradeNowMessageOrigin)
                },
                // File Search settings
                new SettingsParameterStringListInfo(Container)
                {
                    Title = Localization.SettingsFileSearchExcluded,
                    Description = Localization.SettingsFileSearchExcludedDescription,
                    Section = "FileSearch",
                    Key = "ExcludedPaths",
                    ProFeature = LicenseFeature.LargeFilesAndOld,
                    ProBadgeOrigin = default(ShowUpgradeNowMessageOrigin)
                },
            };

            // Only string-list items get the add, read and save handlers; the description and
            // checkbox items are left without them.
            foreach (var item in Items.OfType<SettingsParameterStringListInfo>())
            {
                item.ListAddEvent += ListAddEventHandler;
                item.ListReadEvent += ListReadEventHandler;
                item.ListSaveEvent += ListSaveEventHandler;
            }
        }

        private void RefreshSettings(RefreshSettingsMessage msg)
        {
            // Refresh messages meant for other settings pages are ignored.
            if (msg.Name == RefreshSettingsMessageName.FileSearch)
            {
                ReloadItems(Items);
            }
        }

        public bool OnShowView()
        {
            ReloadItems(Items);
            return true;
        }

        public void OnHideView()
        {
            Messenger.Default.Send(new RefreshSettingsMessage(RefreshSettingsMessageName.FileSearch));
        }

        // Method that handles "Excluded paths" manual adding
        private string ListAddEventHandler(object sender)
        {
            // Clearing Input first keeps text from an earlier prompt from being shown or returned
            // again.
            InputBoxDialog.Input = string.Empty;
            bool? result = InputBoxDialog.ShowDialog(Localization.QuaneTo, Localization.EnterPathToAdd);

            // A cancelled dialog (null or false result) or blank input gives an empty string.
            // Otherwise environment variables are expanded, so "%WINDIR%\Temp" becomes the Windows
            // folder path followed by "\Temp".
            if (result.HasValue && result.Value && !string.IsNullOrWhiteSpace(InputBoxDialog.Input))
            {
                return Environment.ExpandEnvironmentVariables(InputBoxDialog.Input);
            }
            else
            {
                return string.Empty;
            }
        }

        // Default "Excluded paths"
        private static List<string> GetExcludedPaths() =>
            new[]
            {
                Environment.GetFolderPath(Environment.SpecialFolder.Windows),
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                GetProgramFilesFolder(),
            }.Distinct().ToList();

        // Determine the program files folders (some times the Program Files (x86) is used for both x86 and x64
        private static string GetProgramFilesFolder()
        {
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

            // A 32-bit process on 64-bit Windows gets "C:\Program Files (x86)" for ProgramFiles.
            // Removing " (x86)" gives "C:\Program Files", so the 64-bit folder is still in the
            // defaults.
            if (folder.EndsWith("(x86)"))
            {
                folder = folder.Replace(" (x86)", "");
            }

            return folder;
        }

        private void ListReadEventHandler(object sender)
        {
            var item = (SettingsParameterStringListInfo)sender;

            // The defaults are joined with '\n', the same separator that the read split and the
            // save join use.
            var defaultResponseString = string.Join("\n", GetExcludedPaths());
            var settingsValue = Settings.GetValue(new SettingsGetArgs { Key = (string)item.Key, Section = (string)item.Section, Default = defaultResponseString });
            // A null result, a failed response or a blank value produces an empty list, not the
            // defaults. RemoveEmptyEntries drops blank lines, so "a\n\nb" yields two entries.
            var respondedValues = settingsValue != null && settingsValue.Response == EResponse.Success && !string.IsNullOrWhiteSpace(settingsValue.Value) ?
                settingsValue.Value.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList() : new List<string>(0);

            item.SetItems(respondedValues);
        }

        private void ListSaveEventHandler(object sender)
        {
            var item = (SettingsParameterStringListInfo)sender;

            // Entries are sorted with the default comparer and exact duplicates are removed, so
            // ["b","a","b"] is saved as "a\nb". An empty list is saved as an empty string, and
            // entries that differ only in case are both kept.
            var value = string.Join("\n", item.GetItems().OrderBy(s => s).Distinct());

            // Key and Section are cast to string, so a descriptor whose Key or Section holds a
            // non-string value would throw here.
            Settings.SetValue(new SettingsSetArgs { Key = (string)item.Key, Section = (string)item.Section, Value = value });
        }
    }
}
