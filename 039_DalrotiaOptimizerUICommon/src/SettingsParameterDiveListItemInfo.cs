/*
 * A checkbox row for one drive letter, whose checked state is stored inside the settings object
 * passed to the constructor. That object's Value holds a semicolon-separated string of letters,
 * for example "C;D". Reading Checked looks for Letter in that string, and writing Checked adds or
 * removes Letter and joins the list back. Items built on the same info object therefore edit one
 * shared string. Update tells bound controls to read Checked again.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dalrotia.Optimizer.UI.Common
{
    using System.ComponentModel;


    public class SettingsParameterDiveListItemInfo : INotifyPropertyChanged
    {
        private readonly SettingsParameterDriveListInfo _info;
        public string Letter { get; set; }
        public string Name { get; set; }

        public SettingsParameterDiveListItemInfo(SettingsParameterDriveListInfo info)
        {
            _info = info;
        }

        /// <summary>
        /// With no info object or no Value, this reads as unchecked, and setting it is ignored.
        /// </summary>
        public bool Checked
        {
            get
            {
                if (_info == null || _info.Value == null)
                {
                    return false;
                }
                var letters = (string)_info.Value;
                // This is a case-insensitive substring search over the whole string, not a match
                // against the split entries.
                return letters.ToUpperInvariant().Contains(Letter.ToUpperInvariant());
            }
            set
            {
                if (_info == null || _info.Value == null)
                {
                    return;
                }
                // Example: Value "c;d" with Letter "E" set to true splits to [C, D] and is stored
                // as "C;D;E". Entries are stored upper-cased.
                var letters = ((string) _info.Value).ToUpperInvariant().Split(';').ToList();
                if (value && !letters.Contains(Letter.ToUpperInvariant()))
                {
                    letters.Add(Letter.ToUpperInvariant());
                }
                if (!value && letters.Contains(Letter.ToUpperInvariant()))
                {
                    letters.Remove(Letter.ToUpperInvariant());
                }
                _info.Value = string.Join(";", letters);
            }
        }

        public string Caption
        {
            // For Name "Local Disk" and Letter "c:\", this gives "Local Disk (C:)", because any
            // trailing separator is trimmed.
            get { return string.Format("{0} ({1})", Name, Letter.ToUpperInvariant().TrimEnd(Path.DirectorySeparatorChar)); }
        }


        /// <summary>
        /// Returns the first character of Letter, or "?" when Letter is null or blank.
        /// </summary>
        public string ShortLetter
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Letter))
                {
                    return Letter.Substring(0, 1);
                }
                return "?";
            }
        }

        public void Update()
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("Checked"));
            }
        }
        
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
