using System.ComponentModel;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    /// <summary>
    /// Represents a header that can be sorted in different ways.
    /// </summary>
    public class SortableHeader : INotifyPropertyChanged
    {
        private bool _isSorted;

        /// <summary>
        /// Only the two sort flags raise change notifications. Text and PropertyName are plain
        /// auto-properties, so later changes to them do not reach the interface.
        /// </summary>
        private bool _ascending;

        /// <summary>
        /// Triggered when the property of the header change.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Triggers an event on the UI.
        /// </summary>
        /// <param name="propertyName">The name of the property updated.</param>
        protected void Update(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this header is sorted.
        /// </summary>
        public bool IsSorted
        {
            get
            {
                return this._isSorted;
            }

            set
            {
                this._isSorted = value;
                this.Update("IsSorted");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the data should be sorted in ascending order.
        /// </summary>
        public bool Ascending
        {
            get
            {
                return this._ascending;
            }

            set
            {
                this._ascending = value;
                // Notifies on every assignment, including an unchanged value. IsSorted and
                // Ascending notify separately, so a change of direction and a change of sorted
                // column reach listeners as distinct events.
                this.Update("Ascending");
            }
        }

        /// <summary>
        /// Sets or gets the text to be shown.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// The property to sort by.
        /// </summary>
        public string PropertyName { get; set; }
    }
}
