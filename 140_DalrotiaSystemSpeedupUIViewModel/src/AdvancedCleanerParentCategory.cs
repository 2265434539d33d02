/*
 * Combines a list of child cleaner categories into one parent entry. Its sizes, counts and checked
 * state are worked out from the children each time they are read, not stored. The parent listens
 * for PropertyChanged on every child and re-subscribes whenever the collection changes or is
 * replaced. Setting the parent's check state pushes it down to each child, and a registry value
 * decides whether the children show their sizes.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.UI.Common;
using System.Collections.Specialized;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class AdvancedCleanerParentCategory : AdvancedCleanerCategory
    {
        private ObservableCollection<AdvancedCleanerCategory> _items = new ObservableCollection<AdvancedCleanerCategory>();
        public ObservableCollection<AdvancedCleanerCategory> Items
        {
            get { return _items; }
            // Handlers are removed from the old collection and its items first, so a replaced
            // collection no longer drives this parent. The call with null arguments then
            // subscribes the items already in the new collection, because no CollectionChanged
            // event reports them.
            set
            {
                if (_items != null)
                {
                    _items.CollectionChanged -= Items_CollectionChanged;
                    foreach (var item in _items)
                    {
                        item.PropertyChanged -= Item_PropertyChanged;
                    }
                }
                _items = value;
                _items.CollectionChanged += Items_CollectionChanged;
                Items_CollectionChanged(this, null);
            }
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Unsubscribes removed items and subscribes every current item exactly once.
            if (e != null && e.OldItems != null)
            {
                foreach (AdvancedCleanerCategory item in e.OldItems)
                {
                    item.PropertyChanged -= Item_PropertyChanged;
                }
            }
            foreach (var item in _items)
            {
                // Removing the handler before adding it keeps it from being attached twice to
                // items that an earlier collection change already subscribed.
                item.PropertyChanged -= Item_PropertyChanged;
                item.PropertyChanged += Item_PropertyChanged;
            }
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsChecked changes reach the parent's IsChecked and AllSelected. SelectedSize,
            // ItemsSelected and any other name do nothing here, but every child change still
            // refreshes the three selection text properties below.
            switch (e.PropertyName)
            {
                case "IsChecked":
                    Update("IsChecked");
                    Update("AllSelected");
                    break;
                case "SelectedSize": 
                case "ItemsSelected": 
                default: break;
            }
            Update("SelectionInfoParentText");
            Update("SelectionInfoChildText");
            Update("SelectionInfoChildTextHint");
        }

        public override long Size
        {
            get
            {
                return Items.Aggregate<AdvancedCleanerCategory, long>(0, (current, i) => current + i.Size);
            }
        }

        public override long SelectedSize
        {
            get
            {
                // Only children whose IsChecked is exactly true count, so an indeterminate (null)
                // child adds nothing. With a checked child of selected size 10 and a null child of
                // 20, the result is 10.
                return Items.Aggregate<AdvancedCleanerCategory, long>(0, (current, i) => current + (i.IsChecked == true ? i.SelectedSize : 0));
            }
        }

        public override bool AllSelected
        {
            get
            {
                // Every child must be checked and every counted item selected. A checked child
                // that reports fewer selected items than it holds keeps this false.
                return Items.All(i => i.IsChecked == true) && ItemsCount == ItemsSelected;
            }
        }

        public override long ItemsCount
        {
            get
            {
                return Items.Sum(i => i.ItemsCount);
            }
        }

        public override long ItemsSelected
        {
            get
            {
                return Items.Aggregate<AdvancedCleanerCategory, long>(0, (current, i) => current + (i.IsChecked == true ? i.ItemsSelected : 0));
            }
        }

        public override bool? IsChecked
        {
            get
            {
                // An empty collection gives a count of 0, which equals Count, so it reads as
                // checked. Some but not all checked gives null, and none checked gives false.
                var allChecked = _items.Count(i => i.IsChecked == true);

                if (allChecked == _items.Count)
                    return true;

                return (allChecked > 0 ? (bool?)null : false);
            }
            set
            {
                // An indeterminate value cannot be pushed down to children, so it is treated as
                // checking everything.
                if (!value.HasValue)
                    value = true;

                foreach (var item in _items)
                {
                    // The count is lowered in finally, so an exception from a child's setter does
                    // not leave it raised.
                    item.NotifyUpdateCount++;
                    try
                    {
                        item.IsChecked = value;
                    }
                    finally
                    {
                        item.NotifyUpdateCount--;
                    }
                }

                Update("IsChecked");
                NotifyIsCheckedChanged();
            }
        }

        public void UpdateSelected()
        {
            Update("ItemsSelected");
            Update("SelectedSize");
            Update("AllSelected");
        }

        public void UpdateShowSubcategoriesSize()
        {
            if (Items == null)
                return;

            // The Scanner registry value defaults to 1 when absent. Sizes are shown only if it is
            // 1 and every child has a size, and that one flag is then applied to all children.
            var showSizes = RegistryHelper.ReadInteger(System.IO.Path.Combine(GlobalDefinitions.RegKey, "Scanner"), "ShowSubcategoriesSize", 1) == 1 && Items.All(i => i.HasSize);

            foreach (var item in Items)
            {
                item.ShowSubcategoriesSize = showSizes;
            }
        }
    }
}
