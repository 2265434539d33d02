/*
 * Gives settings page view models helpers that walk a list of setting entries. Two helpers call
 * Reload or UpdateProFeature on each entry and, for expander entries, on their direct children. A
 * third helper queries drives for every drive-list entry on a background task.
 */
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Dalrotia.Optimizer.UI.Common;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using TaskFactory = Dalrotia.Optimizer.Core.Common.Library.TaskFactory;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    public class SettingsPagesBaseViewModel : ViewModel2
    {
        protected void ReloadItems(ObservableCollection<SettingsParameterInfo> items)
        {
            // The walk goes only one level deep, so children of an expander nested inside another
            // expander are not visited.
            if (items.Any())
            {
                foreach (var item in items)
                {
                    item.Reload();
                    if (item is SettingsParameterExpanderInfo)
                    {
                        foreach (var cItem in ((SettingsParameterExpanderInfo)item).Items)
                            cItem.Reload();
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
                        foreach (var cItem in ((SettingsParameterExpanderInfo)item).Items)
                            cItem.UpdateProFeature();
                    }
                }
            }
        }

        protected void UpdateDriveLists(ObservableCollection<SettingsParameterInfo> items, bool async)
        {
            if (items.Any())
            {
                // The drive-list entries are copied into a list on the calling thread, so the task
                // works on that snapshot even if the collection changes in the meantime.
                var driveItems = items.OfType<SettingsParameterDriveListInfo>().Select(item => item).ToList();
                var t = TaskFactory.Start("UpdateDriveLists", () =>
                {
                    foreach (var driveItem in driveItems)
                    {
                        driveItem.QueryDrives();
                    }
                }, null);
                // When async is false the caller blocks on the task, but only with a 60000
                // timeout, so it can return before every drive list has been queried.
                if (!async)
                {
                    t.Wait(60000);
                }
            }
        }
    }
}
