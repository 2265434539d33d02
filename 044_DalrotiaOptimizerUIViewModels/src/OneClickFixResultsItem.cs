/*
 * Holds the display state of one result entry and raises PropertyChanged so bound WPF views
 * refresh. Setting SelectedItems drives the rest: it notifies SelectedItems and SelectedPathData,
 * recomputes NothingSelected and rebuilds ToolTip from a localized format. TotalItems raises
 * nothing, so set it before SelectedItems or the derived values use a stale total.
 */
#region

using System.Windows;
using Localization = Dalrotia.Optimizer.UI.Resources.Text.Localization;
using System.Windows.Media;
using System.ComponentModel;
using Dalrotia.Optimizer.UI.Resources.Text;

#endregion

namespace Dalrotia.Optimizer.UI.ViewModels
{
    public class OneClickFixResultsItem : INotifyPropertyChanged
    {
        #region Field

        private string _badgeText;
        private string _toolTip;
        private long _selectedItems;
        private bool _nothingSelected;

        #endregion

        #region Property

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
        /// Changing this alone refreshes neither ToolTip, NothingSelected nor the bar until
        /// SelectedItems is set again.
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
                // True only when none of a nonzero total is selected; with TotalItems at 0 it
                // stays false.
                NothingSelected = (value == 0 && TotalItems != 0);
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

        /// <summary>
        /// Rebuilt on each read, and re-read by bindings only because the SelectedItems setter
        /// raises its name.
        /// </summary>
        public Geometry SelectedPathData
        {
            get
            {
            	int length = 71;

                // The line runs in proportion to the selection, e.g. 30 of 60 gives 35.5; a zero
                // total draws the full 71 and avoids dividing by zero.
                var pathData = new LineGeometry(
                    new Point(0, 0),
                    new Point(TotalItems == 0 ? length : (double)SelectedItems / (double)TotalItems * length, 0));
                return pathData;
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying to a local keeps a handler removed after the null check from being invoked
            // as null.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
