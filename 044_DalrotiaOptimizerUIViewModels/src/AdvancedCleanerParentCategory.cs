/*
 * Groups cleaner categories under one parent node, summing sizes and item counts from its children
 * and showing a three-state checked value. It hooks each child's PropertyChanged through the Items
 * setter and the collection's change events. Child changes are forwarded as Update calls with the
 * affected property names. Setting IsChecked pushes the value down to every child.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    public class AdvancedCleanerParentCategory : AdvancedCleanerCategory
    {
		private ObservableCollection<AdvancedCleanerCategory> _items = new ObservableCollection<AdvancedCleanerCategory>();
        public ObservableCollection<AdvancedCleanerCategory> Items
        {
            get
            {
                return _items;
            }
            set
            {
                // Detach from the old collection and its items so they stop calling into this
                // parent once replaced.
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
                // Null event args skip the old-item step and just subscribe every item of the new
                // collection.
                Items_CollectionChanged(this, null);
            }
        }

        private void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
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
                item.PropertyChanged -= Item_PropertyChanged;
                item.PropertyChanged += Item_PropertyChanged;
            }
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsChecked also refreshes the parent's IsChecked and AllSelected; every property
            // name, listed or not, reaches the two selection-text updates.
            switch (e.PropertyName)
            {
                case "SelectedSize":
                case "ItemsSelected":
                    break;
                case "IsChecked":
                    Update("IsChecked");
                    Update("AllSelected");
                    break;
            }

            Update("SelectionInfoParentText");
            Update("SelectionInfoChildText");
        }

        public override long Size { get { return Items.Aggregate(0L, (current, i) => current + i.Size); } }
        /// <summary>
        /// Children whose IsChecked is false or null add 0; e.g. sizes 10 and 5 with only the first
        /// checked (SelectedSize 10) give Size 15 and SelectedSize 10.
        /// </summary>
        public override long SelectedSize { get { return Items.Aggregate(0L, (current, i) => current + (i.IsChecked.GetValueOrDefault() == true ? i.SelectedSize : 0)); } }
        /// <summary>
        /// Needs every child checked and the summed selected count equal to the summed total count.
        /// </summary>
        public override bool AllSelected { get { return Items.All(i => i.IsChecked.GetValueOrDefault() == true) && ItemsCount == ItemsSelected; } }
        public override long ItemsCount { get { return Items.Sum(i => i.ItemsCount); } }
        public override long ItemsSelected { get { return Items.Aggregate(0L, (current, i) => current + (i.IsChecked.GetValueOrDefault() == true ? i.ItemsSelected : 0)); } }

        public override bool? IsChecked
        {
            get
            {
                // Children with null count as not checked; an empty collection gives 0 == 0 and so
                // returns true.
                int checkedCount = _items.Count(i => i.IsChecked == true);

                if (checkedCount == _items.Count)
                    return true;

                if (checkedCount == 0)
                    return false;

                return null;
            }

            set
            {
                // An indeterminate value checks all children.
                if (!value.HasValue)
                    value = true;

                //prevent each item from updating IsChecked check
                foreach (var item in _items)
                {
                    item.NotifyUpdateCount++;
                    try
                    {
                        item.IsChecked = value;
                    }
                    finally
                    {
                        // Decremented in finally so an exception in a child's setter does not
                        // leave its counter raised.
                        item.NotifyUpdateCount--;
                    }
                }

                // The parent updates once, after all children are set, rather than once per child.
                Update("IsChecked");
                NotifyIsCheckedChanged();
            }
        }

        /// <summary>
        /// Refreshes the three selection-dependent names together, as they are all derived from the
        /// children's selection.
        /// </summary>
        public void UpdateSelected()
        {
            Update("ItemsSelected");
            Update("SelectedSize");
            Update("AllSelected");
        }
    }
}
