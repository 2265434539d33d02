/*
 * Holds the display data for one selectable entry, such as its caption, text, icon, index and
 * power mode, and notifies bound listeners through PropertyChanged when its selection or pro-badge
 * flag is set.
 */
using System.ComponentModel;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.UI.Common;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    public class SelectableItemInfo : INotifyPropertyChanged
    {
        private bool _isSelected;
        private bool _showProBadge;
        public string Caption { get; set; }
        public string Text { get; set; }
        public int Index { get; set; }
        public ShowUpgradeNowMessageOrigin ProBadgeOrigin { get; set; }

        public bool ShowProBadge
        {
            get { return _showProBadge; }
            // Raises ShowProBadge on every assignment, even when the value does not change.
            set
            {
                _showProBadge = value;
                Update("ShowProBadge");
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            // Like ShowProBadge, this notifies on every set, so listeners may run again for the
            // same value.
            set
            {
                _isSelected = value;
                Update("IsSelected");
            }
        }

        public char Icon { get; set; }
        public PowerMode PowerMode { get; set; }

        public SelectableItemInfo()
        {
            // Starts the badge origin at Unknown until a caller assigns one.
            ProBadgeOrigin = ShowUpgradeNowMessageOrigin.Unknown;
        }

        public void Update(string propertyName)
        {
            // Copying the delegate to a local first means that if the last handler is removed
            // after the null check, no null reference is invoked.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
