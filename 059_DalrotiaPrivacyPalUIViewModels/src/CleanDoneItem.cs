/*
 * Bindable item with a tooltip, an icon character and a checked flag; setting these properties
 * raises no event, so callers must call Update with the property name afterwards to notify
 * listeners.
 */
using System.ComponentModel;

namespace Dalrotia.PrivacyPal.UI.ViewModels
{
    public class CleanDoneItem: INotifyPropertyChanged
    {
        public string ToolTip
        {
            get;
            set;
        }

        public char Icon
        {
            get;
            set;
        }

        public bool Checked
        {
            get;
            set;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is subscribed, and the name passed is not checked against
        /// this class's properties.
        /// </summary>
        public void Update(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
