using System.Windows.Media;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Storage
{
    // used to display data for each drive
    public class DriveInfo : ViewModel2
    {

        public object Texts
        {
            get { return Container.Resolve<Localization>(); }
        }
        public string Title { get; set; } // drive title

        public string Type { get; set; } // type of drive : HDD /SSD

        /// <summary>
        /// Byte counts are unsigned, so subtracting FreeSpace from TotalSize wraps around if
        /// FreeSpace is larger.
        /// </summary>
        public ulong TotalSize { get; set; } // total size in bytes

        public ulong FreeSpace { get; set; } // free space in bytes

        /// <summary>
        /// Stored as a whole number with no cap, so the setter must keep it within the range the
        /// view expects.
        /// </summary>
        public uint FillingProcent { get; set; } // how many space has filled in for that drive

        public string SmartStatus { get; set; } // smart status of the drive
        
        public bool IsChecked { get; set; }

        public Brush SmartStatusColor { get; set; }

    }
}
