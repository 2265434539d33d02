/*
 * Represents one selectable entry with a caption, text, index, icon character and power mode. Only
 * IsSelected and ShowProBadge notify bound views, and they do so on every set, even when the value
 * is unchanged. After changing any other property, callers must call Update with its name to
 * refresh a view.
 */
using System;
using System.Windows;
using System.ComponentModel;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class SelectableItemInfo : INotifyPropertyChanged
    {
        private bool _isSelected;
        private bool _showProBadge;

        public SelectableItemInfo()
        {
            // Without this line, an item created without setting ProBadgeOrigin would still have
            // the defined Default origin.
            this.ProBadgeOrigin = ShowUpgradeNowMessageOrigin.Default;
        }

        public string Caption { get; set; }
        public string Text { get; set; }
        public int Index { get; set; }
        public ShowUpgradeNowMessageOrigin ProBadgeOrigin { get; set; }

        public bool ShowProBadge 
        { 
            get 
            {
                return _showProBadge;
            }
            set 
            {
                _showProBadge = value;
                Update("ShowProBadge");
            }
        }
         

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                Update("IsSelected");
            }
        }
        public char Icon { get; set; }
        public PowerMode PowerMode { get; set; }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Update is public so that callers can signal changes to the auto-properties; with no
        /// subscribers, it does nothing.
        /// </summary>
        public void Update(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
