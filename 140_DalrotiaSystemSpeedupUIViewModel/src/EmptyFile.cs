/*
 * Wraps a service-side empty file record in a bindable row for the UI. The constructor copies the
 * record's fields once, derives a display path and a unique automation id, and starts every row
 * unchecked. The setters raise no change notifications, so a caller that changes a property must
 * call Update with its name.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class EmptyFile : INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by all rows, and each construction takes the next number, so ids run EmptyFile0,
        /// EmptyFile1 and so on for the life of the process.
        /// </summary>
        private static int _instanceCount;

        public EmptyFile(Core.Services.Interface.EmptyFile file)
        {
            AutomationId = $"EmptyFile{_instanceCount++}";
            FileName = file.FileName;
            Size = file.Size;
            Type = file.Type;
            FileId = file.Id;
            IsChecked = false;
            ModifiedDate = file.ModifiedDate;
            UncPath = file.Path;
            DisplayPath = UNCPath.RemapToDriveLetter(file.Path);
        }


        public long FileId { get; set; }

        public KnownFileTypes Type { get; set; }

        public string Icon => KnownFileType.GetIcon(Type);

        public string FileName { get; set; }
        public string DisplayPath { get; }
        public string UncPath { get; }
        public long Size { get; set; }

        /// <summary>
        /// Text after the last dot: "a.tar.gz" gives "gz", a name with no dot gives the whole name,
        /// and a null name gives null.
        /// </summary>
        public string FileExtension => FileName?.Split('.')?.ToList()?.Last();

        public DateTime ModifiedDate { get; set; }

        public string AutomationId { get; }

        public bool IsChecked { get; set; }

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void Update(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion PropertyChanged
    }
}
