/*
 * Shared helpers for settings pages that walk a collection of settings parameters. They reload
 * values, refresh pro-feature state or re-query drive lists. Reload and pro-feature refresh also
 * visit the children of expander items, but only one level deep. Drive-list querying runs as a
 * background task, and the caller can choose to wait for it.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using TaskFactory = Dalrotia.SystemSpeedup.Core.Common.Library.TaskFactory;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class SettingsPagesBaseViewModel : ViewModel2
    {
        /// <summary>
        /// Nested expanders inside an expander's Items are reloaded themselves, but their own
        /// children are not.
        /// </summary>
        protected void ReloadItems(ObservableCollection<SettingsParameterInfo> items)
        {
            if (items.Any())
            {
                foreach (var item in items)
                {
                    item.Reload();

                    if(item is SettingsParameterExpanderInfo)
                    {
                        foreach(var subItem in ((SettingsParameterExpanderInfo)item).Items)
                        {
                            subItem.Reload();
                        }
                    }
                }
            }
        }

        protected void UpdateProFeatures(ObservableCollection<SettingsParameterInfo> items)
        {
            if (items.Any())
            {
                foreach (var item in items)
                {
                    item.UpdateProFeature();

                    if (item is SettingsParameterExpanderInfo)
                    {
                        foreach (var subItem in ((SettingsParameterExpanderInfo)item).Items)
                        {
                            subItem.UpdateProFeature();
                        }
                    }
                }
            }
        }

        protected void UpdateDriveLists(ObservableCollection<SettingsParameterInfo> items, bool async)
        {
            if (items.Any())
            {
                // ToList takes a snapshot on the caller's thread, so the background task does not
                // enumerate the observable collection.
                var driveItems = items.OfType<SettingsParameterDriveListInfo>().Select((SettingsParameterDriveListInfo item) => item).ToList();
                var task = TaskFactory.Start("UpdateDriveLists", () =>
                {
                    foreach (var driveItem in driveItems)
                    {
                        driveItem.QueryDrives();
                    }
                }, null);

                // The synchronous mode waits at most 60 seconds and then returns even if the
                // queries are still running.
                if (!async)
                {
                    task.Wait(60000);
                }
            }
        }
    }
}
