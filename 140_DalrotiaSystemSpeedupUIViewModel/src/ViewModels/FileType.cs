using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels
{
    /// <summary>
    /// One selectable file type, bound to a checkbox.
    /// </summary>
    public class FileType : INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by every instance. AutomationId numbers keep rising across all lists built in the
        /// process and never restart.
        /// </summary>
        private static int _instance;

        /// <summary>
        /// One entry per known type, all checked except Image. The result is lazy: each enumeration
        /// makes new objects with new AutomationIds.
        /// </summary>
        public static IEnumerable<FileType> GetTypesList()
        {
            // The file search's own options (NameOrPath, Folder) are not file types: it lists them after these.
            return KnownFileType.Enumerate(System.Enum.GetValues(typeof(KnownFileTypes)))
                .Where(v => (KnownFileTypes)v != KnownFileTypes.NameOrPath && (KnownFileTypes)v != KnownFileTypes.Folder).Select(v => new FileType()
            {
                Text = KnownFileType.GetDescription((KnownFileTypes)v),
                Type = (KnownFileTypes)v,
                IsChecked = (KnownFileTypes)v != KnownFileTypes.Image
            });
        }

        /// <summary>
        /// True for objects created outside GetTypesList.
        /// </summary>
        private bool _isChecked = true;

        public FileType()
        {
            this.AutomationId = $"FileType{_instance++}";
        }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                this._isChecked = value;
                Update(nameof(IsChecked));
            }
        }

        /// <summary>
        /// gets the icon of the file type
        /// </summary>
        public string Icon => KnownFileType.GetIcon(Type);

        /// <summary>
        /// gets the Type of the opion
        /// </summary>
        public KnownFileTypes Type { get; set; }

        /// <summary>
        /// gets the name of the option or feature
        /// </summary>
        private string _text;
        public string Text
        {
            get => _text;
            set
            {
                _text = value;
                Update(nameof(Text));
            }
        }

        private long _size = 0;
        public long Size
        {
            get => _size;
            set
            {
                _size = value;
                Update(nameof(Size));
            }
        }

        /// <summary>
        /// gets the title based on the type
        /// </summary>
        public string Title => KnownFileType.GetTitle(Type);


        public string AutomationId { get; }
        
        public event PropertyChangedEventHandler PropertyChanged;

        void Update(string propertyName) => PropertyChanged?.Invoke(
            this,
            new PropertyChangedEventArgs(propertyName));
    }
}
