/*
 * Models one drive in a drive list setting, with the selection state kept in the owning
 * SettingsParameterDriveListInfo's Value string rather than in this item. Checked reads and
 * rewrites that semicolon-separated string, and Update raises the change notification for Checked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Common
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
                if (_info == null || _info.Value == null)
                {
                    return false;
                }
                // This is a case-insensitive substring test on the whole string, not a match on
                // one entry.
                return ((string)_info.Value).ToUpperInvariant().Contains(Letter.ToUpperInvariant());
            }
            set
            {
                if (_info == null || _info.Value == null)
                {
                    return;
                }
                // The string is upper-cased and split on ';'. Checking appends the letter,
                // unchecking removes its first matching entry, and the joined result is written
                // back through _info.Value, so "C:\" plus checking "d:\" gives "C:\;D:\".
                var items = ((string)_info.Value).ToUpperInvariant().Split(';').ToList();
                if (value && !items.Contains(Letter.ToUpperInvariant()))
                {
                    items.Add(Letter.ToUpperInvariant());
                }
                if (!value && items.Contains(Letter.ToUpperInvariant()))
                {
                    items.Remove(Letter.ToUpperInvariant());
                }
                _info.Value = string.Join(";", items);
            }
        }

        /// <summary>
        /// Name "System" with Letter "c:\" gives "System (C:)".
        /// </summary>
        public string Caption => $"{Name} ({Letter.ToUpperInvariant().TrimEnd(Path.DirectorySeparatorChar)})";
        public string ShortLetter => !string.IsNullOrWhiteSpace(Letter) ? Letter.Substring(0, 1) : "?";

        /// <summary>
        /// Only Checked is announced.
        /// </summary>
        public void Update()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Checked)));
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "invoke is null checked")]
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
