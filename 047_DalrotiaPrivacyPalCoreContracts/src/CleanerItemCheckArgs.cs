 /*
  * Arguments for CheckResultItem: a cleaner, a 64-bit item id and the bool Value for that item.
  */
 using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable()]
    public class CleanerItemCheckArgs : DefaultArgs
    {
        public MasterScannerScanner Cleaner { get; set; }
        public long ItemId { get; set; }
        public bool Value { get; set; }
    }
}
