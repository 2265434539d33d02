/*
 * Column header model that raises PropertyChanged when its sort flag or direction is assigned, so
 * bound views can show the sort state; Text and PropertyName raise nothing on change.
 */
using System.ComponentModel;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class SortableHeader : INotifyPropertyChanged
    {
        private bool _isSorted;
        private bool _ascending;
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

        public bool IsSorted
        {
            get
            {
                return _isSorted;
            }
            set
            {
                // Notifies on every assignment, even when the value is the same.
                _isSorted = value;
                Update("IsSorted");
            }
        }

        public bool Ascending
        {
            get
            {
                return _ascending;
            }
            set
            {
                _ascending = value;
                Update("Ascending");
            }
        }

        public string Text { get; set; }

        public string PropertyName { get; set; }
    }
}
