/*
 * Describes one toolbar button: its position, glyph, tooltip and the key of the view it opens,
 * plus a selection flag. Only IsSelected raises PropertyChanged, so later changes to the other
 * properties are not seen by bindings.
 */
using Microsoft.Practices.Unity;
using System.ComponentModel;

namespace Dalrotia.GameBooster.UI.ViewModels
{
    class MainWindowToolbarInfo : INotifyPropertyChanged
    {
        public int PanelIndex { get; set; }
        public object Name { get; set; }
        public object Content { get; set; }
        public object ToolTip { get; set; }
        public object ViewKey { get; set; }

        private bool m_isSelected;
        public bool IsSelected
        {
            get { return m_isSelected; }
            set
            {
                // Assigning the current value raises nothing, so listeners only see real
                // transitions.
                if (value != m_isSelected)
                {
                    m_isSelected = value;
                    update("IsSelected");
                }
            }
        }

        public IUnityContainer Container { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        private void update(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
