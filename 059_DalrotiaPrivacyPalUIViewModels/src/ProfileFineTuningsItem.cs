/*
 * Holds one privacy rule's display row (caption, tooltip, safe flag, rule id and category) for
 * binding, and reports each set of Selected through two events.
 */
namespace Dalrotia.PrivacyPal.UI.ViewModels
{
    using System.ComponentModel;
    using Dalrotia.PrivacyPal.Core.Contracts;

    public class ProfileFineTuningsItem : INotifyPropertyChanged
    {
        private bool _selected;

        public bool Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                _selected = value;
                // The setter fires ItemChanged and then PropertyChanged on every assignment, even
                // when the value is unchanged.
                if (ItemChanged != null)
                    ItemChanged(this);
                Update("Selected");
            }
        }

        public string Caption { get; set; }
        public string ToolTip { get; set; }
        public bool IsSafe { get; set; }
        public int RuleId { get; set; }
        public PrivacyProfileCategory RuleCategory { get; set; }

        /// <summary>
        /// property changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public event ProfileFineTuningsItemChangedEventHandler ItemChanged;
        /// <summary>
        /// Caption, ToolTip and the other auto-properties never call this, so callers must invoke
        /// it themselves to announce their changes.
        /// </summary>
        public void Update(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
