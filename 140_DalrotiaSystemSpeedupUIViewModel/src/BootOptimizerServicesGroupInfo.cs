/*
 * Holds one titled, collapsible group of boot optimizer service items for display. It starts
 * expanded with an empty observable list, so bound views see each add and remove. The group's
 * badge flag can be pushed down to every item, and the blur radius follows that flag.
 */
namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    using System.Collections.ObjectModel;
    using System.Linq;

    public class BootOptimizerServicesGroupInfo
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public bool ShowProBadge { get; set; }
        /// <summary>
        /// The setter is private, so this one list lives as long as the group and callers change it
        /// only through its own methods.
        /// </summary>
        public ObservableCollection<BootOptimizerServicesItemInfo> Items { get; private set; }
        public bool Expanded { get; set; }

        public BootOptimizerServicesGroupInfo()
        {
            Items = new ObservableCollection<BootOptimizerServicesItemInfo>();
            Expanded = true;
        }

        public bool HasItems
        {
            get { return Items.Any(); }
        }

        public void AddItem(BootOptimizerServicesItemInfo item)
        {
            Items.Add(item);
        }

        public BootOptimizerServicesItemInfo GetItem(int index)
        {
            // An index outside 0 to ItemCount - 1 throws ArgumentOutOfRangeException.
            return Items[index];
        }

        public int ItemCount
        {
            get { return Items.Count; }
        }

        public bool RemoveItem(BootOptimizerServicesItemInfo item)
        {
            return Items.Remove(item);
        }

        public BootOptimizerServicesItemInfo FindItem(int id)
        {
            // Returns null if no item has this id, and the first match if several do.
            return Items.FirstOrDefault(item => item.Id == id);
        }

        /// <summary>
        /// Sets the badge on the group and on each item now in the list; items added later keep
        /// their own value.
        /// </summary>
        public void UpdateShowProBadge(bool newValue)
        {
            ShowProBadge = newValue;
            foreach (var item in Items)
            {
                item.ShowProBadge = newValue;
            }
        }

        public string ProBadgeText
        {
            get { return Resources.Text.Localization.ProBadgeText; }
        }

        public double BlurRadius
        {
            // The radius is 10 while the badge shows and 0 otherwise.
            get { return ShowProBadge ? 10 : 0; }
        }
    }
}
