 /*
  * Arguments for CheckAllResultItems and ResetAllItemsToDefault: a cleaner, a category, a bool
  * Value and a Filter string.
  */
 using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable()]
    public class CleanerItemCheckAllArgs : DefaultArgs
    {
        public MasterScannerScanner Cleaner { get; set; }
        public string Category { get; set; }
        public bool Value { get; set; }
        public string Filter { get; set; }
    }
}
