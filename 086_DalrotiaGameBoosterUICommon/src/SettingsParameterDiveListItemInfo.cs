/*
 * Represents one drive in a drive-list setting. The owner's Value is a ';'-separated, upper-case
 * list of drive letters, and Checked both tests and edits that list, so all items share the owner
 * as their state. Update tells bindings to re-read Checked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace Dalrotia.GameBooster.UI.Common
{
    public class SettingsParameterDiveListItemInfo : INotifyPropertyChanged
    {
        private readonly SettingsParameterDriveListInfo _info;
        public string Letter { get; set; }
        public string Name { get; set; }

        public SettingsParameterDiveListItemInfo(SettingsParameterDriveListInfo info)
        {
            _info = info;
        }

        public bool Checked
        {
            get
            {
                // This is a substring test on the whole list, not a test on its split entries.
                var directories = ((string)_info.Value).ToUpperInvariant();
                return directories.Contains(Letter.ToUpperInvariant());
            }
            set
            {
                // Splitting an empty Value yields one empty entry, so checking "C:\" from nothing
                // stores ";C:\". Entries are normalised to upper case on each write.
                var directories = ((string)_info.Value).ToUpperInvariant().Split(new[] { ';' }).ToList();
                if (value && !directories.Contains(Letter.ToUpperInvariant()))
                {
                    directories.Add(Letter.ToUpperInvariant());
                }
                if (!value && directories.Contains(Letter.ToUpperInvariant()))
                {
                    directories.Remove(Letter.ToUpperInvariant());
                }

                _info.Value = string.Join(";", directories);
            }
        }

        public string Caption
        {
            get
            {
                // For example, Name "System" with Letter "c:\" gives "System (C:)".
                return String.Format("{0} ({1})", Name, Letter.ToUpperInvariant().TrimEnd(Path.DirectorySeparatorChar));
            }
        }

        public string ShortLetter
        {
            get
            {
                // Returns the first character of Letter, or "?" when Letter is null or blank.
                return string.IsNullOrWhiteSpace(Letter) ? "?" : Letter.Substring(0, 1);
            }
        }

        public void Update()
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs("Checked"));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
