/*
 * A bindable list entry with a caption, a selection flag and an option id, which raises two events
 * whenever its selection flips.
 */
using System.Windows.Input;
using System.ComponentModel;

namespace Dalrotia.PrivacyPal.UI.ViewModels
{
    public class ProfileQuestionaireListItem : INotifyPropertyChanged
    {

        private bool _selected;

        public string Caption { get; set; }

        public bool Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                // Assigning the current value returns early, so setting true on an already
                // selected item raises no event.
                if (_selected == value)
                {
                    return;
                }

                _selected = value;
                // The field is updated first, then ItemChanged runs, then the "Selected" property
                // notification.
                if (ItemChanged != null)
                {
                    ItemChanged(this);
                }
                Update("Selected");
            }
        }

        public bool EditVisible
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public ICommand EditCommand { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public string RuleCommonOptionId { get; set; }

        /// <summary>
        /// Raises PropertyChanged for whatever name is passed, and does nothing when no handler is
        /// attached.
        /// </summary>
        public void Update(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event ProfileQuestionaireListItemChangedEventHandler ItemChanged;
    }
}
