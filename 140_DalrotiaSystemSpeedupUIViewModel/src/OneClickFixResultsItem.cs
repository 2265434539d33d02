/*
 * Binding item for one category on the one-click fix results screen. It exposes a badge, an image,
 * a tooltip and a progress line sized by the ratio of selected items to total items. Setting
 * `SelectedItems` drives the rest: it raises its own change notifications, then updates
 * `NothingSelected` and the tooltip text.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Dalrotia.SystemSpeedup.UI.Resources.Text;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class OneClickFixResultsItem : INotifyPropertyChanged
    {
        private string _badgeText;
        public string BadgeText
        {
            get { return _badgeText; }
            set
            {
                _badgeText = value;
                OnPropertyChanged("BadgeText");
            }
        }

        public object Image { get; set; }

        public string ImageText { get; set; }

        public Thickness PaddingImageText { get; set; }

        public Thickness PaddingBadge { get; set; }

        public Thickness PaddingTooltip { get; set; }

        private long _selectedItems;
        private bool _nothingSelected;
        private string _toolTip;

        public string ToolTip
        {
            get { return _toolTip; }
            set
            {
                _toolTip = value;
                OnPropertyChanged("ToolTip");
            }
        }

        /// <summary>
        /// Raises no notification and is read by the `SelectedItems` setter, so it should be set
        /// before `SelectedItems`.
        /// </summary>
        public long TotalItems { get; set; }

        public long SelectedItems
        {
            get { return _selectedItems; }
            set
            {
                _selectedItems = value;
                OnPropertyChanged("SelectedItems");
                OnPropertyChanged("SelectedPathData");
                // True only when nothing is selected out of a nonzero total; a category with no
                // items never counts as empty.
                NothingSelected = value == 0 && TotalItems != 0;
                ToolTip = string.Format(Localization.OneClickFixSelectedItmems, value, TotalItems);
            }
        }

        public bool NothingSelected
        {
            get { return _nothingSelected; }
            set
            {
                _nothingSelected = value;
                OnPropertyChanged("NothingSelected");
            }
        }

        public Geometry SelectedPathData
        {
            get
            {
                int pathLen = 71;
                // The line length is the selected fraction of 71 units. For 30 of 60 items it is
                // 35.5. With no items at all the line is drawn full length, which also avoids
                // dividing by zero.
                return new LineGeometry(new Point(0, 0), new Point(TotalItems == 0 ? 71 : SelectedItems / (double)TotalItems * pathLen, 0));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copies the handler to a local before the null check, so a handler removed in between
            // is not invoked on null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
