/*
 * Holds display state for one cleanable item: an icon, a tooltip and a plain selection flag, plus
 * checked and in-progress flags that raise PropertyChanged on every assignment so bound UI
 * refreshes.
 */
namespace Dalrotia.PrivacyPal.UI.ViewModels
{
    using System.ComponentModel;

    public class CleanItemInfo : INotifyPropertyChanged
    {
        private bool _isChecked;
        private bool _inProgress;

        public string Icon { get; set; }

        public string ToolTip { get; set; }

        /// <summary>
        /// Unlike IsChecked and InProgress, changes here raise no PropertyChanged, so a bound view
        /// does not see them.
        /// </summary>
        public bool IsSelected { get; set; }

        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }

            set
            {
                _isChecked = value;
                // Raised even when the value is unchanged.
                this.OnPropertyChanged("IsChecked");
            }
        }

        public bool InProgress
        {
            get
            {
                return _inProgress;
            }

            set
            {
                _inProgress = value;
                this.OnPropertyChanged("InProgress");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
