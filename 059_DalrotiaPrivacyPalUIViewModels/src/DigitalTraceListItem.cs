/*
 * Models one selectable row of digital traces tied to a scanner, with counts of all traces and
 * selected traces. Setting Selected, AllTraces or SelectedTraces fires the ItemChanged event with
 * the item itself. PropertyChanged fires only when a caller invokes Update with a property name.
 */
using System;
using System.Windows.Input;
using Dalrotia.PrivacyPal.Core.Contracts;

using System.ComponentModel;
using Dalrotia.PrivacyPal.UI.Resources.Text;

namespace Dalrotia.PrivacyPal.UI.ViewModels
{
    public class DigitalTraceListItem : INotifyPropertyChanged
    {
        private bool _selected;
        private long _allTraces;
        private long _selectedTraces;

        public bool Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                _selected = value;
                if (ItemChanged != null)
                {
                    ItemChanged(this);
                }
            }
        }

        public bool SelectedDefault { get; set; }

        public string Caption { get; set; }

        public bool EditVisible { get; set; }
        public ICommand EditCommand { get; set; }
        public bool ShowToolTip { get; set; }
        /// <summary>
        /// Built from the stored selected count even while the item is unselected; the
        /// two-character sequence backslash-n in the localized format becomes a real line break,
        /// and the setter discards any value.
        /// </summary>
        public string ToolTip { get {
                return string.Format(Localization.SelectDigitalTracesDefaultToolTip, _selectedTraces).Replace("\\n", Environment.NewLine);
                        }
            set { } }


        public MasterScannerScanner Scanner { get; set; }

        public long AllTraces {
            get { return _allTraces; }
            set {
                _allTraces = value;
                if (ItemChanged != null)
                {
                    ItemChanged(this);
                }
            }
        }
        public long SelectedTraces {
            get {
                // An unselected item reports zero while its stored count is kept, so a sum over
                // items counts only selected rows: 40 stored traces read as 0 until Selected is
                // set to true.
                if (!_selected)
                {
                    return 0;
                }
                return _selectedTraces;
            }
            set {
                _selectedTraces = value;
                if (ItemChanged != null)
                {
                    ItemChanged(this);
                }
            }
        }

        public void Update(string propertyName)
        {
            if (null != this.PropertyChanged)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event DigitalTraceListItemChangedEventHandler ItemChanged;
    }
}
