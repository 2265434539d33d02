/*
 * Holds one piece of popup text with its display settings for binding. Only Text raises
 * PropertyChanged, so changes to the font, color, margin or line height after binding are not
 * reported to the view.
 */
using System.ComponentModel;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    /// <summary>
    /// Text with display atributes
    /// </summary>
    public class PopupTextItem : INotifyPropertyChanged
    {
        private string _text;
        public string AutomationId { get; set; }
        public object FontSize { get; set; }
        public object FontFamily { get; set; }
        public object Foreground { get; set; }
        public object Margin { get; set; }
        public double LineHeight { get; set; }

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                OnPropertyChanged("Text");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Skips raising the event when no handler is subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

        }
    }
}
