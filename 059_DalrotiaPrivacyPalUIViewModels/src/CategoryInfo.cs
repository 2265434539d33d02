/*
 * Holds one category's display data for binding; only IsChecked and CheckedCount raise
 * PropertyChanged when set, so a bound view misses changes to the other properties until it
 * rereads them.
 */
using System.ComponentModel;

namespace Dalrotia.PrivacyPal.UI.ViewModels
{
    public class CategoryInfo : INotifyPropertyChanged
    {
        private bool _isChecked;
        private long _checkedCount;

        public string Category { get; set; }

        public bool IsSelected { get; set; }

        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                // Notifies on every set, even when the value is unchanged.
                _isChecked = value;
                Update("IsChecked");
            }
        }
        public string Title { get; set; }

        public long Size { get; set; }

        public long CheckedCount
        {
            get
            {
                return _checkedCount;
            }
            set
            {
                _checkedCount = value;
                Update("CheckedCount");
            }
        }
        public long TotalCount { get; set; }
        public bool Default { get; set; }
        
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void Update(string propertyName)
        {
            // With no subscribers the delegate is null and nothing is raised.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, including the PropertyChanged delegate field, so
        /// the clone notifies the original's subscribers.
        /// </summary>
        public CategoryInfo Clone()
        {
            return (CategoryInfo)this.MemberwiseClone();
        }
    }
}
