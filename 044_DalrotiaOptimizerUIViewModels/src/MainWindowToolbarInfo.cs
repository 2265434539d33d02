/*
 * Holds the data for one toolbar entry of the main window. Only IsSelected raises PropertyChanged;
 * the other properties change without notifying bindings.
 */
namespace Dalrotia.Optimizer.UI.ViewModels
{
    using Microsoft.Practices.Unity;
    using System.ComponentModel;

    public class MainWindowToolbarInfo : INotifyPropertyChanged
    {
        #region Fields

        private bool m_isSelected;

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given property name, and does nothing when no handler is
        /// attached.
        /// </summary>
        protected void update(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Public Properties

        public int PanelIndex { get; set; }

        public object Name { get; set; }

        public object Icon { get; set; }

        public object Content { get; set; }

        public object ViewKey { get; set; }

        public virtual bool IsSelected
        {
            get
            {
                return m_isSelected;
            }
            set
            {
                // Skipping equal values means that setting true on an entry already true raises no
                // second notification.
                if (value != m_isSelected)
                {
                    m_isSelected = value;
                    update("IsSelected");
                }
            }
        }

        public object Dock { get; set; }

        public IUnityContainer Container { get; set; }

        #endregion
    }
}
