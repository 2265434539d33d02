/*
 * Holds the display and selection state of one cleaner category for data binding: a tri-state
 * check, total and selected size, total and selected item counts, and text fields. Setters store
 * the value and raise PropertyChanged through Update, also for the derived SelectionInfoParentText
 * and SelectionInfoChildText, which are computed afresh on each read from IsChecked, AllSelected,
 * HasSize and the counters. A separate IsCheckedChanged event fires when IsChecked really changes
 * and NotifyUpdateCount is zero. With ShowProBadge set, IsChecked is forced to false and an
 * attempted change sends an upgrade message instead.
 */
using System.ComponentModel;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Resources.Text;
using Dalrotia.Optimizer.UI.Styles.Standard;
using System;
using System.Globalization;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    /// <summary>
    /// Receives the category whose IsChecked value changed, so one handler can serve many
    /// categories.
    /// </summary>
    public delegate void AdvancedCleanerCategoryPropertyChangedEventHandler(AdvancedCleanerCategory category);

    public class AdvancedCleanerCategory : INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by all instances and used only through ToFileSize.
        /// </summary>
        protected static readonly FileSizeConverter FileSizeConverter = new FileSizeConverter();
        private bool? _isChecked;
        private long _size;
        private long _selectedSize;
        private long _itemsCount;
        private long _itemsSelected;

        /// <summary>
        /// Calls the converter with no target type or parameter and the current UI culture, and
        /// casts its result to a string.
        /// </summary>
        protected static string ToFileSize(long size)
        {
            return (string)FileSizeConverter.Convert(size, null, null, CultureInfo.CurrentUICulture);
        }

        public virtual bool? IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                // Compared before any assignment, so the upgrade message and IsCheckedChanged fire
                // only for a real change.
                bool changed = _isChecked != value;
                // In this branch the value is overwritten with false and no PropertyChanged is
                // raised, so bindings are not told of the reset.
                if (ShowProBadge)
                {
                    if (changed)
                    {
                        Messenger.Default.Send(new ShowUpgradeNowMessage { Origin = ShowUpgradeNowMessageOrigin.CleanerCleanAndIgnoreListSelection });
                    }
                    _isChecked = false;
                    return;
                }

                _isChecked = value;
                // Both selection texts depend on IsChecked, so their bindings must refresh too.
                this.Update("IsChecked");
                this.Update("SelectionInfoParentText");
                this.Update("SelectionInfoChildText");

                if (changed)
                    NotifyIsCheckedChanged();
            }
        }

        public string CategoryId { get; set; }
        public string SubcategoryId { get; set; }
        public char Icon { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// True if should be shown a warning text (Don't tick this checkbox)
        /// </summary>
        public bool ShowWarning { get; set; }

        /// <summary>
        /// Text to be shown if the warning should be visible
        /// </summary>
        public string WarningText { get; set; }

        /// <summary>
        /// True if information about file size should be displayed
        /// </summary>
        public bool HasSize { get; set; }

        public bool ShowProBadge { get; set; }

        public virtual long Size
        {
            get { return _size; }
            set
            {
                _size = value;
                Update("Size");
            }
        }

        public virtual long SelectedSize
        {
            get { return _selectedSize; }
            set
            {
                _selectedSize = value;
                Update("SelectedSize");
                Update("SelectionInfoParentText");
                Update("SelectionInfoChildText");
            }
        }

        public virtual bool AllSelected
        {
            // With no items, both counters are 0, so this is true.
            get { return (ItemsCount == ItemsSelected); }
        }

        public virtual long ItemsCount
        {
            get { return _itemsCount; }
            set
            {
                _itemsCount = value;
                Update("ItemsCount");
            }
        }

        public string SelectionInfoChildText
        {
            get
            {
                // A null (partial) IsChecked counts as checked here and below. For example, 4 of
                // 10 items selected with IsChecked null gives the selected-count text with 4 and
                // 10.
                if (AllSelected && (IsChecked == true || IsChecked == null))
                {
                    return String.Format(Localization.CleanerResultsItemCountFormat, ItemsCount);
                }

                if ((IsChecked == true || IsChecked == null))
                {
                    return String.Format(Localization.CleanerResultsSelectedItemsCount, ItemsSelected, ItemsCount);
                }

                // An unchecked category reports 0 selected, whatever ItemsSelected holds.
                return String.Format(Localization.CleanerResultsSelectedItemsCount, 0, ItemsCount);
            }
        }

        public string SelectionInfoParentText
        {
            get
            {
                // When HasSize is set, the text shows sizes instead of counts: only the total when
                // all are selected, selected size of total when some are, and zero of total when
                // unchecked.
                if (AllSelected && (IsChecked == true || IsChecked == null))
                {
                    if (!HasSize)
                    {
                        return String.Format(Localization.CleanerResultsItemCountFormat, ItemsCount);
                    }

                    return ToFileSize(Size);
                }

                if (IsChecked == true || IsChecked == null)
                {
                    if (!HasSize)
                    {
                        return String.Format(Localization.CleanerResultsSelectedItemsCount, ItemsSelected, ItemsCount);
                    }

                    return String.Format(Localization.CleanerResultSelectedItemsSize, ToFileSize(SelectedSize), ToFileSize(Size));
                }

                if (!HasSize)
                {
                    return String.Format(Localization.CleanerResultsSelectedItemsCount, 0, ItemsCount);
                }

                // ToFileSize(0) makes the zero use the same size format as the total.
                return String.Format(Localization.CleanerResultSelectedItemsSize, ToFileSize(0), ToFileSize(Size));
            }
        }

        public virtual long ItemsSelected
        {
            get { return _itemsSelected; }
            set
            {
                _itemsSelected = value;
                Update("ItemsSelected");
                Update("SelectionInfoParentText");
                Update("SelectionInfoChildText");
                // AllSelected is derived from this value, so it needs its own notification.
                Update("AllSelected");
            }
        }

        #region Notify property changed
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        protected void Update(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        /// <summary>
        /// While this is nonzero, IsCheckedChanged is not raised, although PropertyChanged
        /// notifications still are.
        /// </summary>
        public int NotifyUpdateCount = 0;

        public event AdvancedCleanerCategoryPropertyChangedEventHandler IsCheckedChanged;
        /// <summary>
        /// Called by the IsChecked setter only after a real change, and never while ShowProBadge
        /// blocks the change.
        /// </summary>
        protected void NotifyIsCheckedChanged()
        {
            if (NotifyUpdateCount != 0)
                return;

            if (IsCheckedChanged != null)
                IsCheckedChanged(this);
        }
    }
}
