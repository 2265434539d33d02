using System.ComponentModel;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    /// <summary>
    /// Represents the base class for a detailed results list view item.
    /// </summary>
    public abstract class DetailedResultsListItem : INotifyPropertyChanged
    {
        private bool _isChecked;

        /// <summary>
        /// If there is a filter attached to the view, it executes on this string.
        /// </summary>
        public abstract string StringForFilter { get; }

        /// <summary>
        /// Triggered when one of the properties of the detailed result list item change.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Triggers an event on the UI.
        /// </summary>
        /// <param name="propertyName">The name of the property changed.</param>
        protected void Update(string propertyName)
        {
            // Without subscribers the event is null, so nothing is raised.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public bool IsChecked
        {
            get
            {
                return this._isChecked;
            }

            set
            {
                this._isChecked = value;
                // Raised on every assignment, even when the value is unchanged. The string must
                // match the property name exactly, or bindings on IsChecked will not refresh.
                this.Update("IsChecked");
            }
        }

        /// <summary>
        /// Unlike IsChecked, setting Id raises no change notification.
        /// </summary>
        public long Id { get; set; }
    }
}
