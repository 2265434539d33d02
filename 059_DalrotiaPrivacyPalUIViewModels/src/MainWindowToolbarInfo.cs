/*
 * Holds the display data for one main-window toolbar entry and raises PropertyChanged only when
 * its selection flag changes; the other properties are plain auto-properties that notify no
 * listeners.
 */
using System.ComponentModel;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.UI.ViewModels
{
    internal class MainWindowToolbarInfo : INotifyPropertyChanged
    {
        private bool m_isSelected;

        #region Public properties

        public int PanelIndex { get; set; }
        public object Name { get; set; }
        public object Content { get; set; }
        public object ToolTip { get; set; }
        public object ViewKey { get; set; }

        public bool IsSelected
        {
            get
            {
                return m_isSelected;
            }
            set
            {
                // Assigning the current value again raises no event, so repeated selection of the
                // same entry stays silent.
                if (value != m_isSelected)
                {
                    m_isSelected = value;
                    // The name is a literal string, so renaming IsSelected requires updating it
                    // here.
                    update("IsSelected");
                }
            }
        }

        public IUnityContainer Container { get; set; }

        #endregion

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        private void update(string propertyName)
        {
            // With no subscribers attached, raising a change does nothing.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
