/*
 * Holds one titled, collapsible group of boot-optimizer service items for display. The group
 * starts expanded, with an empty observable list that the view can follow as items are added or
 * removed. It wraps list access (add, read by index, remove, find by id) and can push a badge flag
 * down to every item it currently holds. Items added after that push keep whatever flag they
 * already had.
 */
namespace Dalrotia.Optimizer.UI.ViewModels
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using Dalrotia.Optimizer.UI.Resources.Text;

    public class BootOptimizerServicesGroupInfo
    {
        public int Id { get; set; }

        public string Title { get; set; }

        public bool ShowProBadge { get; set; }

        /// <summary>
        /// The setter is private, so the list is always the instance created in the constructor;
        /// bindings to it stay valid and only its contents change.
        /// </summary>
        public ObservableCollection<BootOptimizerServicesItemInfo> Items { get; private set; }

        public bool Expanded { get; set; }

        public BootOptimizerServicesGroupInfo()
        {
            this.Items = new ObservableCollection<BootOptimizerServicesItemInfo>();
            this.Expanded = true;
        }

        public bool HasItems
        {
            get
            {
                return this.Items.Any();
            }
        }

        public void AddItem(BootOptimizerServicesItemInfo item)
        {
            this.Items.Add(item);
        }

        public BootOptimizerServicesItemInfo GetItem(int index)
        {
            return this.Items[index];
        }

        public int ItemCount
        {
            get
            {
                return this.Items.Count;
            }
        }

        public bool RemoveItem(BootOptimizerServicesItemInfo item)
        {
            return this.Items.Remove(item);
        }

        public BootOptimizerServicesItemInfo FindItem(int id)
        {
            // Returns the first item with a matching Id, or null when none matches; any later item
            // with the same Id is never reached.
            return this.Items.FirstOrDefault(item => item.Id == id);
        }

        public void UpdateShowProBadge(bool newValue)
        {
            foreach (var item in this.Items)
            {
                item.ShowProBadge = newValue;
            }
        }

        public string ProBadgeText
        {
            get
            {
                return Localization.ProBadgeText;
            }
        }

        public double BlurRadius
        {
            get
            {
                // The blur is 10 while the group shows its badge and 0 otherwise; it reads only
                // the group's own ShowProBadge, not the items' flags.
                return this.ShowProBadge ? 10 : 0;
            }
        }
    }
}
