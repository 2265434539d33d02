/*
 * Holds the display data for one score tile and tells bound views when it changes. Only Score and
 * Calculating raise PropertyChanged on change; setting the other properties does not announce
 * itself.
 */
using System.ComponentModel;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    internal partial class ScoreControlInfo : INotifyPropertyChanged
    {
        public string AutomationID { get; set; }
        public string Image { get; set; }
        public string Name { get; set; }

        private string _score;
        public string Score
        {
            get => _score;
            set
            {
                // Strings compare by value here, so assigning equal text raises no event.
                if (_score == value)
                    return;

                _score = value;
                Update("Score");
            }
        }

        public string ScoreSubtitle { get; set; }
        public int Column { get; set; }

        private bool _calculating = false;
        public bool Calculating
        {
            get => _calculating;
            set
            {
                // Repeated assignment of the same flag stays silent, and the flag starts false.
                if (value != _calculating)
                {
                    _calculating = value;
                    Update("Calculating");
                }
            }
        }

        public string ScoreCalculatingTitle { get; set; }

        public IUnityContainer Container { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Public, so callers can also announce properties that have no notifying setter; it does
        /// nothing when no handler is attached.
        /// </summary>
        public void Update(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
