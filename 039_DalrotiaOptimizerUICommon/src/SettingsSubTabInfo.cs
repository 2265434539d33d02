/*
 * Adds a selection value that raises property-change notifications, and a display string taken
 * from the header, to a settings tab entry.
 */
namespace Dalrotia.Optimizer.UI.Common
{
    using System.ComponentModel;

    public class SettingsSubTabInfo : SettingsTabinfo, INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Private vars

        /// <summary>
        /// Starts as boxed false, so Selected reads non-null until a caller assigns null.
        /// </summary>
        private object _selected = false;

        #endregion

        #region Properties

        public object Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                Update("Selected");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        public void Update(string propertyName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string ToString()
        {
            // Without a header, falls back to the base text.
            if (Header != null)
                return Header.ToString();

            return base.ToString();
        }

        #endregion
    }
}
