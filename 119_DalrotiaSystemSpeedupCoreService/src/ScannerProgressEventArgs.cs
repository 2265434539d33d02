using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class ScannerProgressEventArgs : Message
    {
        /// <summary>
        /// Totals and the selected subset; Size values are in the same units as Count and Size
        /// elsewhere, and Selected never exceeds Total.
        /// </summary>
        public long TotalCount;
        public long SelectedCount;
        public long TotalSize;
        public long SelectedSize;
    }
}
