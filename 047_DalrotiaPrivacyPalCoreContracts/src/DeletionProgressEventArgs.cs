 /*
  * Serializable shredding progress: cancel flag, pass and total-pass counts, current file and its
  * size, and total and remaining data as longs; no field is range-checked.
  */
 using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [Serializable]
    public sealed class DeletionProgressEventArgs : EventArgs
    {
        public bool IsCanceled { get; set; }
        public int Passes { get; set; }
        public int TotalPasses { get; set; }
        public long TotalFileSizes { get; set; }
        public string CurrentFileName { get; set; }
        public long CurrentFileSize { get; set; }
        public long RemainingData { get; set; }
    }
}
