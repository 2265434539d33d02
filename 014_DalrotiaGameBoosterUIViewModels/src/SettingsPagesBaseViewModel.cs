/*
 * Shared helpers for settings pages that walk a page's entry list. ReloadItems and
 * UpdateProFeatures call the matching method on each top-level entry and, for an expander, on each
 * of its inner entries. UpdateDriveLists asks each top-level drive-list entry to query its drives
 * again.
 */
using Dalrotia.GameBooster.Infrastructure.Presentation;
using Dalrotia.GameBooster.UI.Common;
using System.Collections.ObjectModel;
using System.Linq;

namespace Dalrotia.GameBooster.UI.ViewModels
{
    public class SettingsPagesBaseViewModel : ViewModel
    {
        protected void ReloadItems(ObservableCollection<SettingsParameterInfo> items)
        {
            // An empty list does nothing, and a null list throws from Any.
            if (items.Any())
            {
                foreach (var settingsParameterInfo in items)
                {
                    // The outer entry is handled before its children, and only one level of
                    // nesting is visited, so an expander inside an expander keeps its inner
                    // entries untouched.
                    settingsParameterInfo.Reload();

                    if (settingsParameterInfo is SettingsParameterExpanderInfo)
                    {
                        foreach (var innerParameter in ((SettingsParameterExpanderInfo)settingsParameterInfo).Items)
                        {
                            innerParameter.Reload();
                        }
                    }
                }
            }
        }

        protected void UpdateProFeatures(ObservableCollection<SettingsParameterInfo> items)
        {
            if (items.Any())
            {
                foreach (var settingsParameterInfo in items)
                {
                    settingsParameterInfo.UpdateProFeature();

                    if (settingsParameterInfo is SettingsParameterExpanderInfo)
                    {
                        foreach (var innerParameter in ((SettingsParameterExpanderInfo)settingsParameterInfo).Items)
                        {
                            innerParameter.UpdateProFeature();
                        }
                    }
                }
            }
        }

        protected void UpdateDriveLists(ObservableCollection<SettingsParameterInfo> items)
        {
            if (items.Any())
            {
                foreach (var settingsParameterInfo in items)
                {
                    // Only top-level entries are checked here, so a drive list placed inside an
                    // expander is not queried.
                    if (settingsParameterInfo is SettingsParameterDriveListInfo)
                    {
                        ((SettingsParameterDriveListInfo)settingsParameterInfo).QueryDrives();
                    }
                }
            }
        }

    }
}
