/*
 * Holds one item's display data for binding; only IsChecked raises PropertyChanged, and Clone
 * returns a shallow MemberwiseClone copy.
 */
using System.ComponentModel;

namespace Dalrotia.PrivacyPal.UI.ViewModels
{
    public class ItemInfo : INotifyPropertyChanged
    {
        private bool _isChecked;
        public int Id { get; set; }
        public bool IsSelected { get; set; }
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                // Notifies on every set, even if the value stays the same.
                _isChecked = value;
                Update("IsChecked");
            }
        }
        public string ItemName { get; set; }
        public string Location { get; set; }
        public long Size { get; set; }

        public bool Default { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void Update(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Because the event's delegate field is copied too, the clone keeps the original's
        /// PropertyChanged subscribers.
        /// </summary>
        public ItemInfo Clone()
        {
            return (ItemInfo)this.MemberwiseClone();
        }
    }
}
