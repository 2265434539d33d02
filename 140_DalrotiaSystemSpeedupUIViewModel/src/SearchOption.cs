/*
 * Models one selectable search option, tied to a SearchOptions value, whose checked and enabled
 * state notify bindings when set.
 */
using System.ComponentModel;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class SearchOption : INotifyPropertyChanged
    {
        /// <summary>
        /// Both flags start true; setters raise PropertyChanged on every assignment, even when the
        /// value is unchanged.
        /// </summary>
        bool _isChecked = true;
        public string Text { get; set; }

        public string ToolTip { get; set; }

        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                _isChecked = value;
                Update(nameof(IsChecked));
            }
        }

        public SearchOptions Type { get; set; }

        public bool _isEnabled = true;
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                _isEnabled = value;
                Update(nameof(IsEnabled));
            }
        }

        /// <summary>
        /// Public, so callers can raise a notification for any property, such as Text, whose setter
        /// does not notify.
        /// </summary>
        public void Update(string prop)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
